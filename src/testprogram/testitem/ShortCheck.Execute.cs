/*
 * Checks frames line by line. It reads several frames and reduces them to one statistic per CS
 * column or per CD row, then marks every cell of an out-of-limit line as failed. The string sets
 * the frame count and options, and MOD_GetChannels picks the channel range. MOD_ListFailed turns
 * any failed line into error 2101, and MOD_EndItem turns m_Result into the pass or fail state.
 */
using System;
using System.Collections.Generic;

namespace testprogram.testitem
{
    public partial class ShortCheck
    {
        /// <summary>
        /// Sub type 0: the standard deviation of each CS column must lie between the low and high
        /// limit, in percent of the reference: the column value at "Sample Channel(%)" of the
        /// sorted columns. Sub type 1: the average of each CD row must not pass the high limit.
        /// String: sample size; channel mode; show result matrix; (sub type 0) sample channel;
        /// save data to log.
        /// </summary>
        public override void Execute()
        {
            Module1.ConsoleShow("ShortCheck::Execute()");
            if (!MOD_StartItem())
                return;

            int[] field = new int[5];
            string[] fields = m_StrValue.Split(';');
            for (int f = 0; f < Math.Min(5, fields.Length); f++)
                int.TryParse(fields[f], out field[f]);
            // The frame count is clamped to 1..32; for example, an empty string reads 1 frame.
            int sample = Math.Max(1, Math.Min(32, field[0]));
            m_ChannelMode = field[1];
            m_ShowMatrix = field[2];
            // Values under 10, including a missing field, fall back to 90 percent.
            m_SampleChannel = field[3] < 10 ? 90 : Math.Min(100, field[3]);
            // Sub type 1 has no sample channel field, so its log flag sits one place earlier.
            m_SaveData2Log = m_SubType == 0 ? field[4] : field[3];

            int width = m_SelsatiaDevice.FrameWidth;
            int firstCS, lastCS, firstCD, lastCD;
            MOD_GetChannels(m_ChannelMode, out firstCS, out lastCS, out firstCD, out lastCD);
            bool[] fail = new bool[width * m_SelsatiaDevice.FrameHeight];
            List<string> failed = new List<string>();
            ushort[][] frames = MOD_GetFrames(sample, 0);

            m_Result = 100;
            if (frames == null)
            {
                m_ErrorCode = 2103;
                m_ErrorMsg = "Read Frame Error";
                m_Result = 999;
            }
            else if (m_SubType == 0)
            {
                // std is indexed by absolute CS channel, so the copy starts at firstCS and only
                // the judged columns are sorted.
                double[] std = MOD_LineStats(frames, width, firstCS, lastCS, firstCD, lastCD, true, true);
                double[] sorted = new double[lastCS - firstCS + 1];
                Array.Copy(std, firstCS, sorted, 0, sorted.Length);
                Array.Sort(sorted);
                // Picks the rank nearest the percentile: with 20 columns and 90 percent, the index
                // is Math.Round(19 * 0.9) = 17.
                double reference = sorted[(int)Math.Round((sorted.Length - 1) * m_SampleChannel / 100.0)];
                string sMsg = MOD_FormatLine("CS Std", std, firstCS, lastCS) + "Reference(" + m_SampleChannel + "%)=" + reference.ToString("F1") + Environment.NewLine;
                m_Console += sMsg;
                if (m_SaveData2Log > 0)
                    m_LogContent += sMsg;
                for (int i = firstCS; i <= lastCS; i++)
                {
                    // The limits are percents of the reference: with reference 50, low 50 and high
                    // 150, columns from 25 to 75 pass.
                    if (std[i] < reference * m_LowLimit / 100 || std[i] > reference * m_HighLimit / 100)
                    {
                        failed.Add("CS[" + i + "] Std=" + std[i].ToString("F1"));
                        for (int j = firstCD; j <= lastCD; j++)
                            fail[j * width + i] = true;
                    }
                }
            }
            else
            {
                double[] avg = MOD_LineStats(frames, width, firstCS, lastCS, firstCD, lastCD, false, false);
                string sMsg = MOD_FormatLine("CD Avg", avg, firstCD, lastCD);
                m_Console += sMsg;
                if (m_SaveData2Log > 0)
                    m_LogContent += sMsg;
                for (int j = firstCD; j <= lastCD; j++)
                {
                    // Here the high limit is an absolute value, and there is no low bound.
                    if (avg[j] > m_HighLimit)
                    {
                        failed.Add("CD[" + j + "] Avg=" + Math.Round(avg[j]));
                        for (int i = firstCS; i <= lastCS; i++)
                            fail[j * width + i] = true;
                    }
                }
            }
            // Does nothing when no line failed; after a frame read failure the list is empty and
            // the 2103 error stays.
            MOD_ListFailed(failed, 2101, "Short Check Is Error");
            // The matrix needs frames, so a read failure skips it even when showing it was asked
            // for.
            if (m_ShowMatrix > 0 && frames != null)
            {
                show_matrix();
                MOD_ShowMatrix(trackedTouchesGfx, fail, width, m_SelsatiaDevice.FrameHeight, firstCS, lastCS, firstCD, lastCD);
                close_matrix();
            }

            MOD_EndItem();
        }
    }
}
