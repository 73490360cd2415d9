/*
 * Defines test items for a device reached through a SelsatiaDevice object: DeviceInfo reads or
 * checks identifiers, NoiseTest holds per-line golden minimum and maximum tables, ProgFlash
 * programs or compares firmware, and SetupConfig writes, compares or reads configuration
 * parameters. Every constructor lets the base set up common state and then calls SetupDesc, which
 * fills the XML names, display type and description from the subtype. Each Execute shown clears
 * the error state and aborts with code 1001 if CheckModel fails. It then dispatches on m_SubType,
 * maps a result of 100 to PASS and anything else to FAIL, and zeroes m_Result. ProgFlash and
 * SetupConfig start the debug interface and raise a start event before their work. Afterwards they
 * stop the interface only if it was closed on entry, then raise the stop event.
 */
using System;


using System.Linq;



using System.Windows.Forms;



using testprogram;

using ct_device;



namespace testprogram.testitem
{
    public partial class DeviceInfo : TestItem
    {
        /// <summary>
        /// Each constructor lets the base copy or set up common state, then fills the names from
        /// the subtype; if SetupDesc throws, the half-built item is disposed before the exception
        /// is rethrown, so base resources are released.
        /// </summary>
        public DeviceInfo(TestItem p_TestItem) : base(p_TestItem)
        {
            try
            {
                SetupDesc(p_TestItem.SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        /// <summary>
        /// The subtype passed in, not the source item's, selects the description here.
        /// </summary>
        public DeviceInfo(UInt32 p_SubType, TestItem p_TestItem) : base(p_SubType, p_TestItem)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        /// <summary>
        /// The device object goes only to the base; SetupDesc itself does not touch the device.
        /// </summary>
        public DeviceInfo(UInt32 p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice) :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public DeviceInfo(UInt32 p_SubType, int p_Position, string p_TestName) : base(p_SubType, p_Position, p_TestName)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public DeviceInfo(UInt32 p_SubType, int p_Position) : base(p_SubType, p_Position)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public DeviceInfo(UInt32 p_SubType) : base(p_SubType)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        /// <summary>
        /// The disposing branch has nothing of its own to free; the finally still makes
        /// base.Dispose run, and the finalizer path forwards false unchanged.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else base.Dispose(false);
        }

        public void SetupDesc(UInt32 p_SubType)
        {
            // Subtypes 0 to 99 select the FWID check, exactly 200 the reference-image check, and
            // every other value (100 to 199, 201 and above) the HW/SN/FW read; for example 150
            // gives "Get HW/SN/FW".
            Module1.ConsoleShow("DeviceInfo::SetupDesc()");
            // The names follow the argument, which is stored at the end of the method.
            if (p_SubType < 100)
            {
                m_XML_TestType = "DeviceInfo";
                m_XML_TestName = "Check FWID";
                m_Type = "DeviceInfo\t: Check FWID";
                m_Description = "Device Info is intended to get identifiers of the SelsaTia device, or Panel Dimension";
            }
            else if (p_SubType == 200)
            {
                m_XML_TestType = "DeviceInfo";
                m_XML_TestName = "Check RefImg Status";
                m_Type = "DeviceInfo\t: Check RefImg Status";
                m_Description = "Device Info is intended to compare AUTOCAL_GEN_CONF value in flash";
            }
            else
            {
                m_XML_TestType = "DeviceInfo";
                m_XML_TestName = "Get HW/SN/FW";
                m_Type = "DeviceInfo\t: Get HW/SN/FW";
                m_Description = "Get HW/SN/FW is intended to get HW_ID, SN and FW_ID values";
            }
            m_SubType = p_SubType;
            // Console and log output are switched on for every subtype.
            m_enConsole = true;
            m_enLog = true;
        }

        /// <summary>
        /// The branch taken here repeats the subtype ranges of SetupDesc, so the two must be
        /// changed together.
        /// </summary>
        public override void Execute()
        {
            Module1.ConsoleShow("DeviceInfo::Execute()");
            ResetProgress(1, 5);
            // Error state is cleared first, so a passing run leaves no code or message from an
            // earlier run.
            m_ErrorCode = 0;
            m_ErrorMsg = "";

            SetProgress(1, 100);

            // A positive return from CheckModel aborts with error 1001 before any device command;
            // progress is still completed and m_TestState is left as it was.
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            if (m_SubType < 100)
            {
                SetRichText("Check FWID ...", true);
                m_Result = Check_FWID(m_SubType);
            }
            else if (m_SubType == 200)
            {
                SetRichText("Check RefImg Status ...", true);
                m_Result = Check_RefImg();
            }
            else
            {
                SetRichText("Get HW/SN/FW ...", true);
                m_Result = Get_HWSN(m_SubType);
            }

            // Only a result of exactly 100 counts as a pass; any other value, including 0, fails.
            if (m_Result == 100)
                m_TestState = t_TState.PASS;
            else
                m_TestState = t_TState.FAIL;

            // Once mapped, m_Result is zeroed, so the outcome of the run survives in m_TestState
            // rather than in m_Result.
            m_Result = 0;

            FullProgress();
        } // End Execute()

        /// <summary>
        /// Builds printable text from the device's firmwareId using its eight-digit uppercase hex
        /// form plus a revision taken from the low bits; bits 12 to 15 (hex digit 4) choose between
        /// two layouts.
        /// </summary>
        public string getFWID()
        {
            string fwid = null;
            string hexfwid = null;
            Module1.ConsoleShow("DeviceInfo::getFWID()");
            // Starts empty, so a zero firmwareId in the second branch returns an empty string.
            fwid = "";

            // PCON
            if ((m_SelsatiaDevice.firmwareId & 0xF000) == 0x8000)
            {
                
                // Layout used when bits 12 to 15 equal 8.
                uint rid;
                // X8 pads to eight uppercase digits, so the fixed indices below stay in range for
                // any value.
                hexfwid = m_SelsatiaDevice.firmwareId.ToString("X8");

                //get PCON AS/JS
                string as_code;
                // Digits 3 and 4 are compared with the two-letter codes; on a match the code is
                // followed by digit 0, then "." and digit 1, "." and digit 2, and digits 5 to 7.
                as_code = hexfwid.Substring(3, 2);

                if ((as_code == "AS") || (as_code == "JS"))
                {
                    fwid = as_code;

                    fwid = fwid + hexfwid[0];
                    fwid = fwid + "." + hexfwid[1];
                    fwid = fwid + "." + hexfwid[2];
                    fwid = fwid + hexfwid.Substring(5, 3);
                }
                else
                {
                    // Any other pair gives the prefix "X"; for example 0x00008123 gives hex
                    // "00008123", pair "08", and the final text "X (r291)".
                    fwid = "X";
                }
                // This revision keeps only the low 11 bits, so bit 11 is dropped: 0x8123 & 0x07FF
                // = 0x123 = 291.
                rid = (m_SelsatiaDevice.firmwareId ) & 0x07FF;
                fwid = fwid + " (r" + rid.ToString() + ")";
            }
            else
            {
                // Layout used for any value of bits 12 to 15 other than 8.
                uint rid;

				// A zero id returns the empty string set above, before any formatting.
				if (m_SelsatiaDevice.firmwareId == 0)
					return fwid;
				
                hexfwid = m_SelsatiaDevice.firmwareId.ToString("X8");

                // Hex digit 4 picks the leading letter: '1' gives "T", '2' gives "S", anything
                // else "X".
                if (hexfwid[4].CompareTo('1') == 0)
                {
                    fwid = "T";
                }
                else if (hexfwid[4].CompareTo('2') == 0)
                {
                    fwid = "S";
                }
                else
                {
                    fwid = "X";
                }

                // Digits 0 to 3 follow as d0.d1.d2d3; for example 0x21301177 gives hex "21301177",
                // letter "T", then "T2.1.30".
                fwid = fwid + hexfwid[0];
                fwid = fwid + "." + hexfwid[1];
                fwid = fwid + "." + hexfwid[2];
                fwid = fwid + hexfwid[3];
                // Here the revision keeps the low 12 bits: 0x21301177 & 0xFFF = 0x177 = 375, so
                // the example ends as "T2.1.30 (r375)".
                rid = m_SelsatiaDevice.firmwareId & 0xFFF;
                fwid = fwid + " (r" + rid.ToString() + ")";
            }

            return fwid;
        } // End getFWID()
    } // End of Class DeviceInfo

    public partial class NoiseTest : TestItem
    {
        /// <summary>
        /// Golden limit tables indexed by line; both stay null until CreateGolden runs, and the
        /// accessors below treat null as no table.
        /// </summary>
        private UInt16[] m_CS_Golden_Min;
        private UInt16[] m_CS_Golden_Max;
        /// <summary>
        /// Reset to false by every SetupDesc call.
        /// </summary>
        private bool m_LoadGoldenFile = false;

        private int m_ChannelMode;
        private int m_PassPercentage;

        /// <summary>
        /// Constructors follow the DeviceInfo pattern: SetupDesc runs after the base, and a failure
        /// disposes the item before rethrowing.
        /// </summary>
        public NoiseTest(TestItem p_TestItem) : base(p_TestItem)
        {
            try
            {
                SetupDesc(p_TestItem.SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public NoiseTest(UInt32 p_SubType, TestItem p_TestItem) : base(p_SubType, p_TestItem)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public NoiseTest(UInt32 p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice) :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public NoiseTest(UInt32 p_SubType, int p_Position, string p_TestName) : base(p_SubType, p_Position, p_TestName)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public NoiseTest(UInt32 p_SubType, int p_Position) : base(p_SubType, p_Position)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public NoiseTest(UInt32 p_SubType) : base(p_SubType)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        /// <summary>
        /// Nothing of its own to free; base.Dispose runs on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else base.Dispose(false);
        }

        /// <summary>
        /// Only subtypes 0, 1 and 10 are matched exactly; every other value, such as 2 or 11, falls
        /// through to the Adv maximum description.
        /// </summary>
        public void SetupDesc(UInt32 p_SubType)
        {
            Module1.ConsoleShow("NoiseTest::SetupDesc()");
            if (p_SubType == 0)
            {
                m_XML_TestType = "NoiseTest";
                m_XML_TestName = "ADC Level - Min";
                m_Type = "NoiseTest\t: ADC Level - Min";
                m_Description = "ADC level is intended to read raw data, and compute minimum value of each column\'s signal. Without touching the screen it gives the ADC level";
            }
            else if (p_SubType == 1)
            {
                m_XML_TestType = "NoiseTest";
                m_XML_TestName = "ADC Level - Max";
                m_Type = "NoiseTest\t: ADC Level - Max";
                m_Description = "ADC level is intended to read raw data, and compute maximum value of each column\'s signal. Without touching the screen it gives the ADC level";
            }
            else if (p_SubType == 10)
            {
                // Subtype 10 switches the XML test type to the Adv name while keeping the minimum
                // wording.
                m_XML_TestType = "NoiseTest_Adv";
                m_XML_TestName = "ADC Level - Min";
                m_Type = "NoiseTest_Adv\t: ADC Level - Min";
                m_Description = "ADC level Adv is intended to read raw data, and compute minimum value of each column\'s signal. Without touching the screen it gives the ADC level";
            }
            else
            {
                m_XML_TestType = "NoiseTest_Adv";
                m_XML_TestName = "ADC Level - Max";
                m_Type = "NoiseTest_Adv\t: ADC Level - Max";
                m_Description = "ADC level Adv is intended to read raw data, and compute maximum value of each column\'s signal. Without touching the screen it gives the ADC level";
            }
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
            // Clearing the flag on every call means a re-described item starts with no golden file
            // marked as loaded.
            m_LoadGoldenFile = false;
        }

        /// <summary>
        /// Replaces both tables with fresh 128-entry arrays (127 + 1), so earlier values are
        /// dropped; valid indices are 0 to 127.
        /// </summary>
        public void CreateGolden()
        {
            Module1.ConsoleShow("NoiseTest::CreateGolden()");
            int i;
            int MAX_NUM_TX_LINES = 127;
            m_CS_Golden_Min = null;
            m_CS_Golden_Min = new UInt16[MAX_NUM_TX_LINES + 1];
            m_CS_Golden_Max = null;
            m_CS_Golden_Max = new UInt16[MAX_NUM_TX_LINES + 1];

            // Both tables are zeroed, so a get before any set returns 0, the same as the null
            // case.
            for (i = 0; i < m_CS_Golden_Min.Length; i++)
                m_CS_Golden_Min[i] = 0;

            for (i = 0; i < m_CS_Golden_Max.Length; i++)
                m_CS_Golden_Max[i] = 0;
        }

        /// <summary>
        /// Type 0 reads the minimum table and any other Type the maximum; if either table is null
        /// the result is 0, and an Index outside 0 to 127 throws IndexOutOfRangeException.
        /// </summary>
        public UInt16 get_CS_Golden(int Type, int Index)
        {
            if (m_CS_Golden_Min == null || m_CS_Golden_Max == null) return 0;
            else if (Type == 0) return m_CS_Golden_Min[Index];
            else return m_CS_Golden_Max[Index];
        }

        /// <summary>
        /// Mirrors get_CS_Golden: writes are silently dropped until CreateGolden has run, and Type
        /// 0 targets the minimum table while any other value targets the maximum.
        /// </summary>
        public void set_CS_Golden(int Type, int Index, UInt16 Value)
        {
            if (m_CS_Golden_Min == null || m_CS_Golden_Max == null) { return; }
            else if (Type == 0) m_CS_Golden_Min[Index] = Value;
            else m_CS_Golden_Max[Index] = Value;
        }
    }

   

    public partial class ProgFlash : TestItem
    {
        /// <summary>
        /// Same construct-then-describe pattern; a throwing SetupDesc disposes the item and
        /// rethrows.
        /// </summary>
        public ProgFlash(TestItem p_TestItem)
            : base(p_TestItem)
        {
            try
            {
                SetupDesc(p_TestItem.SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public ProgFlash(UInt32 p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public ProgFlash(UInt32 p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice) :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public ProgFlash(UInt32 p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public ProgFlash(UInt32 p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public ProgFlash(UInt32 p_SubType)
            : base(p_SubType)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        /// <summary>
        /// Nothing of its own to free; base.Dispose runs on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else base.Dispose(false);
        }

        /// <summary>
        /// Subtype 0 selects programming; every other value selects the compare wording.
        /// </summary>
        public void SetupDesc(UInt32 p_SubType)
        {
            Module1.ConsoleShow("ProgFlash::SetupDesc()");
            m_XML_TestType = "ProgFlash";
            if (p_SubType == 0)
            {
                m_XML_TestName = "Program Firmware";
                m_Type = "ProgFlash\t: Program Firmware";
                m_Description = "Program firmware is intended to program firmware in flash";
            }
            else
            {
                m_XML_TestName = "Compare Firmware";
                m_Type = "ProgFlash\t: Compare Firmware";
                m_Description = "Compare firmware is intended to compare firmware in flash";
            }

            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
            // Both limits are zeroed for either subtype, replacing whatever the base constructor
            // left in them.
            m_LowLimit = 0;
            m_HighLimit = 0;
        }

        /// <summary>
        /// Order: device check, debug interface start, start event, pause, the firmware operation
        /// chosen by subtype, result mapping, conditional interface stop, completed progress, then
        /// the stop event.
        /// </summary>
        public override void Execute()
        {
            bool ctdiState;

            Module1.ConsoleShow("ProgFlash::Execute()");
            ResetProgress(1, 18);
            m_ErrorCode = 0;
            m_ErrorMsg = "";

            SetProgress(1, 100);

            // On a failed CheckModel this returns before the debug interface is touched or the
            // start event is raised, so no stop event follows either.
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }


            // Enabline DI
            // The state an earlier step left is kept; the flag is then cleared so the start is sent.
            ctdiState = m_SelsatiaDevice.DebugInterfaceOpen;
            m_SelsatiaDevice.DebugInterfaceOpen = false;
            // The start is sent on every run that passes the device check; only the closing at the
            // end depends on the saved state.
            m_SelsatiaDevice.ControllerStartDebugInterface();
            raise_EventStartRun(this, EventArgs.Empty);

            Module1.Sleep(200);

            // Subtype 0 updates and any other value compares, matching the wording set in
            // SetupDesc.
            if (m_SubType == 0)
            {
                SetRichText("Firmware Update to Flash ...", true);
                m_Result = UpdateFirmware();
            }
            else
            {
                SetRichText("Firmware Compare from Flash ...", true);
                m_Result = CompareFirmware();
            }

            // Only exactly 100 passes.
            if (m_Result == 100)
                m_TestState = t_TState.PASS;
            else
                m_TestState = t_TState.FAIL;

            m_Result = 0;

            // Closing DI if Didn't Opened Before.
            if (!ctdiState)
            {
                // If the interface was already open on entry it is left open for the step that
                // opened it.
                m_SelsatiaDevice.ControllerStopDebugInterface();
            }
            FullProgress();
            // The stop event is raised last, after progress is completed, pairing with the start
            // event above.
            raise_EventStopRun(this, EventArgs.Empty);

        }

    }

    // Write All Config into Flash
    public partial class SetupConfig : TestItem
    {
        /// <summary>
        /// Same construct-then-describe pattern as the other items.
        /// </summary>
        public SetupConfig(TestItem p_TestItem)
            : base(p_TestItem)
        {
            try
            {
                SetupDesc(p_TestItem.SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public SetupConfig(UInt32 p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public SetupConfig(UInt32 p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice) :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public SetupConfig(UInt32 p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public SetupConfig(UInt32 p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        public SetupConfig(UInt32 p_SubType)
            : base(p_SubType)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                Dispose();
                throw; // rethrow
            }
        }

        /// <summary>
        /// Nothing of its own to free; base.Dispose runs on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else base.Dispose(false);
        }

        /// <summary>
        /// Subtypes 0, 1, 3 and 6 each get their own name, type and description; the XML test type
        /// is set for every subtype.
        /// </summary>
        public void SetupDesc(UInt32 p_SubType)
        {
            Module1.ConsoleShow("SetupConfig::SetupDesc()");
            m_XML_TestType = "SetupConfig";
            if (p_SubType == 0)
            {
                m_XML_TestName = "Program Flash (XMLS)";
                m_Type = "SetupConfig\t: Program Flash (XMLS)";
                m_Description = "Program Flash (All parameters in Flash) is intended to program all parameters in flash";
            }
            else if (p_SubType == 1)
            {
                m_XML_TestName = "Compare Flash (XMLS)";
                m_Type = "SetupConfig\t: Compare Flash (XMLS)";
                m_Description = "Compare Flash (All parameters in Flash) is intended to compare all parameters in flash";
            }
            else if (p_SubType == 3)
            {
                m_XML_TestName = "Program Flash New (XMLS)";
                m_Type = "SetupConfig\t: Program Flash New (XMLS)";
                m_Description = "Program Flash is intended to program all parameters in the new way";
            }
            else if (p_SubType == 6)
            {
                m_XML_TestName = "Program RAM (XMLS)";
                m_Type = "SetupConfig\t: Program RAM (XMLS)";
                m_Description = "Program RAM (All parameters in RAM) is intended to program all parameters in RAM";
            }

            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
        }

		/// <summary>
		/// Same order as ProgFlash, with an extra firmware-version test that decides which update
		/// routine the subtype 0 write uses.
		/// </summary>
		public override void Execute()
		{
			// Set to 1 when the firmware revision is at or below a limit that depends on its
			// family; it routes the subtype 0 write through UpdateConfigNew instead of
			// UpdateConfig.
			int pcon41k40ack = 0;
			bool ctdiState;

			Module1.ConsoleShow("SetupConfig::Execute()");
			ResetProgress(1, 14);
			m_ErrorCode = 0;
			m_ErrorMsg = "";

			SetProgress(1, 100);

			if (CheckModel() > 0)
			{
				m_ErrorCode = 1001;
				m_ErrorMsg = "Open Device Error";
				FullProgress();
				return;
			}

			// Enabline DI
			// The state an earlier step left is kept; the flag is then cleared so the start is sent.
			ctdiState = m_SelsatiaDevice.DebugInterfaceOpen;
			m_SelsatiaDevice.DebugInterfaceOpen = false;
			m_SelsatiaDevice.ControllerStartDebugInterface();
			raise_EventStartRun(this, EventArgs.Empty);

			// Bits 12 to 15 give the family and the low 12 bits the revision: family 8 needs at
			// most 374 and family 2 at most 375; for example 0x8176 (revision 374) sets the flag,
			// while 0x8177 (375) does not.
			if ((m_SelsatiaDevice.firmwareId & 0xF000) == 0x8000)
			{
				if ( ((m_SelsatiaDevice.firmwareId & 0x0FFF) <= 374) )
				{
					pcon41k40ack = 1;
				}
			}				
			else if ((m_SelsatiaDevice.firmwareId & 0xF000) == 0x2000)
			{ // T4K
				if ( ((m_SelsatiaDevice.firmwareId & 0x0FFF) <= 375) )
				{
					pcon41k40ack = 1;
				}
			}

			if (m_SubType == 0) // Write to Flash
			{
				SetRichText("XMLS Update to Flash ...", true);
				// m_LowLimit acts as a mode here: 2 writes the partial set (UpdateAll false), any
				// other value writes everything.
				if (m_LowLimit == 2) // 2: 100% View Part
				{
					if (pcon41k40ack > 0)
					{
						// Both routines receive the same UpdateAll choice; only which routine runs
						// depends on the firmware flag.
						m_Result = UpdateConfigNew(false, true);
					}
					else
					{
						m_Result = UpdateConfig(false);
					}
				}
				else   // Update All
				{
					if (pcon41k40ack > 0)
					{
						m_Result = UpdateConfigNew(true, true);
					}
					else
					{
						m_Result = UpdateConfig(true);
					}
				}

			}
			else if (m_SubType == 1)
			{
				SetRichText("XMLS Compare from Flash ...", true);
				// Subtype 1 always compares the full parameter set, whatever m_LowLimit holds.
				m_Result = CompareConfig(true);
			}
			else if (m_SubType == 3) // Write to Flash
			{
				SetRichText("XMLS Update to Flash in the new way...", true);
				{
					// Subtype 3 uses UpdateConfigNew regardless of the firmware flag, but still
					// honours the m_LowLimit mode.
					if (m_LowLimit == 2) // 2: 100% View Part
					{
						m_Result = UpdateConfigNew(false, true);
					}
					else   // Update All
					{
						m_Result = UpdateConfigNew(true, true);
					}
				}
			}


			// Only exactly 100 passes; the value is then zeroed as in the other items.
			if (m_Result == 100)
				m_TestState = t_TState.PASS;
			else
				m_TestState = t_TState.FAIL;

			m_Result = 0;

			// Closing DI if Didn't Opened Before.
			if (!ctdiState)
			{
				// Stopped only when the interface was closed on entry.
				m_SelsatiaDevice.ControllerStopDebugInterface();
			}
			FullProgress();
			raise_EventStopRun(this, EventArgs.Empty);
		}

        /// <summary>
        /// Forwards to the two-argument overload with true as the second argument.
        /// </summary>
        public int UpdateConfig(bool UpdateAll)
        {
            Module1.ConsoleShow("SetupConfig::UpdateConfig()");
            return UpdateConfig(UpdateAll, true);
        }

        /// <summary>
        /// Reads the stored configuration without writing: the result starts at 100 and drops to
        /// 999, with an error code and message, on a failed flash enable or a failed read.
        /// </summary>
        public int UpdateConfigTest(bool UpdateAll)
        {
            Module1.ConsoleShow("SetupConfig::UpdateConfigTest()");
            int returnValue;
            string s;
            int ErrorCode;
            bool ctdiState;

            // Initial pass value; only the failure branches below change it.
            m_Result = 100;
            // The state an earlier step left is kept; the flag is then cleared so the start is sent.
            ctdiState = m_SelsatiaDevice.DebugInterfaceOpen;
            m_SelsatiaDevice.DebugInterfaceOpen = false;
            // This opens the interface again even when the caller already did, and closes it below
            // only if it was closed on entry.
            m_SelsatiaDevice.ControllerStartDebugInterface();

            // Touch is disabled before flash access and re-enabled after flash is disabled, on
            // every path that doesn't throw.
            MOD_DisableTouch();

            // Verify
            Module1.ConsoleShow("Reading Configuration ...");
            // A non-zero return from MOD_EnableFlash skips the read and records error 1009.
            ErrorCode = MOD_EnableFlash();
            if (ErrorCode == 0)
            {
                SetRichText("Reading Config ...", true);
                ErrorCode = m_SelsatiaDevice.PFlashOperation(flash.SetupConfigOpCode.Mod_READ);
                Module1.Sleep(100);
                SetProgress(1, 100);

                // Only a positive code from the read is treated as an error; ERR_EMPTY maps to
                // 1806, and any other positive code maps to 1807.
                if (ErrorCode > 0)
                {
                    switch (ErrorCode)
                    {
                        case flash.Flash.ERR_EMPTY:
                            m_Console += "There is no parameters in Flash. Please write them before." + System.Environment.NewLine;
                            m_Result = 999;
                            m_ErrorCode = 1806;
                            m_ErrorMsg = "Parameters Is Null";
                            break;
                        default:
                            // The raw code is echoed; for example a read code of 5 appends "Error
                            // code = 5" to the console text.
                            s = ErrorCode.ToString();
                            m_Console += "Error in reading the parameters from Flash.\r\nError code = " + s + System.Environment.NewLine;
                            m_Result = 999;
                            m_ErrorCode = 1807;
                            m_ErrorMsg = "Reading Parameters Error";
                            break;
                    }
                }
            }
            else
            {
                m_Console += "Enable Flash Error." + System.Environment.NewLine;
                m_Result = 999;
                m_ErrorCode = 1009;
                m_ErrorMsg = "Enable Flash Error";
            }

            // Flash is disabled even when enabling it failed.
            MOD_DisableFlash();
            MOD_EnableTouch();

            // Closing DI if Didn't Opened Before.
            if (!ctdiState)
            {
                m_SelsatiaDevice.ControllerStopDebugInterface();
            }
            // Unlike Execute, m_Result is left at its final value rather than zeroed, so callers
            // see 100 or 999 both here and in the field.
            returnValue = (int)m_Result;
            return returnValue;
        }
    }

}
