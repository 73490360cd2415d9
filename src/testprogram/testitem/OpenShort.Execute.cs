/*
 * Runs the open/short test on raw frames. ParseStrValue turns the string into a sample size,
 * channel mode and matrix flag. Execute reads that many frames, judges the average or standard
 * deviation per CS column and CD row, or per cell, then lists failures and can draw a fail map.
 * OpenShortGolden builds the matching golden tables from live frames, and LoadGolden fills them
 * from a file that ReadGoldenFile parses into section/key value arrays; NoiseTest reads its own
 * section through the same public static parser. Both fill paths stop the golden at 128 columns
 * and 80 rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace testprogram.testitem
{
    public partial class OpenShort
    {
        public const string GOLDEN_FILE = "ptool_golden_limit.ini";

        // The string's "sample size;channel mode;show result matrix", sample size 1..32.
        private int ParseStrValue()
        {
            // Split always yields at least one field, so fields[0] exists; missing later fields
            // fall back to 0.
            string[] fields = m_StrValue.Split(';');
            int sample = 8;
            // A sample that is not a number, or is below 1, becomes 1, and the return caps it at
            // 32; example: "40;2;1" gives 32 frames, channel mode 2 and the matrix shown.
            if (!int.TryParse(fields[0], out sample) || sample < 1)
                sample = 1;
            if (fields.Length < 2 || !int.TryParse(fields[1], out m_ChannelMode))
                m_ChannelMode = 0;
            if (fields.Length < 3 || !int.TryParse(fields[2], out m_ShowMatrix))
                m_ShowMatrix = 0;
            return Math.Min(sample, 32);
        }

        /// <summary>
        /// Reads the frames, then judges per CS column and CD row the average (0/10/20) or
        /// standard deviation: against the low/high limits, against the golden values with the CD
        /// (low) and CS (high) limits for _Adv, or per cell within golden - low .. golden + high
        /// for _Cell. The golden lines are taken over every IC channel, so _Adv takes its lines
        /// the same way; the channel mode picks the channels judged.
        /// </summary>
        public override void Execute()
        {
            Module1.ConsoleShow("OpenShort::Execute()");
            if (!MOD_StartItem())
                return;

            int sample = ParseStrValue();
            // Sub types 0, 10 and 20 judge averages and every other sub type judges standard
            // deviations; the same flag picks golden table 0 or 1.
            bool std = !(m_SubType == 0 || m_SubType == 10 || m_SubType == 20);
            string stat = std ? " Std" : " Avg";
            int width = m_SelsatiaDevice.FrameWidth;
            int firstCS, lastCS, firstCD, lastCD;
            MOD_GetChannels(m_ChannelMode, out firstCS, out lastCS, out firstCD, out lastCD);
            // Cells drawn as failed on the matrix, indexed like the frames (row * width + column).
            bool[] fail = new bool[width * m_SelsatiaDevice.FrameHeight];
            List<string> failed = new List<string>();
            ushort[][] frames = null;

            m_Result = 100;
            // The golden is loaded before frames are read, so frames stays null on that failure
            // and no matrix is drawn.
            if (m_SubType >= 10 && !LoadGolden())
            {
                m_Console += "Can't load the golden file " + m_GoldenFilePath + Environment.NewLine;
                m_ErrorCode = 2002;
                m_ErrorMsg = "Golden File Error";
                m_Result = 999;
            }
            else if ((frames = MOD_GetFrames(sample, 0)) == null)
            {
                m_ErrorCode = 2003;
                m_ErrorMsg = "Read Frame Error";
                m_Result = 999;
            }
            else if (m_SubType < 20)
            {
                int fromCS = firstCS, toCS = lastCS, fromCD = firstCD, toCD = lastCD;
                // Golden sub types compute line statistics over channel mode 0 instead of the
                // selected mode, as the golden was taken, while the loops below still judge only
                // the selected channels.
                if (m_SubType >= 10)
                    MOD_GetChannels(0, out fromCS, out toCS, out fromCD, out toCD);
                // true asks for CS column statistics and false for CD row statistics, both over
                // the same window.
                double[] cs = MOD_LineStats(frames, width, fromCS, toCS, fromCD, toCD, true, std);
                double[] cd = MOD_LineStats(frames, width, fromCS, toCS, fromCD, toCD, false, std);
                m_Console += MOD_FormatLine("CS" + stat, cs, firstCS, lastCS) + MOD_FormatLine("CD" + stat, cd, firstCD, lastCD);
                for (int i = firstCS; i <= lastCS; i++)
                {
                    double golden = get_CS_Golden(std ? 1 : 0, i);
                    // Below 10 a column must lie within the low..high limits; from 10 its distance
                    // from the golden may not exceed the high limit. Example: golden 1200 and high
                    // limit 80 fail 1285 and pass 1275.
                    if (m_SubType < 10 ? (cs[i] < m_LowLimit || cs[i] > m_HighLimit) : Math.Abs(cs[i] - golden) > m_HighLimit)
                    {
                        failed.Add("CS[" + i + "]" + stat + "=" + Math.Round(cs[i]) + (m_SubType < 10 ? "" : " (golden " + golden + ")"));
                        // A failed column marks its whole selected CD span on the fail map.
                        for (int j = firstCD; j <= lastCD; j++)
                            fail[j * width + i] = true;
                    }
                }
                for (int j = firstCD; j <= lastCD; j++)
                {
                    double golden = get_CD_Golden(std ? 1 : 0, j);
                    // In golden mode CD rows use the low limit as their allowed distance, unlike
                    // the CS columns.
                    if (m_SubType < 10 ? (cd[j] < m_LowLimit || cd[j] > m_HighLimit) : Math.Abs(cd[j] - golden) > m_LowLimit)
                    {
                        failed.Add("CD[" + j + "]" + stat + "=" + Math.Round(cd[j]) + (m_SubType < 10 ? "" : " (golden " + golden + ")"));
                        for (int i = firstCS; i <= lastCS; i++)
                            fail[j * width + i] = true;
                    }
                }
            }
            else
            {
                // Sub types 20 and up compare each cell with its own golden, over the selected
                // channels only.
                double[] cells = MOD_CellStats(frames, std);
                for (int j = firstCD; j <= lastCD; j++)
                {
                    for (int i = firstCS; i <= lastCS; i++)
                    {
                        double golden = get_Raw_Golden(std ? 1 : 0, i, j);
                        // The window is asymmetric: golden 1200, low 50 and high 80 pass values
                        // from 1150 to 1280.
                        if (cells[j * width + i] < golden - m_LowLimit || cells[j * width + i] > golden + m_HighLimit)
                        {
                            failed.Add("Cell[CS" + i + ",CD" + j + "]" + stat + "=" + Math.Round(cells[j * width + i]) + " (golden " + golden + ")");
                            fail[j * width + i] = true;
                        }
                    }
                }
                // Reports how many cells were compared, not how many failed.
                m_Console += ((lastCS - firstCS + 1) * (lastCD - firstCD + 1)) + " cell(s) compared with the golden" + stat + Environment.NewLine;
            }
            SetProgress(1, 100);

            MOD_ListFailed(failed, 2001, "Open Short Is Error");
            // Needs frames, so a golden or read failure shows no matrix even when one is asked
            // for.
            if (m_ShowMatrix > 0 && frames != null)
            {
                show_matrix();
                MOD_ShowMatrix(trackedTouchesGfx, fail, width, m_SelsatiaDevice.FrameHeight, firstCS, lastCS, firstCD, lastCD);
                close_matrix();
            }

            MOD_EndItem();
        }

        /// <summary>
        /// Captures the frames of the string's sample size over every IC channel and fills the
        /// golden tables: per CS column and CD row average and deviation, and per cell.
        /// </summary>
        public bool OpenShortGolden()
        {
            Module1.ConsoleShow("OpenShort::OpenShortGolden()");
            int sample = ParseStrValue();
            ushort[][] frames = MOD_GetFrames(sample, 0);
            if (frames == null)
            {
                m_Console += "Open Short golden: can't read the frames." + Environment.NewLine;
                return false;
            }
            // Tables cap at 128 columns and 80 rows, but cells are still indexed below with the
            // full frame width as stride.
            int width = Math.Min((int)m_SelsatiaDevice.FrameWidth, 128);
            int height = Math.Min((int)m_SelsatiaDevice.FrameHeight, 80);
            CreateGolden();
            // Type 0 fills the average tables and type 1 the deviation tables, the order in which
            // Execute's std flag reads them.
            for (int type = 0; type < 2; type++)
            {
                double[] cs = MOD_LineStats(frames, m_SelsatiaDevice.FrameWidth, 0, width - 1, 0, height - 1, true, type == 1);
                double[] cd = MOD_LineStats(frames, m_SelsatiaDevice.FrameWidth, 0, width - 1, 0, height - 1, false, type == 1);
                double[] cells = MOD_CellStats(frames, type == 1);
                for (int i = 0; i < width; i++)
                    set_CS_Golden(type, i, (ushort)Math.Round(cs[i]));
                for (int j = 0; j < height; j++)
                {
                    set_CD_Golden(type, j, (ushort)Math.Round(cd[j]));
                    for (int i = 0; i < width; i++)
                        set_Raw_Golden(type, i, j, (ushort)Math.Round(cells[j * m_SelsatiaDevice.FrameWidth + i]));
                }
            }
            m_Console += "Open Short golden: " + sample + " frame(s)" + Environment.NewLine;
            return true;
        }

        // Fills the golden tables from the golden file (GoldenFilePath, or the program's folder).
        private bool LoadGolden()
        {
            // The path is set once and kept, so a path set beforehand wins over the program
            // folder.
            if (m_GoldenFilePath == null)
                m_GoldenFilePath = Module1.AppendCurrentPath(GOLDEN_FILE);
            Dictionary<string, ushort[]> golden = ReadGoldenFile(m_GoldenFilePath);
            if (golden == null)
                return false;
            CreateGolden();
            for (int type = 0; type < 2; type++)
            {
                ushort[] cs, cd;
                // The file must hold CS and CD lines for both averages and deviations, plus a
                // RAW_AVG/CD_n and a RAW_STD/CD_n line for each CD row it lists; the first missing
                // key returns false with the tables partly filled and m_LoadGoldenFile unset.
                if (!golden.TryGetValue(type == 0 ? "OPEN_SHORT/CS_AVG" : "OPEN_SHORT/CS_STD", out cs) || !golden.TryGetValue(type == 0 ? "OPEN_SHORT/CD_AVG" : "OPEN_SHORT/CD_STD", out cd))
                    return false;
                for (int i = 0; i < Math.Min(cs.Length, 128); i++)
                    set_CS_Golden(type, i, cs[i]);
                for (int j = 0; j < Math.Min(cd.Length, 80); j++)
                {
                    ushort[] raw;
                    set_CD_Golden(type, j, cd[j]);
                    if (!golden.TryGetValue((type == 0 ? "RAW_AVG/CD_" : "RAW_STD/CD_") + j, out raw))
                        return false;
                    for (int i = 0; i < Math.Min(raw.Length, 128); i++)
                        set_Raw_Golden(type, i, j, raw[i]);
                }
            }
            m_LoadGoldenFile = true;
            return true;
        }

        // The golden file's value lines as "SECTION/KEY" -> values; null when it can't be read.
        public static Dictionary<string, ushort[]> ReadGoldenFile(string p_Path)
        {
            Dictionary<string, ushort[]> lines = new Dictionary<string, ushort[]>();
            string section = "";
            try
            {
                // Example: after "[NOISE]", the line "CS_MIN=510,498" is stored as NOISE/CS_MIN ->
                // {510, 498}; lines before any section get keys starting with "/", and lines with
                // neither '[' nor '=' are skipped.
                foreach (string line in File.ReadAllLines(p_Path))
                {
                    int equal = line.IndexOf('=');
                    // Section names drop brackets and spaces at both ends, but keys run untrimmed
                    // up to the first '=', so "CS_MIN =" gives the key "CS_MIN "; a repeated key
                    // keeps its last line, and any value that is not a ushort throws, so the whole
                    // file is unreadable.
                    if (line.StartsWith("["))
                        section = line.Trim('[', ']', ' ');
                    else if (equal > 0)
                        lines[section + "/" + line.Substring(0, equal)] = Array.ConvertAll(line.Substring(equal + 1).Split(','), v => ushort.Parse(v, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception e)
            {
                // The failure is only shown on the console; callers see null.
                Module1.ConsoleShow("OpenShort::ReadGoldenFile() " + e.Message);
                return null;
            }
            return lines;
        }
    }
}
