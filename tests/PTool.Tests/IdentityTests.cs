/*
 * Checks the connect and device-information items and the PID/VID programming items against one
 * connected device, reading back state, error code and log text. Each test builds a program
 * through Bench, appends items and executes it. A program holds its items by reference, so a test
 * changes an item's limit or string and runs again. The last test relies on the device keeping the
 * flash values and the debug-interface state that earlier runs left.
 */
using ct_device;
using testprogram;
using testprogram.testitem;
using Xunit;

namespace PTool.Tests
{
    public class IdentityTests
    {
        [Fact]
        public void ConnectComparesTheUsbIdsWithTheLimits()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            // Sub type 0 checks the USB ids: the high limit is the expected VID and the low limit
            // the expected PID. The log shows the device value with the limit in parentheses.
            ConnectDevice connect = new ConnectDevice(0, 0, "Connect");
            connect.setHighLimit(0x1A2B);
            connect.setLowLimit(0x3C4D);
            program.addAfterTestItem(-1, connect);
            Bench.Execute(program);
            Assert.Equal(t_TState.TestPass, connect.getState());
            Assert.Contains("PID(H)=3C4D (3C4D)", connect.getLogContent());

            // One above the device's PID makes the same program fail with 1004.
            connect.setLowLimit(0x3C4E);
            Bench.Execute(program);
            Assert.Equal(t_TState.TestFail, connect.getState());
            Assert.Equal(1004u, connect.Errorcode);
        }

        [Fact]
        public void CustomerPidVidPassesAndGivesTheProgramItsIds()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            ConnectDevice customer = new ConnectDevice(1, 0, "Customer PID/VID");
            customer.setLowLimit(0x1111);
            customer.setHighLimit(0x2222);
            // The low and high limits become the program's defined PID and VID, and the string's
            // first field becomes its debug PID (4660 here).
            customer.setStrValue("4660;500");
            program.addAfterTestItem(-1, customer);
            Bench.Execute(program);
            Assert.Equal(t_TState.TestPass, customer.getState());
            Assert.Equal(0x1111, program.m_DefinedPID);
            Assert.Equal(0x2222, program.m_DefinedVID);
            Assert.Equal(4660, program.m_DefinedPID_DBG);
        }

        [Fact]
        public void ResetDeviceRebootsThroughTheMonitorHandshake()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            ConnectDevice reset = new ConnectDevice(2, 0, "Reset Device");
            program.addAfterTestItem(-1, reset);
            Bench.Execute(program);
            Assert.Equal(t_TState.TestPass, reset.getState());
            // After the run the device reports itself boot-ready, with RebootDevice back at 0.
            Assert.True(device.DeviceBootReady);
            Assert.Equal(0, device.RebootDevice);
        }

        [Fact]
        public void CheckFwidComparesEachIdAndTheTpSize()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            DeviceInfo check = new DeviceInfo(15, 0, "Check FWID");
            // The first eight hex digits match the HW_ID and the next eight the FW_ID that Get
            // HW/SN/FW logs. The last eight are compared as the TP Height, 0x1C here.
            check.setStrValue("5A010203134221A5000000280000001C");
            program.addAfterTestItem(-1, check);
            Bench.Execute(program);
            Assert.Equal(t_TState.TestPass, check.getState());
            Assert.Contains("TP Height(H)=0000001C (0000001C)", check.getLogContent());

            // Changing only the last digit to D makes the TP Height differ, so the check fails
            // with 1503.
            check.setStrValue("5A010203134221A5000000280000001D");
            Bench.Execute(program);
            Assert.Equal(t_TState.TestFail, check.getState());
            Assert.Equal(1503u, check.Errorcode);
        }

        [Fact]
        public void GetHwSnFwLogsTheIds()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            DeviceInfo info = new DeviceInfo(107, 0, "Get HW/SN/FW");
            program.addAfterTestItem(-1, info);
            Bench.Execute(program);
            Assert.Equal(t_TState.TestPass, info.getState());
            Assert.Contains("HW_ID(H)=5A010203", info.getLogContent());
            Assert.Contains("SN=12345678", info.getLogContent());
            Assert.Contains("FW_ID(H)=134221A5 S1.3.42 (r421)", info.getLogContent());
        }

        [Fact]
        public void ProgramAndCompareBothPidVidAndRefImgStatusInFlash()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            DeviceInfo refImg = new DeviceInfo(200, 0, "Check RefImg Status");
            program.addAfterTestItem(-1, refImg);
            Bench.Execute(program);
            // Before PID/VID is written, the status check fails with 1504.
            Assert.Equal(1504u, refImg.Errorcode);

            SetupPIDVID write = new SetupPIDVID(0, 0, "Program PID/VID");
            SetupPIDVID compare = new SetupPIDVID(1, 1, "Compare PID/VID");
            foreach (SetupPIDVID item in new[] { write, compare })
            {
                item.setHighLimit(0x0ABC);
                item.setLowLimit(0x0DEF);
            }
            // Write and compare share the same limits: VID 0x0ABC as the high limit and 0x0DEF as
            // the low limit. Only the write item gets the string "1".
            write.setStrValue("1");
            // With 0xFFFF as the low limit, the AUTOCAL_GEN_CONF value in flash is logged against
            // it and passes.
            refImg.setLowLimit(0xFFFF);
            program = Bench.Program(device);
            program.addAfterTestItem(-1, write);
            program.addAfterTestItem(-1, compare);
            program.addAfterTestItem(-1, refImg);
            Bench.Execute(program);
            Assert.Equal(tPState.StatePass, program.getState());
            Assert.Equal(0x0ABCu, device.m_Parameters.getMyUsbVid());
            Assert.Contains("AUTOCAL_GEN_CONF(H)=FFFF (FFFF)", refImg.getLogContent());

            // A PID one below the written value and a zero status limit make both items fail. Each
            // gets its own error code in this single run.
            compare.setLowLimit(0x0DEE);
            refImg.setLowLimit(0);
            program = Bench.Program(device);
            program.addAfterTestItem(-1, compare);
            program.addAfterTestItem(-1, refImg);
            Bench.Execute(program, true);
            Assert.Equal(1902u, compare.Errorcode);
            Assert.Equal(1505u, refImg.Errorcode);

            // An interface an earlier step left open stays open for the steps after.
            device.ControllerStartDebugInterface();
            compare.setLowLimit(0x0DEF);
            program = Bench.Program(device);
            program.addAfterTestItem(-1, compare);
            Bench.Execute(program);
            Assert.Equal(t_TState.TestPass, compare.getState());
            Assert.True(device.DebugInterfaceOpen);
        }
    }
}
