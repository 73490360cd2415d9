using System;
using System.Drawing;
using System.Windows.Forms;

using flash;

namespace testprogram.testitem
{
    public partial class TestItem
    {
        /// <summary>
        /// The start of a measuring item's Execute: progress, errors cleared, the model check
        /// (error 1001 when it fails, and false) and the start event.
        /// </summary>
        public bool MOD_StartItem()
        {
            ResetProgress(1, 5);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return false;
            }
            raise_EventStartRun(this, EventArgs.Empty);
            return true;
        }

        // The end: the verdict from m_Result (100 passes), progress and the stop event.
        public void MOD_EndItem()
        {
            if (m_Result == 100)
                m_TestState = t_TState.PASS;
            else
                m_TestState = t_TState.FAIL;
            m_Result = 0;
            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }

        // Reads the parameter flash: 0, 8 when nothing is stored, or the flash's error.
        public int MOD_ReadParameters()
        {
            Module1.ConsoleShow("ExecItem::MOD_ReadParameters()");
            return m_SelsatiaDevice.PFlashOperation(SetupConfigOpCode.Mod_READ);
        }

        /// <summary>
        /// Reads the parameter flash; when that fails, says why in the console and sets
        /// p_ErrorCode with "Parameters Is Null" (nothing stored) or "Reading Parameters Error".
        /// </summary>
        public bool MOD_LoadParameters(uint p_ErrorCode)
        {
            int ErrorCode = MOD_ReadParameters();
            if (ErrorCode == 0)
                return true;
            m_Console += (ErrorCode == Flash.ERR_EMPTY ? "There is no parameters in Flash. Please write them before." : "Error in reading the parameters from Flash. Error code = " + ErrorCode) + Environment.NewLine;
            m_ErrorCode = p_ErrorCode;
            m_ErrorMsg = ErrorCode == Flash.ERR_EMPTY ? "Parameters Is Null" : "Reading Parameters Error";
            return false;
        }

        // Lists the failing channels in the console and the log and sets the error; false when none failed.
        public bool MOD_ListFailed(System.Collections.Generic.List<string> p_Failed, uint p_ErrorCode, string p_ErrorMsg)
        {
            if (p_Failed.Count == 0)
                return false;
            string sMsg = "Fail: " + string.Join(", ", p_Failed.ToArray()) + Environment.NewLine;
            m_Console += sMsg;
            m_LogContent += sMsg;
            m_ErrorCode = p_ErrorCode;
            m_ErrorMsg = p_ErrorMsg;
            m_Result = 999;
            return true;
        }

        // A named parameter as last read, 0 when the parameter map has no such name.
        public uint MOD_GetParameter(string p_Name)
        {
            int index = m_SelsatiaDevice.m_HeadedParameters.IndexOf(p_Name);
            if (index < 0)
                return 0;
            return m_SelsatiaDevice.m_HeadedParameters.m_Parameters[index].getUInt();
        }

        /// <summary>
        /// Writes 16-bit values of named parameters into the parameter flash and keeps the
        /// others: 0, or the error of enabling the flash or of the flash operation.
        /// </summary>
        public int MOD_WriteParameters(string[] p_Names, uint[] p_Values)
        {
            Module1.ConsoleShow("ExecItem::MOD_WriteParameters()");
            int ret = MOD_EnableFlash();
            if (ret == 0)
            {
                ret = MOD_ReadParameters();
                if (ret == 0 || ret == Flash.ERR_EMPTY)
                {
                    for (int i = 0; i < p_Names.Length; i++)
                        MOD_SetUInt16(m_SelsatiaDevice.m_HeadedParameters.IndexOf(p_Names[i]), p_Values[i] & 0xFFFF);
                    ret = m_SelsatiaDevice.PFlashOperation(SetupConfigOpCode.Mod_WRITE);
                }
            }
            MOD_DisableFlash();
            return ret;
        }

