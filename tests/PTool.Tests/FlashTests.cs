/*
 * Drives the firmware and configuration items against one connected device and checks pass states,
 * error codes and console text. A local Run builds a one-item program for the device through
 * Bench, executes it and hands the item back; Firmware and Config fill in sub type, file and one
 * limit. Both tests depend on order: each step leaves the device's flash and parameters in the
 * state the next assert expects.
 */
using System;
using System.IO;
using ct_device;
using testprogram;
using testprogram.testitem;
using Xunit;

namespace PTool.Tests
{
    public class FlashTests
    {
        /// <summary>
        /// Returns the item it was given so the caller can read its state, error code and console
        /// after the run. Programming items go in with addBeforeTestItem and configuration items
        /// with addAfterTestItem, both at position -1.
        /// </summary>
        private static T Run<T>(SelsatiaDevice p_Device, T p_Item) where T : TestItem
        {
            TestProgram program = Bench.Program(p_Device);
            if (p_Item is ProgFlash)
                program.addBeforeTestItem(-1, p_Item as ProgFlash);
            else
                program.addAfterTestItem(-1, p_Item as SetupConfig);
            Bench.Execute(program);
            return p_Item;
        }

        /// <summary>
        /// As the tests use it, sub type 0 programs the image and 1 compares it; the high limit is
        /// the only limit set.
        /// </summary>
        private static ProgFlash Firmware(uint p_SubType, string p_File, int p_HighLimit)
        {
            ProgFlash item = new ProgFlash(p_SubType, 0, "Firmware");
            item.setStrValue(p_File);
            item.setHighLimit(p_HighLimit);
            return item;
        }

        /// <summary>
        /// As the tests use it, sub type 0 writes the parameters and 1 compares them; only the low
        /// limit is set.
        /// </summary>
        private static SetupConfig Config(uint p_SubType, string p_File, int p_LowLimit)
        {
            SetupConfig item = new SetupConfig(p_SubType, 0, "Config");
            item.setStrValue(p_File);
            item.setLowLimit(p_LowLimit);
            return item;
        }

        [Fact]
        public void FirmwareIsProgrammedComparedAndKeepsTheParametersWhenAsked()
        {
            SelsatiaDevice device = Bench.Connect();
            string file = Path.Combine(Path.GetTempPath(), "firmware_test.bin");
            byte[] image = new byte[10000];
            new Random(5).NextBytes(image);
            File.WriteAllBytes(file, image);
            // The configuration is written first so the later compares have parameters to check.
            Assert.Equal(t_TState.TestPass, Run(device, Config(0, Module1.AppendCurrentPath("sample_config.xml"), 0)).getState());

            // Programming with high limit 2 keeps the parameters: the configuration compare after
            // it still passes.
            Assert.Equal(t_TState.TestPass, Run(device, Firmware(0, file, 2)).getState());
            Assert.Equal(t_TState.TestPass, Run(device, Firmware(1, file, 0)).getState());
            Assert.Equal(t_TState.TestPass, Run(device, Config(1, Module1.AppendCurrentPath("sample_config.xml"), 0)).getState());

            // Offset 9000 is 0x2328, inside the section the console names as starting at 0x002000.
            image[9000] ^= 0xFF;
            File.WriteAllBytes(file, image);
            ProgFlash compare = Run(device, Firmware(1, file, 0));
            Assert.Equal(1604u, compare.Errorcode);
            Assert.Contains("Section 2 @002000", compare.getConsole());
            Assert.Equal(1601u, Run(device, Firmware(0, file + ".none", 0)).Errorcode);
            // 0x20001 bytes is one byte past 128 KiB, and programming it fails with 1603. The
            // compare that follows shows the failed attempt left the parameters in place.
            File.WriteAllBytes(file + ".big", new byte[0x20001]);
            Assert.Equal(1603u, Run(device, Firmware(0, file + ".big", 2)).Errorcode);
            Assert.Equal(t_TState.TestPass, Run(device, Config(1, Module1.AppendCurrentPath("sample_config.xml"), 0)).getState());

            // Programming with high limit 0 drops the parameters, so the compare now fails with
            // 1806.
            Assert.Equal(t_TState.TestPass, Run(device, Firmware(0, file, 0)).getState());
            Assert.Equal(1806u, Run(device, Config(1, Module1.AppendCurrentPath("sample_config.xml"), 0)).Errorcode);
        }

