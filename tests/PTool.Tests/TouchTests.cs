/*
 * Runs the touch items (draw bar and touch panel) against a connected device. It feeds finger
 * points through usbHidCommunication.FingerSource and acts on the items' windows with WhenOpen.
 * After writing items, the parameter flash is read back with PFlashOperation(Mod_READ) and single
 * parameters are looked up by name in m_HeadedParameters. Several checks depend on an earlier step
 * in the same test, such as writing the sample configuration before the X/Y read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BriteFen;
using ct_device;
using flash;
using testprogram;
using testprogram.modules;
using testprogram.testitem;
using UsbHid;
using Xunit;

namespace PTool.Tests
{
    public class TouchTests
    {
        /// <summary>
        /// Appends the item to a fresh program, executes it and returns it for inspection; DrawBar
        /// and TouchPanel are the two types handled.
        /// </summary>
        private static T Run<T>(SelsatiaDevice p_Device, T p_Item, double p_Low, double p_High, string p_String) where T : TestItem
        {
            p_Item.setLowLimit(p_Low);
            p_Item.setHighLimit(p_High);
            p_Item.setStrValue(p_String);
            TestProgram program = Bench.Program(p_Device);
            if (p_Item is DrawBar)
                program.addAfterTestItem(-1, p_Item as DrawBar);
            else
                program.addAfterTestItem(-1, p_Item as TouchPanel);
            Bench.Execute(program);
            return p_Item;
        }

        // Runs p_Action on the first open form of type F once it is there.
        private static Timer WhenOpen<F>(Action<F> p_Action) where F : Form
        {
            // A Windows Forms timer, so its ticks come through the thread's message loop while the
            // item runs. It is stopped before the action, so the action runs once, on the first
            // visible form of type F.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                F form = Application.OpenForms.OfType<F>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                p_Action(form);
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void FreeDrawTestDrawsTheFingerUntilEsc()
        {
            SelsatiaDevice device = Bench.Connect();
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            int step = 0;
            // Calls 1 to 200 report a finger moving right from x 101 to 300 at mid-height. Every
            // later call reports no finger, and step passes 200.
            usbHidCommunication.FingerSource = () => step++ < 200 ? new Point(100 + step, screen.Height / 2) : (Point?)null;
            Timer esc = new Timer { Interval = 300 };
            esc.Tick += (sender, e) =>
            {
                // Escape reaches the full-screen window only after the finger has lifted.
                if (step > 200)
                    Bench.Call(device.m_FullScreen, "FullScreen_KeyDown", device.m_FullScreen, new KeyEventArgs(Keys.Escape));
            };
            esc.Start();
            DrawBar draw = Run(device, new DrawBar(0, 0, "Draw Test"), 1, 5, "1;1;3");
            Assert.Equal(t_TState.TestPass, draw.getState());
            Assert.Equal(1, draw.m_FingerCount);
            Assert.True(device.m_FullScreen.IsDisposed);
            esc.Stop();
        }

        [Fact]
        public void CalibrationSavesTheReferenceAndFeedsItsStatusBack()
        {
            SelsatiaDevice device = Bench.Connect();
            // With low 1 and high 0 the calibration passes, and the controller status then shows
            // the reference updated.
            Assert.Equal(t_TState.TestPass, Run(device, new TouchPanel(0, 0, "Calibration"), 1, 0, "0").getState());
            device.ControllerGetStatus();
            Assert.True(device.Status_UpdateRefImg);

            // Closing the full-screen window before calibration ends fails with 2712.
            WhenOpen<FullScreen>(form => form.Close());
            Assert.Equal(2712u, Run(device, new TouchPanel(0, 0, "Calibration"), 1, 0, "0").Errorcode);

            // With low 0 and high 1, AUTOCAL_GEN_CONF is logged as 0003 and reads back from flash
            // as 3.
            TouchPanel feedback = Run(device, new TouchPanel(0, 0, "Calibration"), 0, 1, "0");
            Assert.Equal(t_TState.TestPass, feedback.getState());
            Assert.Contains("AUTOCAL_GEN_CONF(H)=0003", feedback.getLogContent());
            device.PFlashOperation(SetupConfigOpCode.Mod_READ);
            Assert.Equal(3u, device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("AUTOCAL_GEN_CONF")].getUInt());
        }

        [Fact]
        public void GetXyAndDxDyReadAndWriteTheParameterFlash()
        {
            SelsatiaDevice device = Bench.Connect();
            // Before any configuration is written, the X/Y read fails with 2717.
            Assert.Equal(2717u, Run(device, new TouchPanel(2, 0, "Get X/Y Value"), 2, 0, "0").Errorcode);
            SetupConfig config = new SetupConfig(0, 0, "Config");
            config.setStrValue(Module1.AppendCurrentPath("sample_config.xml"));
            TestProgram program = Bench.Program(device);
            program.addAfterTestItem(-1, config);
            Bench.Execute(program);

            // With low 2 the log holds the Xn line and the calibration pairs; with low 1 it has no
            // X0 line.
            TouchPanel xy = Run(device, new TouchPanel(2, 0, "Get X/Y Value"), 2, 0, "0");
            Assert.Contains("Xn=32767", xy.getLogContent());
            Assert.Contains("CALIBRATION_A[3]=256, CALIBRATION_B[3]=0", xy.getLogContent());
            Assert.DoesNotContain("X0=", Run(device, new TouchPanel(2, 0, "Get X/Y Value"), 1, 0, "0").getLogContent());

            WhenOpen<DxDyEntry>(form =>
            {
                form.Controls.OfType<NumericUpDown>().First().Value = 50;
                form.Controls.OfType<NumericUpDown>().Last().Value = -25;
                form.AcceptButton.PerformClick();
            });
            // The limits of 100 act as the panel size. DX of 50 gives 50 / 100 * 32768 = 16384 =
            // 0x4000. DY of -25 gives -8192, stored as the 16-bit 0xE000.
            TouchPanel dxdy = Run(device, new TouchPanel(4, 0, "DX/DY Manual"), 100, 100, "0");
            Assert.Equal(t_TState.TestPass, dxdy.getState());
            device.PFlashOperation(SetupConfigOpCode.Mod_READ);
            Assert.Equal(0x4000u, device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DX")].getUInt());
            Assert.Equal(0xE000u, device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DY")].getUInt());

            // A shift beyond the panel size writes the largest shift of its sign.
            WhenOpen<DxDyEntry>(form =>
            {
                form.Controls.OfType<NumericUpDown>().First().Value = 50;
                form.Controls.OfType<NumericUpDown>().Last().Value = -0.5M;
                form.AcceptButton.PerformClick();
            });
            // With limits of 1, DX of 50 is held at 0x7FFF. DY of -0.5 gives -16384, stored as
            // 0xC000.
            Assert.Equal(t_TState.TestPass, Run(device, new TouchPanel(4, 0, "DX/DY Manual"), 1, 1, "0").getState());
            device.PFlashOperation(SetupConfigOpCode.Mod_READ);
            Assert.Equal(0x7FFFu, device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DX")].getUInt());
            Assert.Equal(0xC000u, device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DY")].getUInt());

            WhenOpen<DxDyEntry>(form => form.CancelButton.PerformClick());
            // Cancelling the dialog fails with 2811.
            Assert.Equal(2811u, Run(device, new TouchPanel(4, 0, "DX/DY Manual"), 100, 100, "0").Errorcode);
        }

        [Fact]
        public void SaveRawDataWritesTheFramesOfItsTypeToCsv()
        {
            SelsatiaDevice device = Bench.Connect();
            // Old CSVs are removed so Single finds only the file this run writes.
            foreach (string old in Directory.GetFiles(Module1.GetCurrentPath(), "rawtest_*.csv"))
                File.Delete(old);
            Assert.Equal(t_TState.TestPass, Run(device, new TouchPanel(6, 0, "Save Raw Data"), 2, 2, "rawtest").getState());
            string[] lines = File.ReadAllLines(Directory.GetFiles(Module1.GetCurrentPath(), "rawtest_*.csv").Single());
            Assert.Equal(2 * 33, lines.Length);
            Assert.Equal("Frame,2", lines[33]);
            Assert.Equal(48, lines[5].Split(',').Length);
            Assert.Equal(lines[5], lines[38]);
            Assert.InRange(int.Parse(lines[5].Split(',')[10]), 2900, 3200);
        }

        [Fact]
        public void ShowGaussianAndRefImageJudgeWhatTheyShowed()
        {
            SelsatiaDevice device = Bench.Connect();
            TouchPanel gaussian = Run(device, new TouchPanel(3, 0, "Show Gaussian"), 15, 2, "1;1000;0;0;0");
            Assert.Equal(t_TState.TestPass, gaussian.getState());
            Assert.Contains("Processing_StdDev=", gaussian.getLogContent());
            // Changing only the second field from 1000 to 1 fails with 2713.
            Assert.Equal(2713u, Run(device, new TouchPanel(3, 0, "Show Gaussian"), 15, 2, "1;1;0;0;0").Errorcode);

            TouchPanel reference = Run(device, new TouchPanel(5, 0, "Show Ref Image"), 15, 1, "1;0;1000");
            Assert.Equal(t_TState.TestPass, reference.getState());
            // Raising the third field from 1000 to 4000 fails with 2716.
            Assert.Equal(2716u, Run(device, new TouchPanel(5, 0, "Show Ref Image"), 15, 1, "1;0;4000").Errorcode);
        }

        [Fact]
        public void ShowTouchDataLogsTheTenFingers()
        {
            SelsatiaDevice device = Bench.Connect();
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            // One finger is held at a quarter of the width and half the height for the whole run,
            // and m_TimeoutExit is set to 1 once the window shows.
            usbHidCommunication.FingerSource = () => new Point(screen.Width / 4, screen.Height / 2);
            WhenOpen<ShowTouchData>(form => form.m_TimeoutExit = 1);
            TouchPanel touch = Run(device, new TouchPanel(1, 0, "Show Touch Data"), 1, 0, "0");
            Assert.Equal(t_TState.TestPass, touch.getState());
            string[] fingers = touch.getLogContent().Split('\n').Where(l => l.StartsWith("X_coord[")).ToArray();
            Assert.Equal(10, fingers.Length);
            // StartsWith fixes only the leading digits of the first finger's X. The second
            // finger's Y is 0.
            Assert.StartsWith("X_coord[1]=819", fingers[0]);
            Assert.Contains("Y_coord[2]=0", fingers[1]);
            // Substring(15) skips the 15 characters of "Processing_Max=".
            int max = int.Parse(touch.getLogContent().Split('\n').Single(l => l.StartsWith("Processing_Max=")).Substring(15).Trim());
            Assert.InRange(max, 300, 1000);

            WhenOpen<ShowTouchData>(form => form.m_TimeoutExit = 1);
            // An empty string also passes.
            Assert.Equal(t_TState.TestPass, Run(device, new TouchPanel(1, 0, "Show Touch Data"), 1, 0, "").getState());
        }
    }
}
