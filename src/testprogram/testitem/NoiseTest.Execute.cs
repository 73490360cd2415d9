/*
 * Judges the ADC noise level of a panel. Execute reads NOISE_FRAMES frames, and ColumnLevel
 * reduces them to the lowest or highest raw value of each CS column. Each judged column is then
 * checked against fixed limits or against golden values. NoiseGolden fills the golden
 * CS_MIN/CS_MAX tables from live frames, while LoadGolden fills them from the file that
 * OpenShort.ReadGoldenFile parses, so sub types 10 and 11 read whichever of the two ran into those
 * tables. Both paths stop the golden at 128 columns.
 */
using System;
using System.Collections.Generic;

namespace testprogram.testitem
{
    public partial class NoiseTest
    {
        // Frames an ADC level reads.
        public const int NOISE_FRAMES = 16;

        /// <summary>
        /// ADC level: the minimum (0/10) or maximum (1/11) of each CS column over the frames,
        /// against the low or high limit, or for _Adv against the golden CS_MIN - low limit or
        /// CS_MAX + high limit (taken over every IC channel, as the golden is). The string is the
        /// channel mode: the columns judged.
        /// </summary>
        public override void Execute()
        {
            Module1.ConsoleShow("NoiseTest::Execute()");
            if (!MOD_StartItem())
                return;

            // A string that is not a number selects channel mode 0.
            if (!int.TryParse(m_StrValue, out m_ChannelMode))
                m_ChannelMode = 0;
            // Sub types 1 and 11 take the column maximum, and the others the minimum.
            bool max = m_SubType == 1 || m_SubType == 11;
            int firstCS, lastCS, firstCD, lastCD;
            MOD_GetChannels(m_ChannelMode, out firstCS, out lastCS, out firstCD, out lastCD);
            bool[] fail = new bool[m_SelsatiaDevice.FrameWidth * m_SelsatiaDevice.FrameHeight];
            List<string> failed = new List<string>();
            ushort[][] frames = null;

            m_Result = 100;
            // Golden sub types load the file before any frame is read, so a missing golden fails
            // the item without reading the device.
            if (m_SubType >= 10 && !LoadGolden())
            {
                m_ErrorCode = 2202;
                m_ErrorMsg = "Golden File Error";
                m_Result = 999;
            }
            else if ((frames = MOD_GetFrames(NOISE_FRAMES, 0)) == null)
            {
                m_ErrorCode = 2203;
                m_ErrorMsg = "Read Frame Error";
                m_Result = 999;
            }
            else
            {
                // For the golden sub types the levels span CS 0..lastCS over every CD row, the way
                // NoiseGolden built the golden, while only firstCS..lastCS is judged below; the
                // other sub types reduce just the selected rows.
                double[] level = m_SubType >= 10
                    ? ColumnLevel(frames, m_SelsatiaDevice.FrameWidth, 0, lastCS, 0, m_SelsatiaDevice.FrameHeight - 1, max)
                    : ColumnLevel(frames, m_SelsatiaDevice.FrameWidth, firstCS, lastCS, firstCD, lastCD, max);
                m_Console += MOD_FormatLine(max ? "CS Max" : "CS Min", level, firstCS, lastCS);
                for (int i = firstCS; i <= lastCS; i++)
                {
                    // Fetched for every sub type but used only from 10 up; the index picks CS_MAX
                    // for a maximum test and CS_MIN otherwise.
                    double golden = get_CS_Golden(max ? 1 : 0, i);
                    bool bad;
                    // Example for sub type 10 with golden 500 and low limit 40: a column minimum
                    // of 455 fails, and 460 passes.
                    if (m_SubType == 0)
                        bad = level[i] < m_LowLimit;
                    else if (m_SubType == 1)
                        bad = level[i] > m_HighLimit;
                    else if (m_SubType == 10)
                        bad = level[i] < golden - m_LowLimit;
                    else
                        bad = level[i] > golden + m_HighLimit;
                    if (bad)
                        failed.Add("CS[" + i + "]" + (max ? " Max=" : " Min=") + level[i] + (m_SubType < 10 ? "" : " (golden " + golden + ")"));
                }
            }
            // Runs after the error branches too, where the list is still empty.
            MOD_ListFailed(failed, 2201, "ADC Level Is Error");

            MOD_EndItem();
        }

