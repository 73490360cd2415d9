using ct_device;
using testprogram;
using testprogram.testitem;
using Xunit;

namespace PTool.Tests
{
    public class StartTests
    {
        [Fact]
        public void TwoItemProgramPassesAndLogsBoth()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            program.addAfterTestItem(-1, new ConnectDevice(1, 0, "Customer PID/VID"));
            program.addAfterTestItem(-1, new DeviceInfo(107, 1, "Get HW/SN/FW"));
            Bench.Execute(program);
            Assert.Equal(tPState.StatePass, program.getState());
            string log = Bench.Log();
            Assert.Contains(">>ConnectDevice, Customer PID/VID, PASS, 0000", log);
            Assert.Contains(">>DeviceInfo, Get HW/SN/FW, PASS, 0000", log);
            Assert.EndsWith(">> PASS <<\n", log.Replace("\r", ""));
            Assert.Equal(2, program.Passed);
        }

        [Fact]
        public void FailingItemFailsTheRunAndStopsIt()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            DeviceInfo check = new DeviceInfo(15, 0, "Check FWID");
            check.setStrValue("00000000000000000000000000000000");
            program.addAfterTestItem(-1, check);
            program.addAfterTestItem(-1, new DeviceInfo(107, 1, "Get HW/SN/FW"));
            Bench.Execute(program);
            Assert.Equal(tPState.StateFail, program.getState());
            string log = Bench.Log();
            Assert.Contains(">>DeviceInfo, Check FWID, FAIL, 1501, Hardware ID Is Error", log);
            Assert.DoesNotContain("Get HW/SN/FW", log);
            Assert.Contains(">> FAIL <<", log);
        }
    }
}
