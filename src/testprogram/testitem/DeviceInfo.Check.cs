using System;


namespace testprogram.testitem
{
    public partial class DeviceInfo
    {
        /// <summary>
        /// Compares the device with the 32 hex digits of the string: hardware id, firmware id,
        /// TP width and TP height (CS and CD channels of the panel). The sub type's bits 0..3
        /// pick which of the four are checked; 15 checks all.
        /// </summary>
        public int Check_FWID(uint p_SubType)
        {
            Module1.ConsoleShow("DeviceInfo::Check_FWID()");
            string expected = (m_StrValue ?? "").PadRight(32, '0');
            uint[] device = { m_SelsatiaDevice.hardwareId, m_SelsatiaDevice.firmwareId,
                (uint)(m_SelsatiaDevice.LastCS - m_SelsatiaDevice.FirstCS + 1), (uint)(m_SelsatiaDevice.LastCD - m_SelsatiaDevice.FirstCD + 1) };
            string[] names = { "HWID(H)", "FWID(H)", "TP Width(H)", "TP Height(H)" };
            string[] errors = { "Hardware ID Is Error", "Firmware ID Is Error", "TP Width Is Error", "TP Height Is Error" };
            int result = 100;
            for (int i = 0; i < 4; i++)
            {
                if ((p_SubType & (1u << i)) == 0)
                    continue;
                uint value = Module1.HexStr0x2Int(expected.Substring(i * 8, 8));
                string desc_string = names[i] + "=" + device[i].ToString("X8") + " (" + value.ToString("X8") + ")" + Environment.NewLine;
                m_LogContent += desc_string;
                m_Console += desc_string;
                if (device[i] != value && result == 100)
                {
                    result = 999;
                    m_ErrorCode = (uint)(1501 + Math.Min(i, 2));
                    m_ErrorMsg = errors[i];
                }
            }
            return result;
        }

        // Logs hardware id, serial number and firmware id (with its readable name).
        public int Get_HWSN(uint p_SubType)
        {
            Module1.ConsoleShow("DeviceInfo::Get_HWSN()");
            string desc_string = "HW_ID(H)=" + m_SelsatiaDevice.hardwareId.ToString("X8") + Environment.NewLine
                + "SN=" + m_SelsatiaDevice.serialNo.ToString() + Environment.NewLine
                + "FW_ID(H)=" + m_SelsatiaDevice.firmwareId.ToString("X8") + " " + getFWID() + Environment.NewLine;
            m_LogContent += desc_string;
            m_Console += desc_string;
            return 100;
        }

        // Compares AUTOCAL_GEN_CONF in the device's parameter flash with the low limit.
        public int Check_RefImg()
        {
            Module1.ConsoleShow("DeviceInfo::Check_RefImg()");
            if (!MOD_LoadParameters(1504))
                return 999;
            uint value = MOD_GetParameter("AUTOCAL_GEN_CONF");
            uint expected = (uint)m_LowLimit & 0xFFFF;
            string desc_string = "AUTOCAL_GEN_CONF(H)=" + value.ToString("X4") + " (" + expected.ToString("X4") + ")" + Environment.NewLine;
            m_LogContent += desc_string;
            m_Console += desc_string;
            if (value != expected)
            {
                m_ErrorCode = 1505;
                m_ErrorMsg = "AUTOCAL_GEN_CONF Is Error";
                return 999;
            }
            return 100;
        }
    }
}
