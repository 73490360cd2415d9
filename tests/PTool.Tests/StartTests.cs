/*
 * Drives the two windows end to end. ProductForm runs saved program files from its RUN button and
 * writes a datalog, while toolForm executes the item of its selected mode on a file. Save builds a
 * program, writes its XML and encrypts it to a .ptp file. Run loads that file into the form,
 * clicks RUN through Bench and returns the log text.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ct_device;
using MibeNor;
using testprogram;
using testprogram.testitem;
using UsbHid;
using Xunit;

namespace PTool.Tests
{
    public class StartTests
    {
        // Saves a program file as the editor does: its XML, encrypted.
        private static string Save(string p_Name, params TestItem[] p_Items)
        {
            TestProgram program = new TestProgram();
            foreach (TestItem item in p_Items)
                program.addAfterTestItem(-1, item);
            string xml = Path.GetTempFileName(), file = Path.Combine(Path.GetTempPath(), p_Name + ".ptp");
            using (FileStream fs = new FileStream(xml, FileMode.Create))
                program.saveProgram(fs);
            Assert.True(new TestItem(0).encrypt_XMLSFile_Crypto(xml, file));
            return file;
        }

        // RUN in the main window on a program file: the counts it shows, then the datalog.
        private static string Run(ProductForm p_Form, string p_File, string p_Counts)
        {
            // The log is deleted first so the text read back comes only from this run. \r is
            // stripped so the asserts can match on \n.
            File.Delete(Module1.AppendCurrentPath("ptool_testlog.txt"));
            Bench.Call(p_Form, "SetProgramFile", p_File);
            Bench.Call(p_Form, "button_run_Click", null, EventArgs.Empty);
            Assert.Equal(p_Counts, Bench.Field<Label>(p_Form, "label_result").Text);
            return File.ReadAllText(Module1.AppendCurrentPath("ptool_testlog.txt")).Replace("\r", "");
        }

        [Fact]
        public void MainWindowConnectsTheControllerAndRunsSavedPrograms()
        {
            usbHidCommunication.ResetController();
            ProductForm form = new ProductForm();
            form.Show();
            // Pumps messages for up to 100 rounds of 20 ms, about 2 s, until the device label
            // shows the firmware string.
            for (int i = 0; i < 100 && !Bench.Field<Label>(form, "label_device").Text.StartsWith("Device: S"); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.Equal("Device: S1.3.42 (r421)", Bench.Field<Label>(form, "label_device").Text);
            Assert.Equal("ptoolpsw", Encoding.ASCII.GetString(Bench.Field<SelsatiaDevice>(form, "m_SelsatiaDevice").m_DefinedPSW));

            // With two passing items the counts read Tested: 1 Passed: 2, and each item gets a
            // PASS line with code 0000.
            string log = Run(form, Save("start_pass", new ConnectDevice(1, 0, "Customer PID/VID"), new DeviceInfo(107, 1, "Get HW/SN/FW")), "Tested: 1   Passed: 2   Failed: 0");
            Assert.Contains(">>ConnectDevice, Customer PID/VID, PASS, 0000", log);
            Assert.Contains(">>DeviceInfo, Get HW/SN/FW, PASS, 0000", log);
            Assert.EndsWith(">> PASS <<\n", log);

            DeviceInfo check = new DeviceInfo(15, 0, "Check FWID");
            check.setStrValue("00000000000000000000000000000000");
            // An all-zero ID fails Check FWID with 1501. The item after it does not appear in the
            // log, and the counts show one failed run.
            log = Run(form, Save("start_fail", check, new DeviceInfo(107, 1, "Get HW/SN/FW")), "Tested: 1   Passed: 0   Failed: 1");
            Assert.Contains(">>DeviceInfo, Check FWID, FAIL, 1501, Hardware ID Is Error", log);
            Assert.DoesNotContain("Get HW/SN/FW", log);
            Assert.EndsWith(">> FAIL <<\n", log);
            form.Close();
        }

        [Fact]
        public void UtoolExecutesTheItemOfItsModeAndShowsTheResult()
        {
            toolForm utool = new toolForm(Bench.Connect());
            utool.Show();
            // With mode index 2 the sample configuration passes, and missing.xml fails with 1801,
            // the same code a configuration item gives for an unusable file.
            Bench.Field<ComboBox>(utool, "comboBox_mode").SelectedIndex = 2;
            Func<string, string> execute = file =>
            {
                Bench.Field<TextBox>(utool, "textBox_fileName").Text = Module1.AppendCurrentPath(file);
                Bench.Field<Button>(utool, "button_execute").PerformClick();
                return Bench.Field<RichTextBox>(utool, "richTextBox_result").Text;
            };
            Assert.Equal(">> PASS <<", execute("sample_config.xml"));
            Assert.Equal(">> FAIL <<, 1801, Configuration File Error", execute("missing.xml"));
            utool.Close();
        }
    }
}
