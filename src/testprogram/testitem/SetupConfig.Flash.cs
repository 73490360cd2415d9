/*
 * Loads a parameter configuration file and either writes it into the device's parameter flash or
 * compares the flash against it. UpdateConfig and UpdateConfigNew both run WriteConfig and differ
 * only in the flash opcode they pass. CompareConfig compares without writing, and WriteConfig can
 * call CompareParameters itself as a verify step. LoadConfig feeds both the write and the compare.
 * Results use 100 for pass and 999 for fail, with m_ErrorCode, m_ErrorMsg and m_Console filled on
 * the failing path. Writing reads the stored parameters first, so names the file leaves out, or
 * that are skipped, keep their stored values.
 */
using System;
using System.IO;

using flash;
using parameters;

namespace testprogram.testitem
{
    public partial class SetupConfig
    {
        // Loads the XML(S) configuration named by the string; null, with the error set, when it fails.
        private HeadedParameters LoadConfig()
        {
            string file = decrypt_XMLSFile_Crypto(m_StrValue);
            string error = "";
            HeadedParameters config = new HeadedParameters();
            // Load gives its reason through the ref string, which goes into the console message
            // below.
            bool loaded = config.Load(file, ref error);
            // This runs before the load result is checked, so a path returned by the helper that
            // differs from m_StrValue is deleted on success and failure alike; the file named by
            // m_StrValue itself is not deleted here.
            if (file != m_StrValue)
                File.Delete(file);
            if (!loaded)
            {
                m_Console += "Can't load configuration " + m_StrValue + ": " + error + Environment.NewLine;
                m_ErrorCode = 1801;
                m_ErrorMsg = "Configuration File Error";
                // Returning null makes both callers stop with 999 before touching the flash.
                return null;
            }
            return config;
        }

        // Calibration data: the values each panel gets on the line.
        private static bool IsCalibration(string p_Name)
        {
            // This is a prefix match: any name starting with CALIBRATION_, such as
            // CALIBRATION_A[0], counts, and so do exactly DX and DY.
            return p_Name.StartsWith("CALIBRATION_") || p_Name == "DX" || p_Name == "DY";
        }

        public int UpdateConfig(bool UpdateAll, bool p_Verify)
        {
            Module1.ConsoleShow("SetupConfig::UpdateConfig()");
            return WriteConfig(UpdateAll, p_Verify, SetupConfigOpCode.Mod_WRITE);
        }

        // The new way writes only the words that changed, in place.
        public int UpdateConfigNew(bool UpdateAll, bool p_Verify)
        {
            Module1.ConsoleShow("SetupConfig::UpdateConfigNew()");
            return WriteConfig(UpdateAll, p_Verify, SetupConfigOpCode.Mod_WRITE_NEW);
        }

        /// <summary>
        /// Writes the file's parameters into the parameter flash: all of them, or without the
        /// calibration data and AUTOCAL_GEN_CONF (they stay as stored). p_Verify compares the flash with the file
        /// afterwards. Low limit 1 or 2 reboots the device.
        /// </summary>
        private int WriteConfig(bool UpdateAll, bool p_Verify, SetupConfigOpCode p_Operation)
        {
            HeadedParameters config = LoadConfig();
            if (config == null)
                return 999;
            // Starts as pass; each later failing step overwrites it with 999, and the verify and
            // reboot steps only run while it is still 100.
            m_Result = 100;
            int written = 0;
            // Touch stays disabled during the flash access; MOD_DisableFlash and MOD_EnableTouch
            // further down run on every path after this point, including errors.
            MOD_DisableTouch();
            int ErrorCode = MOD_EnableFlash();
            if (ErrorCode != 0)
            {
                m_Console += "Enable Flash Error." + Environment.NewLine;
                m_Result = 999;
                m_ErrorCode = 1009;
                m_ErrorMsg = "Enable Flash Error";
            }
            else
            {
                ErrorCode = MOD_ReadParameters();
                // An empty flash is accepted, so a first write starts from a blank map; any other
                // read error skips the update and reaches the 1802 report below with that error
                // code.
                if (ErrorCode == 0 || ErrorCode == Flash.ERR_EMPTY)
                {
                    foreach (HeadedParameter parameter in config.m_Parameters)
                    {
                        // When UpdateAll is false, calibration names and AUTOCAL_GEN_CONF keep the
                        // values read from flash, and written counts only the names that were set.
                        if (UpdateAll || !(IsCalibration(parameter.Name) || parameter.Name == "AUTOCAL_GEN_CONF"))
                        {
                            m_SelsatiaDevice.m_HeadedParameters.Set(parameter);
                            written++;
                        }
                    }
                    // The opcode passed by the caller decides how the updated map goes into flash.
                    ErrorCode = m_SelsatiaDevice.PFlashOperation(p_Operation);
                }
                SetProgress(1, 100);
                if (ErrorCode != 0)
                {
                    m_Console += "Error in writing the parameters to Flash. Error code = " + ErrorCode + Environment.NewLine;
                    m_Result = 999;
                    m_ErrorCode = 1802;
                    m_ErrorMsg = "Writing Parameters Error";
                }
                else
                    m_Console += written + " parameter(s) of " + config.m_Name + " written." + Environment.NewLine;
            }
            MOD_DisableFlash();
            MOD_EnableTouch();
            // The verify skips the same names the write skipped, because with UpdateAll false both
            // skip flags are true; a compare failure sets only m_Result here, since
            // CompareParameters sets its own error code and message.
            if (m_Result == 100 && p_Verify && CompareParameters(config, !UpdateAll, !UpdateAll, false) != 100)
                m_Result = 999;
            // Any low limit of 1 or more asks for a reboot; the check on m_Result keeps a failed
            // write or verify from rebooting.
            if (m_Result == 100 && m_LowLimit >= 1 && !MOD_RebootDUT())
            {
                m_Result = 999;
                m_ErrorCode = 1805;
                m_ErrorMsg = "Timeout to Reboot Device";
            }
            return (int)m_Result;
        }

