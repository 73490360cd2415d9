using System;
using System.Drawing;
using ct_device;
using flash;
using testprogram;
using testprogram.testitem;
using UsbHid;
using Xunit;

namespace PTool.Tests
{
    public class PanelShiftTests
    {
        // The finger touches each target the item shows, p_OffsetX pixels to its right, for a few reports.
        private static PanelShift Run(SelsatiaDevice p_Device, uint p_SubType, double p_Low, double p_High, string p_String, int p_OffsetX)
        {
            PanelShift item = new PanelShift(p_SubType, 0, "Panel Shift");
            item.setLowLimit(p_Low);
            item.setHighLimit(p_High);
            item.setStrValue(p_String);
            Point? last = null;
            int reports = 0;
            usbHidCommunication.FingerSource = () =>
            {
                Point? target = item.m_CurrentTarget;
                reports = target == last ? reports + 1 : 0;
                last = target;
                return target.HasValue && reports < 5 ? new Point(target.Value.X + p_OffsetX, target.Value.Y) : (Point?)null;
            };
            TestProgram program = Bench.Program(p_Device);
            program.addAfterTestItem(-1, item);
            Bench.Execute(program);
            return item;
        }

        [Fact]
        public void MeasureSpotsPassesOnTargetAndFailsOffIt()
        {
            SelsatiaDevice device = Bench.Connect();
            PanelShift spots = Run(device, 0, -1, 1, "1;0", 0);
            Assert.Equal(t_TState.TestPass, spots.getState());
            Assert.Contains("Target[5]", spots.getLogContent());
            Assert.DoesNotContain("Target[6]", spots.getLogContent());

            PanelShift off = Run(device, 0, -1, 1, "0;0", 20);
            Assert.Equal(2902u, off.Errorcode);
            Assert.Contains("Shift X=5.", off.getLogContent());
        }

        [Fact]
        public void InverseEdgeCornerWritesTheInverseMeanShift()
        {
            SelsatiaDevice device = Bench.Connect();
            PanelShift corner = Run(device, 2, 0, 0, "0", 12);
            Assert.Equal(t_TState.TestPass, corner.getState());
            Assert.Contains("Target[4] (5.00mm,", corner.getLogContent());
            device.PFlashOperation(SetupConfigOpCode.Mod_READ);
            short dx = (short)device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DX")].getUInt();
            Assert.InRange(dx, -12 * 32768 / Module1.GetSystemMetrics(0) - 2, -12 * 32768 / Module1.GetSystemMetrics(0) + 2);
            Assert.InRange(device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DY")].getUInt(), 0u, 1u);
        }
    }
}
