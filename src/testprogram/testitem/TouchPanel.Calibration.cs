/*
 * Test-item actions on the touch controller: arming and saving auto calibration and writing its
 * status back, logging calibration values from the parameter flash, writing DX and DY, and saving
 * frames to a CSV file. Each returns 100 for pass, or 999 with m_ErrorCode and m_ErrorMsg set.
 * Flash work goes through the shared MOD_ helpers, which read the stored parameters before writing
 * so that only the named ones change.
 */
using System;
using System.IO;
using System.Text;

using flash;

namespace testprogram.testitem
{
    public partial class TouchPanel
    {
        /// <summary>
        /// Auto calibration of the controller: 1 arms it (the next restart takes a new
        /// reference), 0 saves the calibrated reference into flash, 2 feeds the calibration
        /// status back to AUTOCAL_GEN_CONF (0x060C): bit 0 armed, bit 1 reference saved.
        /// </summary>
        public int Ctrl_AutoCal(int p_Mode)
        {
            Module1.ConsoleShow("TouchPanel::Ctrl_AutoCal(" + p_Mode + ")");
            if (p_Mode == 1 || p_Mode == 0)
            {
                // Command 0x0B carries the mode itself; the 100 ms pause gives the controller time
                // before its status is read.
                m_SelsatiaDevice.ControllerSendCommand(0x0B, (ushort)p_Mode);
                Module1.Sleep(100);
                // Success needs both a status reply and the flag that matches the mode:
                // CalibrationAuto for arming, UpdateRefImg for saving.
                bool done = m_SelsatiaDevice.ControllerGetStatus() && (p_Mode == 1 ? m_SelsatiaDevice.Status_CalibrationAuto : m_SelsatiaDevice.Status_UpdateRefImg);
                if (!done)
                {
                    m_Console += (p_Mode == 1 ? "Auto calibration can't be started." : "Reference image can't be saved.") + Environment.NewLine;
                    m_ErrorCode = (uint)(p_Mode == 1 ? 2701 : 2702);
                    m_ErrorMsg = p_Mode == 1 ? "Auto Calibration Error" : "Save Reference Image Error";
                    return 999;
                }
                return 100;
            }
            // Any mode other than 0 or 1 reaches this feedback path, not only 2.
            uint value = 0;
            // Without a status reply nothing is written and value stays 0, so the log shows 0000
            // before the 2703 error.
            int ErrorCode = m_SelsatiaDevice.ControllerGetStatus() ? 0 : Flash.ERR_NO_ANSWER;
            if (ErrorCode == 0)
            {
                // For example, armed and saved gives 3, and armed only gives 1.
                value = (uint)((m_SelsatiaDevice.Status_CalibrationAuto ? 1 : 0) | (m_SelsatiaDevice.Status_UpdateRefImg ? 2 : 0));
                ErrorCode = MOD_WriteParameters(new string[] { "AUTOCAL_GEN_CONF" }, new uint[] { value });
            }
            string sMsg = "AUTOCAL_GEN_CONF(H)=" + value.ToString("X4") + Environment.NewLine;
            m_Console += sMsg;
            m_LogContent += sMsg;
            if (ErrorCode != 0)
            {
                m_Console += "Error in writing AUTOCAL_GEN_CONF. Error code = " + ErrorCode + Environment.NewLine;
                m_ErrorCode = 2703;
                m_ErrorMsg = "Feedback To 0x060C Error";
                return 999;
            }
            return 100;
        }

        // Logs X0, Xn, Y0, Yn (low limit 0 or 2) and CALIBRATION_A/B[n] (1 or 2) from the flash.
        public int GetXYData()
        {
            Module1.ConsoleShow("TouchPanel::GetXYData()");
            // The flash is read first; a failure reports 2717 and logs nothing.
            if (!MOD_LoadParameters(2717))
                return 999;
            StringBuilder sMsg = new StringBuilder();
            // Low limit 2 logs both groups; a value outside 0 to 2 logs nothing yet still returns
            // 100.
            if (m_LowLimit == 0 || m_LowLimit == 2)
            {
                foreach (string name in new string[] { "X0", "Xn", "Y0", "Yn" })
                    sMsg.Append(name + "=" + MOD_GetParameter(name) + Environment.NewLine);
            }
            if (m_LowLimit == 1 || m_LowLimit == 2)
            {
                // The cast to short shows each value's low 16 bits as signed, so 0xFFFE logs as
                // -2.
                for (int n = 0; n < 4; n++)
                    sMsg.Append("CALIBRATION_A[" + n + "]=" + (short)MOD_GetParameter("CALIBRATION_A[" + n + "]") + ", CALIBRATION_B[" + n + "]=" + (short)MOD_GetParameter("CALIBRATION_B[" + n + "]") + Environment.NewLine);
            }
            m_Console += sMsg.ToString();
            m_LogContent += sMsg.ToString();
            return 100;
        }

        // Writes DX and DY (Q15 fractions of the panel size) into the parameter flash.
        public int Ctrl_DxDy(short p_DX, short p_DY)
        {
            Module1.ConsoleShow("TouchPanel::Ctrl_DxDy()");
            // Error 2812 is what this item reports when the write fails.
            return MOD_WriteDxDy(p_DX, p_DY, 2812);
        }

        /// <summary>
        /// Saves "Frame Count" (low limit) frames of the image its type names (high limit: 0 raw,
        /// 1 processed, 2 reference) to a CSV file whose name starts with the string.
        /// </summary>
        public int SaveRawData()
        {
            Module1.ConsoleShow("TouchPanel::SaveRawData()");
            // At least one frame is saved, even with a low limit of 0 or below.
            int frames = Math.Max(1, (int)m_LowLimit);
            string fileName = m_StrValue + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";
            // Relative names go through Module1.AppendCurrentPath; rooted names are used as given.
            if (!Path.IsPathRooted(fileName))
                fileName = Module1.AppendCurrentPath(fileName);
            StringBuilder csv = new StringBuilder();
            // The helper switches back to image source 0 afterwards, whatever source was asked
            // for.
            ushort[][] images = MOD_GetFrames(frames, (ushort)m_HighLimit);
            // No file is written when any frame fails to read.
            if (images == null)
            {
                m_ErrorCode = 2719;
                m_ErrorMsg = "Read Frame Error";
                return 999;
            }
            for (int n = 0; n < frames; n++)
            {
                // Each frame starts with a "Frame,n" header, then one line per CD row with its CS
                // values separated by commas.
                csv.Append("Frame," + (n + 1) + Environment.NewLine);
                for (int cd = 0; cd < m_SelsatiaDevice.FrameHeight; cd++)
                {
                    for (int cs = 0; cs < m_SelsatiaDevice.FrameWidth; cs++)
                        csv.Append((cs > 0 ? "," : "") + images[n][cd * m_SelsatiaDevice.FrameWidth + cs]);
                    csv.Append(Environment.NewLine);
                }
            }
            // Only the file write is guarded; its exception message goes to the console together
            // with error 2718.
            try
            {
                File.WriteAllText(fileName, csv.ToString());
            }
            catch (Exception e)
            {
                m_Console += "Can't write " + fileName + ": " + e.Message + Environment.NewLine;
                m_ErrorCode = 2718;
                m_ErrorMsg = "Save Raw Data Error";
                return 999;
            }
            m_Console += frames + " frame(s) saved to " + fileName + Environment.NewLine;
            m_LogContent += "Raw data file=" + fileName + Environment.NewLine;
            return 100;
        }
    }
}
