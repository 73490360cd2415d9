/*
 * Exercises the panel-shift items with a finger that watches the real screen. A FingerSource
 * callback on usbHidCommunication samples screen pixels for the target's yellow cross and reports
 * touches there. Targets are given as fractions of the primary screen or in millimetres converted
 * with the horizontal DPI. The tests check the logged targets, the shift judged against the
 * limits, and, for the inverse mode, the DX and DY written to flash.
 */
using System;
using System.Drawing;
using System.IO;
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
        /// <summary>
        /// GetSystemMetrics 0 and 1 are the primary screen's width and height in pixels.
        /// </summary>
        private static readonly Rectangle s_Screen = new Rectangle(0, 0, Module1.GetSystemMetrics(0), Module1.GetSystemMetrics(1));
        /// <summary>
        /// Millimetres per pixel from the horizontal DPI, used for both axes; at 96 DPI it is about
        /// 0.2646.
        /// </summary>
        private static readonly float s_MmPerPixel = 25.4f / Bench.MainForm.CreateGraphics().DpiX;

        // A place p_X, p_Y mm from the screen's top left, in pixels; negative counts from the right or bottom.
        private static Point Mm(float p_X, float p_Y)
        {
            // With 1920 pixels at 96 DPI the screen is 508 mm wide. Mm(-5, 5) therefore gives x =
            // 503 mm, which is pixel 1901 after truncation.
            float x = p_X < 0 ? s_Screen.Width * s_MmPerPixel + p_X : p_X, y = p_Y < 0 ? s_Screen.Height * s_MmPerPixel + p_Y : p_Y;
            return new Point((int)(x / s_MmPerPixel), (int)(y / s_MmPerPixel));
        }

        // True when the screen shows the yellow cross around p_Point.
        private static bool CrossShown(Point p_Point)
        {
            using (Bitmap image = new Bitmap(3, 3))
            {
                using (Graphics g = Graphics.FromImage(image))
                    g.CopyFromScreen(p_Point.X - 1, p_Point.Y - 1, 0, 0, image.Size);
                // Walks the 3 by 3 block row by row; any pixel with red and green above 128 and
                // blue below 64 counts.
                for (int i = 0; i < 9; i++)
                {
                    Color c = image.GetPixel(i % 3, i / 3);
                    if (c.R > 128 && c.G > 128 && c.B < 64)
                        return true;
                }
            }
            return false;
        }

        // The finger looks at the screen: once it has seen a target's cross twice it touches it, p_OffsetX
        // pixels to its right, for a few reports, lifts, and looks for the next target.
        private static PanelShift Run(SelsatiaDevice p_Device, uint p_SubType, double p_Low, double p_High, string p_String, int p_OffsetX, params Point[] p_Targets)
        {
            PanelShift item = new PanelShift(p_SubType, 0, "Panel Shift");
            item.setLowLimit(p_Low);
            item.setHighLimit(p_High);
            item.setStrValue(p_String);
            // next is the target being served and seen counts consecutive sightings of its cross.
            // reports counts touches sent for it, and looked holds the tick of the last screen
            // check.
            int next = 0, seen = 0, reports = 0, looked = 0;
            usbHidCommunication.FingerSource = () =>
            {
                if (next >= p_Targets.Length)
                    return null;
                // The screen is sampled at most every 100 ms and never while a touch is under way.
                // A single missed sighting resets seen to 0.
                if (reports == 0 && Environment.TickCount - looked >= 100)
                {
                    looked = Environment.TickCount;
                    seen = CrossShown(p_Targets[next]) ? seen + 1 : 0;
                }
                if (seen < 2)
                    return null;
                // Five reports touch the target. The sixth call moves to the next target and
                // returns null, so the finger lifts.
                if (++reports <= 5)
                    return new Point(p_Targets[next].X + p_OffsetX, p_Targets[next].Y);
                next++;
                seen = reports = 0;
                return null;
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
            Func<double, double, Point> at = (x, y) => new Point((int)(s_Screen.Width * x), (int)(s_Screen.Height * y));
            PanelShift spots = Run(device, 0, -1, 1, "1;0", 0, at(0.5, 0.5), at(0.2, 0.2), at(0.8, 0.2), at(0.2, 0.8), at(0.8, 0.8));
            Assert.Equal(t_TState.TestPass, spots.getState());
            Assert.Contains("Target[5]", spots.getLogContent());
            Assert.DoesNotContain("Target[6]", spots.getLogContent());

            // Twenty pixels is about 5.29 mm at 96 DPI, outside the -1..1 limits, so the shift
            // fails with 2902.
            PanelShift off = Run(device, 0, -1, 1, "0;0", 20, at(0.5, 0.5));
            Assert.Equal(2902u, off.Errorcode);
            Assert.Contains("Shift X=5.", off.getLogContent());
        }

        [Fact]
        public void MeasureEdgeCornerMeasuresTheCornersOrTheTargetsOfItsFile()
        {
            SelsatiaDevice device = Bench.Connect();
            PanelShift corners = Run(device, 1, -1, 1, "0;0", 0, Mm(5, 5), Mm(-5, 5), Mm(-5, -5), Mm(5, -5));
            Assert.Equal(t_TState.TestPass, corners.getState());
            Assert.Contains("Target[4] (5.00mm,", corners.getLogContent());

            string file = Path.Combine(Path.GetTempPath(), "panel_targets.txt");
            // An empty target file fails with 2904, and the full-screen window ends up disposed.
            File.WriteAllText(file, "");
            Assert.Equal(2904u, Run(device, 1, -1, 1, file + ";0", 0).Errorcode);
            Assert.True(device.m_FullScreen.IsDisposed);
            File.WriteAllText(file, "30,40\n100.5,60\n");
            PanelShift listed = Run(device, 1, -1, 1, file + ";0", 0, Mm(30, 40), Mm(100.5f, 60));
            Assert.Equal(t_TState.TestPass, listed.getState());
            Assert.Contains("Target[2] (100.50mm, 60.00mm)", listed.getLogContent());
        }

        [Fact]
        public void InverseEdgeCornerWritesTheInverseMeanShift()
        {
            SelsatiaDevice device = Bench.Connect();
            PanelShift corner = Run(device, 2, 0, 0, "0", 12, Mm(5, 5), Mm(-5, 5), Mm(-5, -5), Mm(5, -5));
            Assert.Equal(t_TState.TestPass, corner.getState());
            Assert.Contains("Target[4] (5.00mm,", corner.getLogContent());
            device.PFlashOperation(SetupConfigOpCode.Mod_READ);
            // The value is cast to short so a negative 16-bit shift reads as negative. On a
            // 1920-pixel screen with touches 12 pixels right, -12 * 32768 / 1920 gives -204 after
            // integer division.
            short dx = (short)device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DX")].getUInt();
            Assert.InRange(dx, -12 * 32768 / Module1.GetSystemMetrics(0) - 2, -12 * 32768 / Module1.GetSystemMetrics(0) + 2);
            // No vertical offset was touched, so DY stays at 0 or 1.
            Assert.InRange(device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DY")].getUInt(), 0u, 1u);
        }
    }
}
