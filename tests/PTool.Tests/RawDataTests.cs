/*
 * Runs the raw-data items (open/short, short check, ADC level and noise) one at a time against a
 * connected device. It checks states, error codes and the channel named in console or log text.
 * Run sets both limits and the string, appends the item to a fresh program and executes it. Two
 * tests set usbHidCommunication.OpenCS partway through, which changes the channel the later items
 * report. The golden test also rewrites the limit file it just saved before its last run.
 */
using System.IO;
using System.Linq;
using ct_device;
using testprogram;
using testprogram.testitem;
using UsbHid;
using Xunit;

namespace PTool.Tests
{
    public class RawDataTests
    {
        private static T Run<T>(SelsatiaDevice p_Device, T p_Item, double p_Low, double p_High, string p_String) where T : TestItem
        {
            p_Item.setLowLimit(p_Low);
            p_Item.setHighLimit(p_High);
            p_Item.setStrValue(p_String);
            TestProgram program = Bench.Program(p_Device);
            if (p_Item is OpenShort)
                program.addAfterTestItem(-1, p_Item as OpenShort);
            else if (p_Item is ShortCheck)
                program.addAfterTestItem(-1, p_Item as ShortCheck);
            else
                program.addAfterTestItem(-1, p_Item as NoiseTest);
            Bench.Execute(program);
            return p_Item;
        }

        [Fact]
        public void OpenShortJudgesAveragesAndDeviationsPerChannel()
        {
            SelsatiaDevice device = Bench.Connect();
            // The limits 2900..3300 bound each channel's average, and the console summarises it
            // over CS 2..41.
            OpenShort average = Run(device, new OpenShort(0, 0, "avg"), 2900, 3300, "4;1;1");
            Assert.Equal(t_TState.TestPass, average.getState());
            Assert.Contains("CS Avg[2..41]=", average.getConsole());
            Assert.Equal(t_TState.TestPass, Run(device, new OpenShort(1, 0, "std"), 10, 60, "4;1;0").getState());

            // With 0 as the second field, CS[0] is judged as well and falls outside the limits,
            // failing with 2001.
            OpenShort icChannels = Run(device, new OpenShort(0, 0, "avg"), 2900, 3300, "4;0;0");
            Assert.Equal(2001u, icChannels.Errorcode);
            Assert.Contains("CS[0] Avg=", icChannels.getLogContent());
        }

        [Fact]
        public void GoldenFileIsWrittenAndJudgesAdvCellAndNoiseAdv()
        {
            SelsatiaDevice device = Bench.Connect();
            TestProgram program = Bench.Program(device);
            // The saved file holds four sections in this order.
            Assert.True(program.SaveGoldenFile());
            string[] lines = File.ReadAllLines(Module1.AppendCurrentPath("ptool_golden_limit.ini"));
            Assert.Equal(new[] { "[OPEN_SHORT]", "[NOISE]", "[RAW_AVG]", "[RAW_STD]" }, lines.Where(l => l.StartsWith("[")).ToArray());
            // The line has 127 comma fields, the first still carrying the key. Splitting on = as
            // well puts CD_10 at element 0, so element 11 is the value at index 10.
            string raw = lines.First(l => l.StartsWith("CD_10="));
            Assert.Equal(127, raw.Split(',').Length);
            Assert.InRange(int.Parse(raw.Split('=', ',')[11]), 2900, 3300);

            // The advanced and cell items and noise sub type 11 all pass against the golden file
            // just saved.
            Assert.Equal(t_TState.TestPass, Run(device, new OpenShort(10, 0, "adv"), 20, 20, "4;1;0").getState());
            Assert.Equal(t_TState.TestPass, Run(device, new OpenShort(11, 0, "adv"), 10, 10, "4;0;0").getState());
            Assert.Equal(t_TState.TestPass, Run(device, new OpenShort(20, 0, "cell"), 30, 30, "4;1;0").getState());
            Assert.Equal(t_TState.TestPass, Run(device, new OpenShort(21, 0, "cell"), 10, 10, "4;1;0").getState());
            Assert.Equal(t_TState.TestPass, Run(device, new NoiseTest(11, 0, "adc"), 0, 20, "1").getState());

            // With OpenCS at 7, the advanced average fails and names CS[7], and the cell check
            // names Cell[CS7,CD1]. Noise sub type 10 fails with 2201.
            usbHidCommunication.OpenCS = 7;
            OpenShort adv = Run(device, new OpenShort(10, 0, "adv"), 20, 20, "4;1;0");
            Assert.Equal(t_TState.TestFail, adv.getState());
            Assert.Contains("CS[7] Avg=", adv.getConsole());
            Assert.Contains("Cell[CS7,CD1]", Run(device, new OpenShort(20, 0, "cell"), 30, 30, "4;1;0").getConsole());
            Assert.Equal(2201u, Run(device, new NoiseTest(10, 0, "adc"), 20, 0, "1").Errorcode);

            // Cutting the CS_MAX line to its first 10 comma fields keeps the key and 10 values.
            // CS[10], the first channel past them, then appears in the console.
            File.WriteAllLines(Module1.AppendCurrentPath("ptool_golden_limit.ini"), lines.Select(l => l.StartsWith("CS_MAX=") ? string.Join(",", l.Split(',').Take(10)) : l));
            Assert.Contains("CS[10] Max=", Run(device, new NoiseTest(11, 0, "adc"), 0, 20, "1").getConsole());
        }