        // Logs DX and DY (Q15 fractions of the panel size) and writes them into the parameter flash;
        // a failed write sets p_ErrorCode.
        public int MOD_WriteDxDy(short p_DX, short p_DY, uint p_ErrorCode)
        {
            string sMsg = "DX(H)=" + ((ushort)p_DX).ToString("X4") + ", DY(H)=" + ((ushort)p_DY).ToString("X4") + Environment.NewLine;
            m_Console += sMsg;
            m_LogContent += sMsg;
            int ErrorCode = MOD_WriteParameters(new string[] { "DX", "DY" }, new uint[] { (ushort)p_DX, (ushort)p_DY });
            if (ErrorCode != 0)
            {
                m_Console += "Error in writing DX/DY. Error code = " + ErrorCode + Environment.NewLine;
                m_ErrorCode = p_ErrorCode;
                m_ErrorMsg = "Write DX/DY Error";
                return 999;
            }
            return 100;
        }

        /// <summary>
        /// Reads p_Count frames (FrameWidth x FrameHeight, row by CD) of an image source (0 raw,
        /// 1 processed, 2 reference), then selects raw again; null when one fails.
        /// </summary>
        public ushort[][] MOD_GetFrames(int p_Count, ushort p_Source)
        {
            Module1.ConsoleShow("ExecItem::MOD_GetFrames(" + p_Count + ")");
            ushort[][] frames = new ushort[p_Count][];
            m_SelsatiaDevice.currentImgSrc = p_Source;
            for (int n = 0; n < p_Count && frames != null; n++)
            {
                frames[n] = new ushort[m_SelsatiaDevice.FrameWidth * m_SelsatiaDevice.FrameHeight];
                if (m_SelsatiaDevice.updateImageData())
                    m_SelsatiaDevice.ControllerGetImg(frames[n], false);
                else
                    frames = null;
            }
            m_SelsatiaDevice.currentImgSrc = 0;
            return frames;
        }

        // Channels to judge: mode 0 every IC channel, 1 only the panel's.
        public void MOD_GetChannels(int p_Mode, out int p_FirstCS, out int p_LastCS, out int p_FirstCD, out int p_LastCD)
        {
            p_FirstCS = p_Mode > 0 ? m_SelsatiaDevice.FirstCS : 0;
            p_LastCS = p_Mode > 0 ? m_SelsatiaDevice.LastCS : m_SelsatiaDevice.FrameWidth - 1;
            p_FirstCD = p_Mode > 0 ? m_SelsatiaDevice.FirstCD : 0;
            p_LastCD = p_Mode > 0 ? m_SelsatiaDevice.LastCD : m_SelsatiaDevice.FrameHeight - 1;
        }

        /// <summary>
        /// Average, or standard deviation with p_Std, of the samples of each CS column (p_Columns)
        /// or CD row over all frames and the other channels in range, indexed by channel.
        /// </summary>
        public static double[] MOD_LineStats(ushort[][] p_Frames, int p_Width, int p_FirstCS, int p_LastCS, int p_FirstCD, int p_LastCD, bool p_Columns, bool p_Std)
        {
            double[] result = new double[p_Columns ? p_LastCS + 1 : p_LastCD + 1];
            for (int line = p_Columns ? p_FirstCS : p_FirstCD; line < result.Length; line++)
            {
                double sum = 0, squares = 0, count = 0;
                for (int other = p_Columns ? p_FirstCD : p_FirstCS; other <= (p_Columns ? p_LastCD : p_LastCS); other++)
                {
                    foreach (ushort[] frame in p_Frames)
                    {
                        double value = p_Columns ? frame[other * p_Width + line] : frame[line * p_Width + other];
                        sum += value;
                        squares += value * value;
                        count++;
                    }
                }
                result[line] = p_Std ? Math.Sqrt(Math.Max(0, squares / count - sum * sum / count / count)) : sum / count;
            }
            return result;
        }