        // Minimum, or maximum, of each CS column over the frames and the CD rows in range.
        private static double[] ColumnLevel(ushort[][] p_Frames, int p_Width, int p_FirstCS, int p_LastCS, int p_FirstCD, int p_LastCD, bool p_Max)
        {
            // Sized to lastCS + 1 so level[i] is indexed by CS number; entries below p_FirstCS
            // stay 0.
            double[] level = new double[p_LastCS + 1];
            for (int i = p_FirstCS; i <= p_LastCS; i++)
            {
                // The seed is 0 for a maximum and 65535 for a minimum, so the first sample always
                // replaces it; example: values 510, 498 and 505 in one column give a minimum of
                // 498.
                level[i] = p_Max ? 0 : ushort.MaxValue;
                foreach (ushort[] frame in p_Frames)
                {
                    for (int j = p_FirstCD; j <= p_LastCD; j++)
                        level[i] = p_Max ? Math.Max(level[i], frame[j * p_Width + i]) : Math.Min(level[i], frame[j * p_Width + i]);
                }
            }
            return level;
        }

        // Captures the frames and fills the golden CS_MIN/CS_MAX over every IC channel.
        public bool NoiseGolden()
        {
            Module1.ConsoleShow("NoiseTest::NoiseGolden()");
            ushort[][] frames = MOD_GetFrames(NOISE_FRAMES, 0);
            if (frames == null)
            {
                m_Console += "Noise golden: can't read the frames." + Environment.NewLine;
                return false;
            }
            // Golden tables hold at most 128 CS columns, so wider frames are cut there, the same
            // cap LoadGolden keeps.
            int width = Math.Min((int)m_SelsatiaDevice.FrameWidth, 128);
            CreateGolden();
            // Type 0 stores the minimum and type 1 the maximum, the indices Execute reads back
            // through get_CS_Golden.
            for (int type = 0; type < 2; type++)
            {
                double[] level = ColumnLevel(frames, m_SelsatiaDevice.FrameWidth, 0, width - 1, 0, m_SelsatiaDevice.FrameHeight - 1, type == 1);
                for (int i = 0; i < width; i++)
                    set_CS_Golden(type, i, (ushort)level[i]);
            }
            m_Console += "Noise golden: " + NOISE_FRAMES + " frame(s)" + Environment.NewLine;
            return true;
        }

        // Fills CS_MIN/CS_MAX from the golden file in the program's folder.
        private bool LoadGolden()
        {
            // The noise golden shares OpenShort's file name and parser, under the NOISE section.
            string path = Module1.AppendCurrentPath(OpenShort.GOLDEN_FILE);
            Dictionary<string, ushort[]> golden = OpenShort.ReadGoldenFile(path);
            ushort[] min, max;
            // Both CS_MIN and CS_MAX must be present, or no table is touched and Execute fails
            // with the golden file error.
            if (golden == null || !golden.TryGetValue("NOISE/CS_MIN", out min) || !golden.TryGetValue("NOISE/CS_MAX", out max))
            {
                m_Console += "Can't load the golden file " + path + Environment.NewLine;
                return false;
            }
            CreateGolden();
            // Columns past the file's values, or past 128, keep what CreateGolden set.
            for (int i = 0; i < Math.Min(min.Length, 128); i++)
                set_CS_Golden(0, i, min[i]);
            for (int i = 0; i < Math.Min(max.Length, 128); i++)
                set_CS_Golden(1, i, max[i]);
            m_LoadGoldenFile = true;
            return true;
        }
    }
}