        [Fact]
        public void ShortCheckJudgesCsDeviationAndCdAverage()
        {
            SelsatiaDevice device = Bench.Connect();
            // The fourth field, 50, appears in the log as the reference percentage.
            ShortCheck cs = Run(device, new ShortCheck(0, 0, "cs"), 50, 200, "2;1;0;50;1");
            Assert.Equal(t_TState.TestPass, cs.getState());
            Assert.Contains("Reference(50%)=", cs.getLogContent());
            Assert.Equal(t_TState.TestPass, Run(device, new ShortCheck(1, 0, "cd"), 0, 3300, "2;1;0;0").getState());
            // Lowering the high limit to 3100 puts CD[28]'s average in the console.
            Assert.Contains("CD[28] Avg=", Run(device, new ShortCheck(1, 0, "cd"), 0, 3100, "2;1;0;0").getConsole());

            // With OpenCS at 20, the CS deviation check fails with 2101 and logs CS[20].
            usbHidCommunication.OpenCS = 20;
            cs = Run(device, new ShortCheck(0, 0, "cs"), 50, 200, "2;1;0;50;0");
            Assert.Equal(2101u, cs.Errorcode);
            Assert.Contains("CS[20] Std=", cs.getLogContent());
        }

        [Fact]
        public void ResultMatrixIsShownAgainWhileItsWindowIsOpen()
        {
            SelsatiaDevice device = Bench.Connect();
            OpenShort open = new OpenShort(0, 0, "avg") { m_SelsatiaDevice = device };
            open.PrepareEnv(Bench.PanelBar, Bench.MainForm, 640, 480);
            // Showing the matrix a second time while its window is open, then closing it, leaves
            // the device's full-screen window disposed for both item types.
            open.show_matrix();
            open.show_matrix();
            open.close_matrix();
            ShortCheck check = new ShortCheck(0, 0, "cs") { m_SelsatiaDevice = device };
            check.PrepareEnv(Bench.PanelBar, Bench.MainForm, 640, 480);
            check.show_matrix();
            check.show_matrix();
            check.close_matrix();
            Assert.True(device.m_FullScreen.IsDisposed);
        }

        [Fact]
        public void AdcLevelJudgesColumnMinimumAndMaximum()
        {
            SelsatiaDevice device = Bench.Connect();
            Assert.Equal(t_TState.TestPass, Run(device, new NoiseTest(0, 0, "min"), 2900, 0, "1").getState());
            Assert.Equal(t_TState.TestPass, Run(device, new NoiseTest(1, 0, "max"), 0, 3300, "1").getState());
            // A high limit of 3100 makes CS[41] fail its maximum with 2201. With string "0", the
            // minimum report also names CS[0].
            NoiseTest max = Run(device, new NoiseTest(1, 0, "max"), 0, 3100, "1");
            Assert.Equal(2201u, max.Errorcode);
            Assert.Contains("CS[41] Max=", max.getConsole());
            Assert.Contains("CS[0] Min=", Run(device, new NoiseTest(0, 0, "min"), 2900, 0, "0").getConsole());
        }
    }
}