        [Fact]
        public void ConfigurationIsProgrammedAndComparedFromXmlAndXmls()
        {
            SelsatiaDevice device = Bench.Connect();
            string xml = Module1.AppendCurrentPath("sample_config.xml");
            string xmls = Path.Combine(Path.GetTempPath(), "config_test.xmls");
            string copy = Path.GetTempFileName();
            File.Copy(xml, copy, true);
            Assert.True(new TestItem(0).encrypt_XMLSFile_Crypto(copy, xmls));
            string cut = Path.Combine(Path.GetTempPath(), "config_cut.xmls");
            byte[] bytes = File.ReadAllBytes(xmls);
            // Dropping the last 3 bytes leaves an .xmls that fails with 1801 and leaves no
            // decrypted file behind.
            Array.Resize(ref bytes, bytes.Length - 3);
            File.WriteAllBytes(cut, bytes);
            Assert.Equal(1801u, Run(device, Config(1, cut, 0)).Errorcode);
            Assert.False(File.Exists(Module1.Dec_fileName(cut)));

            // On the device as Bench.Connect hands it over, no parameters are held yet, so a
            // compare fails with 1806.
            SetupConfig compare = Run(device, Config(1, xml, 0));
            Assert.Equal(1806u, compare.Errorcode);
            Assert.Equal("Parameters Is Null", compare.ErrorMsg);

            // After the encrypted copy is written, both the plain and the encrypted file compare
            // equal.
            Assert.Equal(t_TState.TestPass, Run(device, Config(0, xmls, 1)).getState());
            Assert.Equal(t_TState.TestPass, Run(device, Config(1, xml, 0)).getState());
            Assert.Equal(t_TState.TestPass, Run(device, Config(1, xmls, 0)).getState());
            Assert.Equal(0x1A2Bu, device.m_Parameters.getMyUsbVid());

            string changed = Path.Combine(Path.GetTempPath(), "config_changed.xml");
            // GAIN goes from 4 to 5 and CALIBRATION_A[0] from 0x0100 to 0x0101. The console shows
            // the device value first and the file value in parentheses, as in GAIN(H)=0004 (0005).
            File.WriteAllText(changed, File.ReadAllText(xml).Replace("name=\"GAIN\" value=\"4\"", "name=\"GAIN\" value=\"5\"").Replace("CALIBRATION_A[0]\" value=\"0x0100", "CALIBRATION_A[0]\" value=\"0x0101"));
            compare = Run(device, Config(1, changed, 0));
            Assert.Equal(1803u, compare.Errorcode);
            Assert.Contains("GAIN(H)=0004 (0005)", compare.getConsole());
            Assert.Contains("CALIBRATION_A[0](H)=0100 (0101)", compare.getConsole());

            // Writing with low limit 2 covers 11 parameters: GAIN then matches, but
            // CALIBRATION_A[0] still reads 0100. With low limit 1, the compare counts 12
            // parameters and none differ.
            Assert.Contains("11 parameter(s) of Sample 15.6 inch panel written.", Run(device, Config(0, changed, 2)).getConsole());
            compare = Run(device, Config(1, changed, 0));
            Assert.DoesNotContain("GAIN", compare.getConsole());
            Assert.Contains("CALIBRATION_A[0](H)=0100 (0101)", compare.getConsole());
            Assert.Contains("12 parameter(s) compared, 0 differ.", Run(device, Config(1, changed, 1)).getConsole());

            string moved = Path.Combine(Path.GetTempPath(), "config_moved.xml");
            // A file with other values is written and compared back, and both steps pass.
            File.WriteAllText(moved, File.ReadAllText(xml).Replace("0x0640", "0x0650").Replace("value=\"3\"", "value=\"9\""));
            Assert.Equal(t_TState.TestPass, Run(device, Config(0, moved, 0)).getState());
            Assert.Equal(t_TState.TestPass, Run(device, Config(1, moved, 0)).getState());
        }
    }
}