        // Average, or standard deviation with p_Std, of each cell over the frames.
        public static double[] MOD_CellStats(ushort[][] p_Frames, bool p_Std)
        {
            double[] result = new double[p_Frames[0].Length];
            for (int cell = 0; cell < result.Length; cell++)
            {
                double sum = 0, squares = 0;
                foreach (ushort[] frame in p_Frames)
                {
                    sum += frame[cell];
                    squares += (double)frame[cell] * frame[cell];
                }
                double mean = sum / p_Frames.Length;
                result[cell] = p_Std ? Math.Sqrt(Math.Max(0, squares / p_Frames.Length - mean * mean)) : mean;
            }
            return result;
        }

        // "label[first..last]=v,v,..." with the values rounded.
        public static string MOD_FormatLine(string p_Label, double[] p_Values, int p_First, int p_Last)
        {
            System.Text.StringBuilder line = new System.Text.StringBuilder(p_Label + "[" + p_First + ".." + p_Last + "]=");
            for (int i = p_First; i <= p_Last; i++)
                line.Append((i > p_First ? "," : "") + Math.Round(p_Values[i]).ToString());
            return line.Append(Environment.NewLine).ToString();
        }

        // Releases the panel Graphics, the Bitmap and the Panel that a PrepareEnv made.
        public static void MOD_ReleaseDrawing(Graphics p_Gfx, Image p_Img, Control p_Panel)
        {
            if (p_Gfx != null)
                p_Gfx.Dispose();
            if (p_Img != null)
                p_Img.Dispose();
            if (p_Panel != null)
                p_Panel.Dispose();
        }

        /// <summary>
        /// Draws the judged cells (p_Fail indexed CD * p_Columns + CS) green or red on the full
        /// screen window, again every half second while it waits 3 s or until Esc.
        /// </summary>
        public void MOD_ShowMatrix(Graphics p_Gfx, bool[] p_Fail, int p_Columns, int p_Rows, int p_FirstCS, int p_LastCS, int p_FirstCD, int p_LastCD)
        {
            BriteFen.FullScreen screen = m_SelsatiaDevice.m_FullScreen;
            float w = (float)screen.Width / p_Columns, h = (float)(screen.Height - 40) / p_Rows;
            bool pass = Array.IndexOf(p_Fail, true) < 0;
            Font font = new Font("Arial", 16);
            int start = Module1.clock();
            for (int drawn = -1; Module1.clock() - start < 3000 && !screen.IsDisposed && !screen.m_PressEsc; Module1.Sleep(30))
            {
                Application.DoEvents();
                if ((Module1.clock() - start) / 500 == drawn)
                    continue;
                drawn = (Module1.clock() - start) / 500;
                for (int cd = p_FirstCD; cd <= p_LastCD; cd++)
                {
                    for (int cs = p_FirstCS; cs <= p_LastCS; cs++)
                        p_Gfx.FillRectangle(p_Fail[cd * p_Columns + cs] ? Brushes.Red : Brushes.Green, cs * w + 1, 40 + cd * h + 1, w - 2, h - 2);
                }
                p_Gfx.DrawString(m_XML_TestType + " / " + m_XML_TestName + (pass ? " : PASS" : " : FAIL"), font, Brushes.Yellow, 10, 8);
            }
        }

        /// <summary>
        /// Soft reset, then the reboot handshake with the device monitor (RebootDevice 1 -> 12,
        /// 2 -> 22); true when the device is back and identified again.
        /// </summary>
        public bool MOD_RebootDUT()
        {
            Module1.ConsoleShow("ExecItem::MOD_RebootDUT()");
            raise_EventMonitorReset(this, EventArgs.Empty);
            MOD_SoftReset();
            m_SelsatiaDevice.RebootDevice = 1;
            bool back = WaitRebootState(12, 10000);
            if (back)
            {
                m_SelsatiaDevice.RebootDevice = 2;
                back = WaitRebootState(22, 30000);
            }
            m_SelsatiaDevice.RebootDevice = 0;
            return back;
        }

        private bool WaitRebootState(int p_State, int p_Timeout)
        {
            int start = Module1.clock();
            while (m_SelsatiaDevice.RebootDevice != p_State)
            {
                if (Module1.clock() - start > p_Timeout)
                    return false;
                Module1.Sleep(100);
                Application.DoEvents();
            }
            return true;
        }
    }
}
