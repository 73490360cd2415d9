/*
 * Programs and verifies device firmware from the .bin file the string names. ReadFirmwareFile
 * loads the image, and Flash.GetSections splits it into sections. UpdateFirmware writes each
 * section and compares the device's checksum with the file's, while CompareFirmware only compares.
 * UpdateFirmware can also save the parameter flash before programming and write it back
 * afterwards; it then disables flash and may reboot the device.
 */
using System;
using System.IO;

using flash;

namespace testprogram.testitem
{
    public partial class ProgFlash
    {
        // The .bin named by the string, null (with the error set) when it is missing or empty.
        private byte[] ReadFirmwareFile()
        {
            byte[] image = null;
            try
            {
                image = File.ReadAllBytes(m_StrValue);
            }
            catch (Exception e)
            {
                m_Console += "Can't read firmware file " + m_StrValue + ": " + e.Message + Environment.NewLine;
            }
            // An empty file counts as unreadable, and both leave null with error 1601.
            if (image != null && image.Length == 0)
            {
                m_Console += "Firmware file " + m_StrValue + " is empty." + Environment.NewLine;
                image = null;
            }
            if (image == null)
            {
                m_ErrorCode = 1601;
                m_ErrorMsg = "Firmware File Error";
            }
            return image;
        }

        /// <summary>
        /// Writes the .bin to the firmware flash section by section and verifies each checksum.
        /// Low limit 1 reboots the device after; high limit 2 reads the parameter flash before,
        /// writes it back after (also when programming failed), and reboots.
        /// </summary>
        public int UpdateFirmware()
        {
            Module1.ConsoleShow("ProgFlash::UpdateFirmware()");
            byte[] image = ReadFirmwareFile();
            if (image == null)
                return 999;
            FwSection[] sections = Flash.GetSections(image);
            // The progress range is one step per section plus four more.
            ResetProgress(1, sections.Length + 4);
            bool keepParameters = m_HighLimit == 2;
            // Parameters are read only when the high limit is 2. Flash.ERR_EMPTY is accepted but
            // clears keepParameters, so nothing is written back. Any other error returns 999
            // before flash is enabled.
            int ErrorCode = keepParameters ? MOD_ReadParameters() : 0;
            if (ErrorCode != 0 && ErrorCode != Flash.ERR_EMPTY)
            {
                m_Console += "Error in reading the parameters from Flash. Error code = " + ErrorCode + Environment.NewLine;
                m_ErrorCode = 1606;
                m_ErrorMsg = "Reading Parameters Error";
                return 999;
            }
            keepParameters &= ErrorCode == 0;

            m_Result = 100;
            // A failed enable sets m_Result to 999, which skips the section loop but still runs
            // the parameter restore and MOD_DisableFlash.
            if (MOD_EnableFlash() != 0)
            {
                m_Console += "Enable Flash Error." + Environment.NewLine;
                m_Result = 999;
                m_ErrorCode = 1009;
                m_ErrorMsg = "Enable Flash Error";
            }
            // Stops at the first section that fails to write, to read back or to match.
            for (int i = 0; i < sections.Length && m_Result == 100; i++)
            {
                ErrorCode = m_SelsatiaDevice.m_Flash.WriteSection(m_SelsatiaDevice.m_HidTouch, sections[i], image);
                // The checksum is read back only after a successful write; the section is passed
                // by ref and then checked through Checked and ChecksumFromDevice.
                if (ErrorCode == 0)
                    ErrorCode = m_SelsatiaDevice.m_Flash.ReadSectionChecksum(m_SelsatiaDevice.m_HidTouch, ref sections[i]);
                if (ErrorCode != 0)
                {
                    m_Console += "Error in programming section " + i + ". Error code = " + ErrorCode + Environment.NewLine;
                    m_Result = 999;
                    m_ErrorCode = 1603;
                    m_ErrorMsg = "Program Firmware Error";
                }
                else if (!sections[i].Checked)
                {
                    m_Console += "Section " + i + " checksum " + sections[i].ChecksumFromDevice.ToString("X4") + " (" + sections[i].ChecksumFromFile.ToString("X4") + ")" + Environment.NewLine;
                    m_Result = 999;
                    m_ErrorCode = 1604;
                    m_ErrorMsg = "Firmware Checksum Is Error";
                }
                SetProgress(1, 0);
            }
            if (m_Result == 100)
                m_Console += sections.Length + " section(s), " + image.Length + " bytes programmed." + Environment.NewLine;
            // The restore runs even after a programming failure, but its own error is reported
            // only when programming succeeded, so the first error code stands.
            if (keepParameters)
            {
                ErrorCode = m_SelsatiaDevice.PFlashOperation(SetupConfigOpCode.Mod_WRITE);
                if (ErrorCode != 0 && m_Result == 100)
                {
                    m_Console += "Error in restoring the parameters. Error code = " + ErrorCode + Environment.NewLine;
                    m_Result = 999;
                    m_ErrorCode = 1607;
                    m_ErrorMsg = "Restore Parameters Error";
                }
            }
            // Flash is disabled on every path that got past the parameter read.
            MOD_DisableFlash();
            // A reboot needs success and either low limit 1 or high limit 2.
            if (m_Result == 100 && (m_LowLimit == 1 || m_HighLimit == 2) && !MOD_RebootDUT())
            {
                m_Result = 999;
                m_ErrorCode = 1605;
                m_ErrorMsg = "Timeout to Reboot Device";
            }
            return (int)m_Result;
        }

        // Compares the checksum of every section of the .bin with the device's.
        public int CompareFirmware()
        {
            Module1.ConsoleShow("ProgFlash::CompareFirmware()");
            byte[] image = ReadFirmwareFile();
            if (image == null)
                return 999;
            FwSection[] sections = Flash.GetSections(image);
            int result = 100;
            // Unlike UpdateFirmware, a checksum mismatch does not stop the loop, so every
            // mismatching section is listed with its address; a read error returns at once.
            for (int i = 0; i < sections.Length; i++)
            {
                int ErrorCode = m_SelsatiaDevice.m_Flash.ReadSectionChecksum(m_SelsatiaDevice.m_HidTouch, ref sections[i]);
                if (ErrorCode != 0)
                {
                    m_Console += "Error in reading section " + i + ". Error code = " + ErrorCode + Environment.NewLine;
                    m_ErrorCode = 1603;
                    m_ErrorMsg = "Reading Firmware Error";
                    return 999;
                }
                if (!sections[i].Checked)
                {
                    m_Console += "Section " + i + " @" + sections[i].Address.ToString("X6") + " checksum " + sections[i].ChecksumFromDevice.ToString("X4") + " (" + sections[i].ChecksumFromFile.ToString("X4") + ")" + Environment.NewLine;
                    m_ErrorCode = 1604;
                    m_ErrorMsg = "Firmware Checksum Is Error";
                    result = 999;
                }
            }
            if (result == 100)
                m_Console += sections.Length + " section(s) match." + Environment.NewLine;
            return result;
        }
    }
}