        /// <summary>
        /// Compares the parameter flash with the file, without calibration data when the low
        /// limit is set and without AUTOCAL_GEN_CONF when the high limit is set. p_Log also
        /// logs the compared values.
        /// </summary>
        public int CompareConfig(bool p_Log)
        {
            Module1.ConsoleShow("SetupConfig::CompareConfig()");
            HeadedParameters config = LoadConfig();
            if (config == null)
                return 999;
            // Any positive limit turns its skip on; for example, low limit 1 and high limit 0
            // compares AUTOCAL_GEN_CONF but not the calibration data.
            return CompareParameters(config, m_LowLimit > 0, m_HighLimit > 0, p_Log);
        }

        private int CompareParameters(HeadedParameters p_Config, bool p_SkipCalibration, bool p_SkipAutoCal, bool p_Log)
        {
            // The flash is read fresh; a failure reports 1807, and that becomes 1806 below when
            // the flash was empty.
            if (!MOD_LoadParameters(1807))
            {
                if (m_ErrorMsg == "Parameters Is Null")
                    m_ErrorCode = 1806;
                return 999;
            }
            ushort[] block = m_SelsatiaDevice.m_Parameters.Block;
            int differ = 0, compared = 0;
            foreach (HeadedParameter parameter in p_Config.m_Parameters)
            {
                if ((p_SkipCalibration && IsCalibration(parameter.Name)) || (p_SkipAutoCal && parameter.Name == "AUTOCAL_GEN_CONF"))
                    continue;
                compared++;
                // Parameter addresses are absolute; subtracting the base gives the 16-bit word
                // index into the read block.
                int word = parameter.Address - Parameters.BASE_ADDRESS;
                uint value = block[word];
                // A 16-bit parameter compares one word with the low half of its value, and a
                // 4-byte one adds the next word as the high half: words 0x1234 then 0x0001 give
                // 0x00011234, compared with the full getUInt value.
                uint expected = parameter.getUInt() & 0xFFFF;
                if (parameter.Size == 4)
                {
                    value |= (uint)block[word + 1] << 16;
                    expected = parameter.getUInt();
                }
                // X4 pads to at least four hex digits, so 32-bit values print longer; the expected
                // value follows in parentheses.
                string desc_string = parameter.Name + "(H)=" + value.ToString("X4") + " (" + expected.ToString("X4") + ")" + Environment.NewLine;
                // Mismatches always go to both console and log; matches go to the log only when
                // p_Log is set.
                if (value != expected)
                {
                    differ++;
                    m_Console += desc_string;
                    m_LogContent += desc_string;
                }
                else if (p_Log)
                    m_LogContent += desc_string;
            }
            m_Console += compared + " parameter(s) compared, " + differ + " differ." + Environment.NewLine;
            // A single differing parameter fails the whole compare.
            if (differ > 0)
            {
                m_ErrorCode = 1803;
                m_ErrorMsg = "Parameters Are Different";
                return 999;
            }
            return 100;
        }
    }
}
