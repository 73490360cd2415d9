/*
 * Writes a VID and PID taken from the item's limits into the device's parameter flash, or reads
 * them back and checks them, returning 100 for pass and 999 for fail.
 */
using System;


namespace testprogram.testitem
{
    public partial class SetupPIDVID
    {
        /// <summary>
        /// Writes VID (high limit) and PID (low limit) into the parameter flash; a string of "1"
        /// reboots the device afterwards so it enumerates with them.
        /// </summary>
        public int UpdatePidVid()
        {
            Module1.ConsoleShow("SetupPIDVID::UpdatePidVid()");
            // Only the low 16 bits of each limit are used, so a high limit of 0x12345 writes VID
            // 0x2345.
            uint vid = (uint)m_HighLimit & 0xffff;
            uint pid = (uint)m_LowLimit & 0xffff;
            string desc_string = "PID(H)=" + pid.ToString("X04") + Environment.NewLine + "VID(H)=" + vid.ToString("X04") + Environment.NewLine;
            m_LogContent += desc_string;
            m_Console += desc_string;
            // MOD_WriteParameters reads the stored map first, so only these two names change.
            int ErrorCode = MOD_WriteParameters(new string[] { "VID", "PID" }, new uint[] { vid, pid });
            if (ErrorCode != 0)
            {
                m_Console += "Error in writing PID/VID to Flash. Error code = " + ErrorCode + Environment.NewLine;
                m_ErrorCode = 1901;
                m_ErrorMsg = "Writing PID/VID Error";
                return 999;
            }
            // A failed write never reaches the reboot, because of the early return above.
            if (m_StrValue == "1" && !MOD_RebootDUT())
            {
                m_ErrorCode = 1904;
                m_ErrorMsg = "Timeout to Reboot Device";
                return 999;
            }
            return 100;
        }

        // Reads VID and PID back from the parameter flash and compares them with the limits.
        public int ComparePidVid()
        {
            Module1.ConsoleShow("SetupPIDVID::ComparePidVid()");
            if (!MOD_LoadParameters(1903))
                return 999;
            // These are masked the same way as in UpdatePidVid, so the compare matches what was
            // written.
            uint vid_chk = (uint)m_HighLimit & 0xffff;
            uint pid_chk = (uint)m_LowLimit & 0xffff;
            // A name missing from the parameter map reads as 0, which fails the compare unless
            // that limit is also 0.
            uint vid = MOD_GetParameter("VID");
            uint pid = MOD_GetParameter("PID");
            string desc_string = "PID(H)=" + pid.ToString("X04") + " (" + pid_chk.ToString("X04") + ")" + Environment.NewLine
                + "VID(H)=" + vid.ToString("X04") + " (" + vid_chk.ToString("X04") + ")" + Environment.NewLine;
            m_LogContent += desc_string;
            m_Console += desc_string;
            if (vid != vid_chk || pid != pid_chk)
            {
                m_ErrorCode = 1902;
                m_ErrorMsg = "PID/VID Is Error";
                return 999;
            }
            return 100;
        }
    }
}
