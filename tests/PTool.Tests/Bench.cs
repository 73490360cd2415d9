/*
 * Helpers that reset the controller behind usbHidCommunication, connect a SelsatiaDevice to it,
 * run a TestProgram against one hidden main form, and reach private members by reflection. Connect
 * must come first in every test, because the controller is static and keeps its state from one
 * test to the next.
 */
using System.Reflection;
using System.Windows.Forms;
using ct_device;
using testprogram;
using UsbHid;
using Xunit;

namespace PTool.Tests
{
    /// <summary>
    /// Connects a fresh stand-in controller and runs test programs the way the main window does.
    /// </summary>
    public static class Bench
    {
        /// <summary>
        /// These two are shared by every test, and PanelBar is placed on MainForm.
        /// </summary>
        public static readonly Form MainForm = new Form();
        public static readonly Panel PanelBar = new Panel { Width = 400, Height = 60, Parent = MainForm };

        public static SelsatiaDevice Connect()
        {
            // Without this reset, the parameter flash, the finger source and the open-column fault
            // left by an earlier test would carry over.
            usbHidCommunication.ResetController();
            SelsatiaDevice device = new SelsatiaDevice();
            // The password comes from ProductForm's private static ReadPassword, which is invoked
            // by reflection with no arguments.
            device.m_DefinedPSW = (byte[])typeof(MibeNor.ProductForm).GetMethod("ReadPassword", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            device.MonitorDevice();
            Assert.True(device.DeviceBootReady);
            return device;
        }

        public static TestProgram Program(SelsatiaDevice p_Device)
        {
            return new TestProgram { m_SelsatiaDevice = p_Device, WindowHandle = MainForm.Handle };
        }

        // PrepareEnv, DefProgress, getPIDVID, StartLot, Execute, StopLot, with the device monitor ticking.
        public static void Execute(TestProgram p_Program, bool p_NoStop = false)
        {
            // A Windows Forms timer ticks on this thread only while messages are being pumped, so
            // MonitorDevice runs during Execute only as often as Execute processes messages.
            Timer monitor = new Timer { Interval = 100 };
            monitor.Tick += (sender, e) => p_Program.m_SelsatiaDevice.MonitorDevice();
            monitor.Start();
            p_Program.PrepareEnv(PanelBar, MainForm, Module1.GetSystemMetrics(0), Module1.GetSystemMetrics(1));
            p_Program.DefProgress(new ProgressBar(), new RichTextBox());
            p_Program.getPIDVID();
            p_Program.StartLot("");
            p_Program.Execute(false, false, p_NoStop);
            p_Program.StopLot();
            monitor.Stop();
        }

        public static T Field<T>(object p_Object, string p_Name)
        {
            // GetField returns null for an unknown name, which ends in a NullReferenceException
            // here, and private fields of base types are not found.
            return (T)p_Object.GetType().GetField(p_Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(p_Object);
        }

        public static void Call(object p_Object, string p_Name, params object[] p_Arguments)
        {
            // Only non-public instance methods are looked up, and an exception thrown inside the
            // method arrives wrapped in a TargetInvocationException.
            p_Object.GetType().GetMethod(p_Name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p_Object, p_Arguments);
        }
    }
}
