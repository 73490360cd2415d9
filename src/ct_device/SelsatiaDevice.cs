/*
 * Wraps a touch controller reached over several USB HID interfaces. It identifies the controller
 * from its firmware ID, decodes touch reports in several byte layouts, reads palm cluster, region
 * and water lists, and opens or closes a debug interface. readDeviceID has to run first, since it
 * sets ControllerType, SVNRevision and m_ProtocolVersion. These choose the report layout in
 * ControllerGetTouches, gate the non-"S" debug-interface calls (protocol 1) and gate the palm
 * queries (protocol 2). m_HidTouch carries touch reports, commands and feature requests, while
 * m_HidCustom is the interface whose streaming thread and active state the debug-interface code
 * starts and waits on; results land in shared public arrays and in m_TouchesContainer, and
 * listeners learn of them through the events declared here.
 */
using UsbHid;
using System;
using System.Threading;
using System.Windows.Forms;
using flash;
using parameters;
using BriteFen;

namespace ct_device
{
	public partial class SelsatiaDevice : IDisposable
	{
		/// <summary>
		/// Image source number sent to an "S" controller, with command 16, by
		/// ControllerStartDebugInterface_WD through currentImgSrc.
		/// </summary>
		private ushort m_currentImgSrc = 0;

		/// <summary>
		/// Copy of the last decoded touch frame; ControllerGetTouches assigns the caller's
		/// container into it on success, and also on each failure exit of the variable-length
		/// "T"/"U" branch.
		/// </summary>
		public TouchesContainer m_TouchesContainer;

		/// <summary>
		/// Holds 64 entries filled by ControllerGetRegions; entries past the last reported region
		/// keep ID 0 because that method clears every ID first.
		/// </summary>
		public PalmRegion_v2[] m_PalmRegions;

		public ushort m_PalmTxCounter;

		private byte[] m_hwSignature;

		private string m_FW_MoreInfo = "No more info about firmware";

		/// <summary>
		/// Upper bound for touch slots: it sizes m_TouchesContainer, limits the slot-clearing loops
		/// and is the highest touch ID accepted from a variable-length report.
		/// </summary>
		private byte m_nTouchesMax = 10;

		private uint m_serialNo;

		private uint m_hardwareId;

		private uint m_firmwareId;

		private string m_ControllerType;

		private string m_FWVersion;

		private ushort m_SVNRevision;

		private byte m_SVNFwLocalModif;

		/// <summary>
		/// Number of touch records walked in a variable-length report; stored as uint but read back
		/// as a byte through NTouchPerReport.
		/// </summary>
		private uint m_NTouchPerReport = 10;

		/// <summary>
		/// Bytes per touch record, multiplied by m_NTouchPerReport to find where the timestamp sits
		/// in a variable-length report.
		/// </summary>
		private byte m_NBytesTouch;

		private ushort m_SVNAlgoRevision;

		private byte m_SVNAlgoLocalModif;

		/// <summary>
		/// Top byte of firmwareId, set by readDeviceID; the values 35 and 37 select protocol 2.
		/// </summary>
		private byte m_AlgoVersion;

		/// <summary>
		/// Is 0 before readDeviceID and 1 or 2 after it; the non-"S" debug-interface open and close
		/// paths require 1, and the palm cluster, region and water queries require 2.
		/// </summary>
		private byte m_ProtocolVersion;

		public PalmCluster[] m_PalmClusters;

		public PalmWater[] m_PalmWaters;

		private byte[] m_inBuffer;

		/// <summary>
		/// Becomes true only after a successful debug-interface handshake, or at once for "S"
		/// controllers, and false again when it is closed; the open and close paths test it so the
		/// handshake is not repeated.
		/// </summary>
		public bool m_DebugInterfaceOpen;

		public RandomAccessParameter[] m_RandomAccessParameters;

        /// <summary>
        /// Set by readDeviceID: true together with protocol 2, false with protocol 1.
        /// </summary>
        private bool m_ImagePolling = false;

        public bool m_DeviceBootReady;

		public string m_BoardType;

		public int m_RebootDevice;

		public bool m_AS1623_Limit;

		public int m_frameSizeMax;

		public int m_rawDataBufSize;

		public int m_RandomAccessWrong;

		/// <summary>
		/// Image row length that ControllerGetZ uses to turn a column and row into an index into
		/// m_Image.
		/// </summary>
		public ushort m_FrameWidth = 48;

		public ushort m_FrameHeight = 32;

		public bool Status_SoftReset;

		public bool Status_ParameterMode;

		public bool Status_FlashMode;

		public bool Status_UpdateFW;

		public bool Status_UpdatePFlash;

		public bool Status_UpdateRefImg;

		public bool Status_RetrievePFlash;

		public bool Status_RetrieveRefImg;

		public bool Status_AlgoEnable;

		public bool Status_CalibrationFull;

		public bool Status_CalibrationAuto;

		public bool Status_TouchesDetected;

		public byte Status_ResetCounter;

		public ushort Status_ImgSource;

		private ushort m_FirstCS;

		private ushort m_FirstCD;

		private ushort m_LastCS;

		private ushort m_LastCD;

		private ushort m_USB_DBG_CFG;

		/// <summary>
		/// Latest image held by this object; ControllerGetImg copies it out and ControllerGetZ
		/// reads single cells from it.
		/// </summary>
		private ushort[] m_Image;

		/// <summary>
		/// Touch interface: touch reports are read from it, commands and feature requests go
		/// through it, and its wake-up events are forwarded by the constructor.
		/// </summary>
		public usbHidCommunication m_HidTouch = new usbHidCommunication(0, 2, 8, 65, 0);

		/// <summary>
		/// Second interface whose streaming thread and active state the debug-interface calls and
		/// openThread/closeThread control.
		/// </summary>
		public usbHidCommunication m_HidCustom = new usbHidCommunication(1, 2, 1531, 65, 0);

		/// <summary>
		/// Created lazily by openRandomAccessParameters and disposed with the device.
		/// </summary>
		public usbHidCommunication m_HidParams;

		public Flash m_Flash = null;

		public Parameters m_Parameters = null;

		public HeadedParameters m_HeadedParameters = null;

		private ushort m_chA_X;

		private ushort m_chA_Y;

		private ushort m_chB_X;

		private ushort m_chB_Y;

		private ushort m_chC_X;

		private ushort m_chC_Y;

		private ushort m_chD_X;

		private ushort m_chD_Y;

		private bool m_chA_en;

		private bool m_chB_en;

		private bool m_chC_en;

		private bool m_chD_en;

		private ushort m_Scope1stSampleIdx;

		private ushort m_ScopeSampleNb;

		/// <summary>
		/// Per-channel sample buffers of 64 entries each, exposed read-only as ChA_Samples through
		/// ChD_Samples.
		/// </summary>
		private ushort[] m_ChA_Samples;

		private ushort[] m_ChB_Samples;

		private ushort[] m_ChC_Samples;

		private ushort[] m_ChD_Samples;

		public FullScreen m_FullScreen = null;

		public byte[] m_DefinedPSW;

		public bool DSP_Stopped;

		/// <summary>
		/// Field initializers run before this body, so the touch container is sized with
		/// m_nTouchesMax at its default of 10. The wake-up events of m_HidTouch are subscribed here
		/// so that listeners attached to this object hear about them with this object as sender.
		/// </summary>
		public SelsatiaDevice()
		{
			m_hwSignature = new byte[256];
			m_TouchesContainer = new TouchesContainer(m_nTouchesMax);
			m_AlgoVersion = 0;
			m_ProtocolVersion = 0;
			m_HidTouch.EventStartWakingUp += CatchStartWakingUp;
			m_HidTouch.EventStopWakingUp += CatchStopWakingUp;
			m_Parameters = new Parameters();
			m_HeadedParameters = new HeadedParameters();
			m_Flash = new Flash();
			m_DebugInterfaceOpen = false;
			DSP_Stopped = false;
			chA_X = 0;
			chA_Y = 0;
			chA_en = false;
			// Each scope channel gets 64 samples; the palm arrays below also hold 64 entries, and
			// ControllerGetClusters and ControllerGetWaters reject a reported count above that
			// size.
			m_ChA_Samples = new ushort[64];
			chB_X = 0;
			chB_Y = 0;
			chB_en = false;
			m_ChB_Samples = new ushort[64];
			chC_X = 0;
			chC_Y = 0;
			chC_en = false;
			m_ChC_Samples = new ushort[64];
			chD_X = 0;
			chD_Y = 0;
			chD_en = false;
			m_ChD_Samples = new ushort[64];
			m_PalmRegions = new PalmRegion_v2[64];
			m_PalmClusters = new PalmCluster[64];
			m_PalmWaters = new PalmWater[64];
			m_AS1623_Limit = false;
		}

		/// <summary>
		/// Managed members are released only on explicit Dispose; the finalizer path passes false
		/// and skips this. m_PalmWaters is not touched here.
		/// </summary>
		private void SelsatiaDevice_Dispose(bool disposing)
		{
			// Each interface and helper is disposed only if present; m_HidParams in particular
			// exists only after openRandomAccessParameters has run.
			if (m_HidParams != null)
			{
				m_HidParams.Dispose();
			}
			if (m_HidTouch != null)
			{
				m_HidTouch.Dispose();
			}
			if (m_HidCustom != null)
			{
				m_HidCustom.Dispose();
			}
			if (m_Parameters != null)
			{
				m_Parameters.Dispose();
			}
			if (m_Flash != null)
			{
				m_Flash.Dispose();
			}
			// The remaining arrays are only dropped, so the garbage collector can reclaim them
			// once no caller still holds a reference.
			if (m_inBuffer != null)
			{
				m_inBuffer = null;
			}
			if (m_Image != null)
			{
				m_Image = null;
			}
			if (m_ChA_Samples != null)
			{
				m_ChA_Samples = null;
			}
			if (m_ChB_Samples != null)
			{
				m_ChB_Samples = null;
			}
			if (m_ChC_Samples != null)
			{
				m_ChC_Samples = null;
			}
			if (m_ChD_Samples != null)
			{
				m_ChD_Samples = null;
			}
			if (m_RandomAccessParameters != null && m_RandomAccessParameters.Length > 0)
			{
				m_RandomAccessParameters = null;
			}
			if (m_PalmRegions != null)
			{
				m_PalmRegions = null;
			}
			if (m_PalmClusters != null)
			{
				m_PalmClusters = null;
			}
		}

		public event EventHandler EventProcessData;
		/// <summary>
		/// The handler is copied into a local before the null test, so a handler removed on another
		/// thread between the test and the call cannot leave a null delegate to invoke; every
		/// raise_ method below uses the same pattern.
		/// </summary>
		protected void raise_EventProcessData(object value0, EventArgs value1)
		{
			EventHandler ev = EventProcessData;
			if (ev != null) ev(value0, value1);
		}

		public event EventHandler EventNewImage;
		protected void raise_EventNewImage(object value0, EventArgs value1)
		{
			EventHandler ev = EventNewImage;
			if (ev != null) ev(value0, value1);
		}
		/// <summary>
		/// Hands both HID interfaces and the controller type to the flash helper for this operation
		/// and passes its integer result back unchanged.
		/// </summary>
		public int PFlashOperation(SetupConfigOpCode p_Operation)
		{
			int ret = m_Flash.PFlashOperation(p_Operation, m_HidCustom, m_HidTouch, m_ControllerType);
			return ret;
		}
		/// <summary>
		/// For an "S" controller this sends command 5 with value 1 and then command 16 carrying
		/// currentImgSrc, each followed by a 100-unit Sleep, and marks the interface open before
		/// sending; other types fall through to ControllerStartDebugInterface. Nothing happens when
		/// the touch device is detached.
		/// </summary>
		public void ControllerStartDebugInterface_WD()
		{
			if (!m_HidTouch.isDeviceAttached())
			{
				return;
			}
			if (ControllerType == "S")
			{
				m_DebugInterfaceOpen = true;
				ControllerSendCommand(m_HidTouch, 5, 1);
				Module1.Sleep(100u);
				ControllerSendCommand(m_HidTouch, 16, (byte)currentImgSrc);
				Module1.Sleep(100u);
			}
			else
			{
				ControllerStartDebugInterface();
			}
		}

		/// <summary>
		/// Close counterpart: for "S" the device must first answer WakeUp_Device, otherwise the
		/// call returns with the flag untouched; when it answers, the flag is cleared and command 5
		/// with value 0 is sent, followed by a 100-unit Sleep.
		/// </summary>
		public void ControllerStopDebugInterface_WD()
		{
			if (!m_HidTouch.isDeviceAttached())
			{
				return;
			}
			if (ControllerType == "S")
			{
				if (!m_HidTouch.WakeUp_Device())
				{
					return;
				}
				m_DebugInterfaceOpen = false;
				ControllerSendCommand(m_HidTouch, 5, 0);
				Module1.Sleep(100u);
			}
			else
			{
				ControllerStopDebugInterface();
			}
		}

		public event EventHandler EventStartWakingUp;
		protected void raise_EventStartWakingUp(object value0, EventArgs value1)
		{
			EventHandler ev = EventStartWakingUp;
			if (ev != null) ev(value0, value1);
		}

		public event EventHandler EventStopWakingUp;
		protected void raise_EventStopWakingUp(object value0, EventArgs value1)
		{
			EventHandler ev = EventStopWakingUp;
			if (ev != null) ev(value0, value1);
		}
		public event EventHandler EventDbgIFOpening;
		protected void raise_EventDbgIFOpening(object value0, EventArgs value1)
		{
			EventHandler ev = EventDbgIFOpening;
			if (ev != null) ev(value0, value1);
		}

		public event EventHandler EventDbgIFOpened;
		protected void raise_EventDbgIFOpened(object value0, EventArgs value1)
		{
			EventHandler ev = EventDbgIFOpened;
			if (ev != null) ev(value0, value1);
		}
		/// <summary>
		/// Opens the debug interface by a handshake with m_HidCustom; for "S" controllers it only
		/// sets the flag. Otherwise it returns early when the interface is already open, the device
		/// is detached or the protocol is not 1. It then makes sure m_HidCustom is streaming, wakes
		/// a "T" controller, raises EventDbgIFOpening, sends command 5 with value 1 and waits up to
		/// 2000 clock units for m_HidCustom to report active. EventDbgIFOpened is raised whether or
		/// not that wait times out, but m_DebugInterfaceOpen becomes true only on success, after a
		/// further pause.
		/// </summary>
		public void ControllerStartDebugInterface()
		{
			if (!m_HidTouch.isDeviceAttached())
			{
				return;
			}
			if (ControllerType == "S")
			{
				m_DebugInterfaceOpen = true;
				return;
			}
			// Wait limit, in Module1.clock units, for the custom interface to turn active.
			ushort timeout = 2000;
			if (m_DebugInterfaceOpen || !m_HidTouch.isDeviceAttached() || m_ProtocolVersion != 1)
			{
				return;
			}
			// A stopped streaming thread on the custom interface is restarted before the command
			// is sent.
			if (!m_HidCustom.threadRunning)
			{
				m_HidCustom.enableStreaming();
			}
			if (ControllerType == "T" && !m_HidTouch.WakeUp_Device())
			{
				return;
			}
			raise_EventDbgIFOpening(this, EventArgs.Empty);
			Module1.Sleep(40u);
			ControllerSendCommand(m_HidTouch, 5, 1);
			m_HidCustom.isActive(true);
			int clockRef = Module1.clock();
			// Busy wait with Application.DoEvents so window messages keep being processed; it ends
			// when isActive() returns true or the clock passes clockRef + 2000.
			while (!m_HidCustom.isActive() && Module1.clock() < clockRef + timeout)
			{
				Application.DoEvents();
			}
			// Timeout case: listeners still get EventDbgIFOpened, but the open flag stays false,
			// so a later call runs the whole handshake again.
			if (Module1.clock() >= clockRef + timeout)
			{
				raise_EventDbgIFOpened(this, EventArgs.Empty);
				return;
			}
			raise_EventDbgIFOpened(this, EventArgs.Empty);
			// Pause before marking the interface open: index goes 0, 10, ..., 490, so the loop
			// runs 50 times with a 10-unit Sleep each (about 500 units), pumping messages between
			// sleeps.
			int index = 0;
			while (true)
			{
				if (index < 500)
				{
					Module1.Sleep(10u);
					Application.DoEvents();
					index += 10;
					continue;
				}
				break;
			}
			m_DebugInterfaceOpen = true;
		}

		/// <summary>
		/// Mirror of the open handshake. For "S" it just clears the flag. Otherwise, only when the
		/// interface is open on protocol 1, it sends command 5 with value 0, waits up to 2000 clock
		/// units for m_HidCustom to stop reporting active, then pauses 50 × 10 units before
		/// clearing the flag. On timeout the flag stays true, and no events are raised on any path.
		/// </summary>
		public void ControllerStopDebugInterface()
		{
			if (!m_HidTouch.isDeviceAttached())
			{
				return;
			}
			if (ControllerType == "S")
			{
				m_DebugInterfaceOpen = false;
			}
			else
			{
				if (!m_DebugInterfaceOpen || !m_HidTouch.isDeviceAttached() || m_ProtocolVersion != 1)
				{
					return;
				}
				ControllerSendCommand(m_HidTouch, 5, 0);
				m_HidCustom.isActive(true);
				int clockRef = Module1.clock();
				while (m_HidCustom.isActive() && Module1.clock() < clockRef + 2000)
				{
					Application.DoEvents();
				}
				if (Module1.clock() >= clockRef + 2000)
				{
					return;
				}
				int index = 0;
				while (true)
				{
					if (index < 500)
					{
						Module1.Sleep(10u);
						Application.DoEvents();
						index += 10;
						continue;
					}
					break;
				}
				m_DebugInterfaceOpen = false;
			}
		}
		/// <summary>
		/// Forwards the touch interface's wake-up start to this object's own listeners, with this
		/// object as sender.
		/// </summary>
		public void CatchStartWakingUp(object Sender, EventArgs e)
		{
			raise_EventStartWakingUp(this, EventArgs.Empty);
		}

		public void CatchStopWakingUp(object Sender, EventArgs e)
		{
			raise_EventStopWakingUp(this, EventArgs.Empty);
		}

        /// <summary>
        /// Fills a raw command structure in place: the first 16-bit field depends on the firmware,
        /// the next two 16-bit fields get 255 and bytes 6 and 7 get 0xFF. The writes reach byte 7,
        /// so s must point to at least 8 writable bytes.
        /// </summary>
        public unsafe void initCmdStruct(DspCmdStruct* s)
        {
            // Dividing by 65536 keeps the upper 16 bits of firmwareId; for example 0x13140000
            // gives 0x1314 = 4884 and selects 241, while 0x13130000 (4883) selects 4.
            if (m_firmwareId / 65536u >= 4884)
            {
                *(short*)s = 241;
            }
            else
            {
                *(short*)s = 4;
            }
            *((short*)(s) + 1) = 255;
            *((short*)(s) + 2) = 255;
            int index = 0;
            while (index < 2)
            {
                *((sbyte*)(s) + 6 + index) = -1;
                index++;
            }
        }
        public void ControllerSendCommand(byte cmd, ushort val)
		{
			ControllerSendCommand(m_HidTouch, cmd, val);
		}
		public event EventHandler EventNewTouch;
		protected void raise_EventNewTouch(object value0, EventArgs value1)
		{
			EventHandler ev = EventNewTouch;
			if (ev != null) ev(value0, value1);
		}
        /// <summary>
        /// Reads one touch report from m_HidTouch into p_Touches and returns true when it was
        /// decoded. Controller type and input buffer length choose the layout: 62 and 82 bytes are
        /// fixed layouts of 10 records, and any other non-zero length is the variable layout with
        /// packed status bytes. Types other than "T", "U" and "S" return false. On success the
        /// result is assigned into m_TouchesContainer and EventNewTouch is raised; the buffer from
        /// Module1.gcalloc is passed to gfree on every exit after it is allocated.
        /// </summary>
        public unsafe bool ControllerGetTouches(TouchesContainer p_Touches)
        {
            ushort counter2 = 0;
            byte* inBuffer = null;
            ushort touchReport = 0;
            byte touchID = 0;
            ushort X_uns = 0;
            ushort Y_uns = 0;
            byte elementsTakenIntoAccount = 0;
            byte reportId = 0;
            byte touchStatus = 0;
            // Clears ID, position, pressure, time and tip flag of the first m_nTouchesMax slots;
            // xu, yu and nTotal are not reset here.
            while (counter2 < m_nTouchesMax)
            {
                p_Touches.touches[counter2].ID = 0;
                p_Touches.touches[counter2].x = 0f;
                p_Touches.touches[counter2].y = 0f;
                p_Touches.touches[counter2].z = 0;
                p_Touches.touches[counter2].t = 0;
                p_Touches.touches[counter2].tipsw = false;
                counter2++;
            }
            // TimeStamp stays 0 in the fixed layouts; only the variable layout reads one.
            p_Touches.TimeStamp = 0;
            if (m_ControllerType == "T" || m_ControllerType == "U")
            {
                // The 62-byte layout is a report ID, then 10 six-byte records (status, ID, X low,
                // X high, Y low, Y high) filling bytes 1 to 60, then the touch count at byte 61.
                // The status byte is read but not used for "T" or "U".
                if (m_HidTouch.getInBufLen() == 62)
                {
                    inBuffer = (byte*)Module1.gcalloc(62u);
                    if (!m_HidTouch.read_bytes(inBuffer, 62))
                    {
                        Module1.gfree(inBuffer);
                        return false;
                    }
                    counter2 = 0;
                    reportId = *(inBuffer + counter2++);
                    touchReport = 0;
                    while (touchReport < 10)
                    {
                        touchStatus = *(inBuffer + counter2++);
                        touchID = *(inBuffer + counter2);
                        counter2++;
                        X_uns = *(inBuffer + counter2);
                        counter2++;
                        X_uns = (ushort)(X_uns + (inBuffer[counter2] << 8));
                        counter2++;
                        Y_uns = *(inBuffer + counter2);
                        counter2++;
                        Y_uns = (ushort)(Y_uns + (inBuffer[counter2] << 8));
                        counter2++;
                        p_Touches.touches[touchReport].ID = touchID;
                        p_Touches.touches[touchReport].xu = X_uns;
                        p_Touches.touches[touchReport].yu = Y_uns;
                        // Coordinates are 16-bit little-endian values scaled by 1/32767; low byte
                        // 0xFF and high byte 0x3F give 16383, so x is about 0.49998. Pressure z is
                        // set to 255 for every record.
                        p_Touches.touches[touchReport].x = (float)(X_uns / 32767d);
                        p_Touches.touches[touchReport].y = (float)(Y_uns / 32767d);
                        p_Touches.touches[touchReport].z = byte.MaxValue;
                        touchReport++;
                    }
                    p_Touches.nTotal = *(inBuffer + counter2);
                    counter2++;
                }
                else if (m_HidTouch.getInBufLen() == 82)
                {
                    inBuffer = (byte*)Module1.gcalloc(82u);
                    if (!m_HidTouch.read_bytes(inBuffer, 82))
                    {
                        Module1.gfree(inBuffer);
                        return false;
                    }
                    counter2 = 0;
                    reportId = *(inBuffer + counter2++);
                    touchReport = 0;
                    while (touchReport < 10)
                    {
                        touchStatus = *(inBuffer + counter2++);
                        touchID = *(inBuffer + counter2);
                        counter2++;
                        X_uns = *(inBuffer + counter2);
                        counter2++;
                        X_uns = (ushort)(X_uns + (inBuffer[counter2] << 8));
                        counter2++;
                        Y_uns = *(inBuffer + counter2);
                        counter2++;
                        Y_uns = (ushort)(Y_uns + (inBuffer[counter2] << 8));
                        counter2++;
                        p_Touches.touches[touchReport].ID = touchID;
                        p_Touches.touches[touchReport].xu = X_uns;
                        p_Touches.touches[touchReport].yu = Y_uns;
                        p_Touches.touches[touchReport].x = (float)(X_uns / 32767d);
                        p_Touches.touches[touchReport].y = (float)(Y_uns / 32767d);
                        p_Touches.touches[touchReport].z = byte.MaxValue;
                        ushort touchTime = (ushort)(*(inBuffer + counter2) | (inBuffer[counter2 + 1] << 8));
                        p_Touches.touches[touchReport].t = touchTime;
                        counter2++;
                        counter2++;
                        touchReport++;
                    }
                    p_Touches.nTotal = *(inBuffer + counter2);
                    counter2++;
                }
                else
                {
                    // A zero buffer length means no report is waiting; the cleared container is
                    // still copied into m_TouchesContainer before returning false.
                    if (m_HidTouch.getInBufLen() == 0)
                    {
                        m_TouchesContainer.Assign(p_Touches);
                        return false;
                    }
                    // Variable layout: byte 0 must be report ID 1, followed by NTouchPerReport
                    // records of a status byte and four coordinate bytes, then a two-byte
                    // timestamp, then a count byte.
                    inBuffer = (byte*)Module1.gcalloc((uint)m_HidTouch.getInBufLen());
                    byte[] rawData2 = new byte[m_HidTouch.getInBufLen()];
                    counter2 = 0;
                    if (!m_HidTouch.read_bytes(inBuffer, (ushort)m_HidTouch.getInBufLen()))
                    {
                        Module1.gfree(inBuffer);
                        m_TouchesContainer.Assign(p_Touches);
                        return false;
                    }
					int index2 = 0;
                    while (index2 < rawData2.Length)
                    {
                        if (index2 % 5 == 1)
                        {
                            touchStatus = *(inBuffer + index2);
                            rawData2[index2] = (byte)(touchStatus >> 3 & 0x1F);
                        }
                        else
                        {
                            rawData2[index2] = *(inBuffer + index2);
                        }
                        index2++;
                    }

					reportId = *(inBuffer + counter2++);
                    if (reportId != 1)
                    {
                        Module1.gfree(inBuffer);
                        m_TouchesContainer.Assign(p_Touches);
                        return false;
                    }
                    // The timestamp is little-endian at offset m_NTouchPerReport * m_NBytesTouch +
                    // 1; with 10 records of 5 bytes that is bytes 51 and 52, right after the
                    // records, and every decoded touch gets it as t.
                    p_Touches.TimeStamp = (ushort)(*(inBuffer + (m_NTouchPerReport * m_NBytesTouch + 1)) | (inBuffer[m_NTouchPerReport * m_NBytesTouch + 2] << 8));
                    ushort index = 0;
                    while (index < NTouchPerReport)
                    {
                        touchStatus = *(inBuffer + counter2++);
                        // The status byte packs the touch ID in bits 3 to 7 and the tip switch in
                        // bit 0; for example 0x19 gives ID 3 with the tip down, stored in slot 2.
                        // ID 0 marks an empty record, whose four coordinate bytes are skipped.
                        touchID = (byte)((touchStatus >> 3) & 0x1F);
                        // Accepted IDs run from 1 to m_nTouchesMax; a larger one ends the whole
                        // call with false.
                        if (touchID > m_nTouchesMax)
                        {
                            Module1.gfree(inBuffer);
                            m_TouchesContainer.Assign(p_Touches);
                            return false;
                        }
                        if (touchID == 0)
                        {
                            counter2 += 4;
                        }
                        else
                        {
                            elementsTakenIntoAccount += 1;
                            touchID = (byte)(touchID - 1);
                            if ((touchStatus & 1) == 1)
                            {
                                p_Touches.touches[touchID].tipsw = true;
                            }
                            else
                            {
                                p_Touches.touches[touchID].tipsw = false;
                            }
                            p_Touches.touches[touchID].ID = (byte)(touchID + 1);
                            X_uns = *(inBuffer + counter2);
                            counter2++;
                            // The high coordinate bytes are masked with 127, so X and Y lie in 0
                            // to 32767 and the scaled x and y in 0 to 1.
                            X_uns = (ushort)(X_uns + ((inBuffer[counter2] & 127) << 8));
                            counter2++;
                            Y_uns = *(inBuffer + counter2);
                            counter2++;
                            Y_uns = (ushort)(Y_uns + ((inBuffer[counter2] & 127) << 8));
                            counter2++;
                            p_Touches.touches[touchID].x = (float)(X_uns / 32767d);
                            p_Touches.touches[touchID].y = (float)(Y_uns / 32767d);
                            p_Touches.touches[touchID].xu = X_uns;
                            p_Touches.touches[touchID].yu = Y_uns;
                            p_Touches.touches[touchID].z = byte.MaxValue;
                            p_Touches.touches[touchID].t = p_Touches.TimeStamp;
                        }
                        index++;
                    }
                    // Skips the two timestamp bytes to reach the count byte, for example byte 53
                    // with 10 five-byte records.
                    counter2 += 2;
                    // A count of 0 adds the touches decoded here to the nTotal already in
                    // p_Touches, which this method did not clear; a non-zero count replaces it.
                    if (*(inBuffer + counter2) == 0)
                    {
                        p_Touches.nTotal = (byte)(p_Touches.nTotal + elementsTakenIntoAccount);
                    }
                    else
                    {
                        p_Touches.nTotal = *(inBuffer + counter2);
                    }
                }
            }
            else
            {
                // Only "S" remains; types such as "R" or "X" set by readDeviceID decode nothing.
                if (!(m_ControllerType == "S"))
                {
                    return false;
                }
                // The "S" 62-byte layout matches the "T"/"U" one, except that bit 4 of the status
                // byte (0x10) sets the tip switch; the records have no time field.
                if (m_HidTouch.getInBufLen() == 62)
                {
                    inBuffer = (byte*)Module1.gcalloc(62u);
                    if (!m_HidTouch.read_bytes(inBuffer, 62))
                    {
                        Module1.gfree(inBuffer);
                        return false;
                    }
                    counter2 = 0;
                    reportId = *(inBuffer + counter2++);
                    touchReport = 0;

                    while (touchReport < 10)
                    {
                        touchStatus = *(inBuffer + counter2++);
                        if ((touchStatus & 0x10) == 16)
                        {
                            p_Touches.touches[touchReport].tipsw = true;
                        }
                        else
                        {
                            p_Touches.touches[touchReport].tipsw = false;
                        }
                        touchID = *(inBuffer + counter2);
                        p_Touches.touches[touchReport].ID = touchID;
                        counter2++;
                        X_uns = *(inBuffer + counter2);
                        counter2++;
                        X_uns = (ushort)(X_uns + (inBuffer[counter2] << 8));
                        counter2++;
                        Y_uns = *(inBuffer + counter2);
                        counter2++;
                        Y_uns = (ushort)(Y_uns + (inBuffer[counter2] << 8));
                        counter2++;
                        p_Touches.touches[touchReport].x = (float)(X_uns / 32767d);
                        p_Touches.touches[touchReport].y = (float)(Y_uns / 32767d);
                        p_Touches.touches[touchReport].xu = X_uns;
                        p_Touches.touches[touchReport].yu = Y_uns;
                        p_Touches.touches[touchReport].z = byte.MaxValue;
                        touchReport++;
                    }
                    p_Touches.nTotal = *(inBuffer + counter2);
                    counter2++;
                }
                else
                {
                    // The "S" variable layout decodes as for "T"/"U", but it clears the slots
                    // again, this time including xu and yu, and its failure exits leave
                    // m_TouchesContainer unchanged.
                    if (m_HidTouch.getInBufLen() == 0)
                    {
                        return false;
                    }
                    inBuffer = (byte*)Module1.gcalloc((uint)m_HidTouch.getInBufLen());
                    byte[] rawData2 = new byte[m_HidTouch.getInBufLen()];
                    counter2 = 0;
                    while (counter2 < m_nTouchesMax)
                    {
                        p_Touches.touches[counter2].ID = 0;
                        p_Touches.touches[counter2].x = 0f;
                        p_Touches.touches[counter2].y = 0f;
                        p_Touches.touches[counter2].xu = 0;
                        p_Touches.touches[counter2].yu = 0;
                        p_Touches.touches[counter2].z = 0;
                        p_Touches.touches[counter2].t = 0;
                        p_Touches.touches[counter2].tipsw = false;
                        counter2++;
                    }
                    counter2 = 0;
                    if (!m_HidTouch.read_bytes(inBuffer, (ushort)m_HidTouch.getInBufLen()))
                    {
                        Module1.gfree(inBuffer);
                        return false;
                    }
					int index2 = 0;
                    while (index2 < rawData2.Length)
                    {
                        if (index2 % 5 == 1)
                        {
                            touchStatus = *(inBuffer + index2);
                            rawData2[index2] = (byte)(touchStatus >> 3 & 0x1F);
                        }
                        else
                        {
                            rawData2[index2] = *(inBuffer + index2);
                        }
                        index2++;
                    }

                    reportId = *(inBuffer + counter2++);
                    if (reportId != 1)
                    {
                        Module1.gfree(inBuffer);
                        return false;
                    }
                    p_Touches.TimeStamp = (ushort)(*(inBuffer + (m_NTouchPerReport * m_NBytesTouch + 1)) | (inBuffer[m_NTouchPerReport * m_NBytesTouch + 2] << 8));
                    ushort index = 0;
                    while (index < NTouchPerReport)
                    {
                        touchStatus = *(inBuffer + counter2++);
                        touchID = (byte)((touchStatus >> 3) & 0x1F);
                        if (touchID > m_nTouchesMax)
                        {
                            Module1.gfree(inBuffer);
                            return false;
                        }
                        if (touchID == 0)
                        {
                            counter2 += 4;
                        }
                        else
                        {
                            elementsTakenIntoAccount += 1;
                            touchID = (byte)(touchID - 1);
                            if ((touchStatus & 1) == 1)
                            {
                                p_Touches.touches[touchID].tipsw = true;
                            }
                            else
                            {
                                p_Touches.touches[touchID].tipsw = false;
                            }
                            p_Touches.touches[touchID].ID = (byte)(touchID + 1);
                            X_uns = *(inBuffer + counter2);
                            counter2++;
                            X_uns = (ushort)(X_uns + ((inBuffer[counter2] & 127) << 8));
                            counter2++;
                            Y_uns = *(inBuffer + counter2);
                            counter2++;
                            Y_uns = (ushort)(Y_uns + ((inBuffer[counter2] & 127) << 8));
                            counter2++;
                            p_Touches.touches[touchID].x = (float)(X_uns / 32767d);
                            p_Touches.touches[touchID].y = (float)(Y_uns / 32767d);
                            p_Touches.touches[touchID].xu = X_uns;
                            p_Touches.touches[touchID].yu = Y_uns;
                            p_Touches.touches[touchID].z = byte.MaxValue;
                            p_Touches.touches[touchID].t = p_Touches.TimeStamp;
                        }
                        index++;
                    }
                    counter2 += 2;
                    if (*(inBuffer + counter2) == 0)
                    {
                        p_Touches.nTotal = (byte)(p_Touches.nTotal + elementsTakenIntoAccount);
                    }
                    else
                    {
                        p_Touches.nTotal = *(inBuffer + counter2);
                    }
                }
            }
            // Reached only on the successful paths; the touch data is copied into the shared
            // container before listeners are told about it.
            Module1.gfree(inBuffer);
            m_TouchesContainer.Assign(p_Touches);
            raise_EventNewTouch(this, EventArgs.Empty);
            return true;
        }
        /// <summary>
        /// With p_Premium true the image is refreshed by updateImageData first, and nothing is
        /// copied if that reports false; with false the stored m_Image is copied as it stands. It
        /// copies m_Image.Length values, so touchImg must be at least that long or Array.Copy
        /// throws.
        /// </summary>
        public void ControllerGetImg(ushort[] touchImg, bool p_Premium)
		{
			if (p_Premium && !updateImageData())
			{
				return;
			}
			Array.Copy(m_Image, touchImg, m_Image.Length);
		}
		/// <summary>
		/// Refreshes first; it copies only as many values as both arrays hold, and a null touchImg
		/// is refreshed without any copy.
		/// </summary>
		public void ControllerGetImg(ushort[] touchImg)
		{
			if (!updateImageData())
			{
				return;
			}
			if (touchImg != null)
			{
				Array.Copy(m_Image, touchImg, Math.Min(m_Image.Length, touchImg.Length));
			}
		}
		/// <summary>
		/// Row-major lookup, index = p_Y * m_FrameWidth + p_X; column 5, row 2 with width 48 gives
		/// 101. It returns false and leaves p_Z unchanged when the index is past the end of
		/// m_Image, and the sum is cut to 16 bits before that check.
		/// </summary>
		public bool ControllerGetZ(ushort p_X, ushort p_Y, ref ushort p_Z)
		{
			ushort index = (ushort)(p_Y * m_FrameWidth + p_X);
			if (index < 0 || index >= m_Image.Length)
			{
				return false;
			}
			p_Z = m_Image[index];
			return true;
		}
		/// <summary>
		/// Requests the palm cluster list with a feature report whose fifth byte is 7, waits, reads
		/// the reply with ControllerGetBuffer and fills m_PalmClusters; protocol 2 is required. It
		/// returns false when the request or the read fails, the reply is too short or carries the
		/// wrong code, or the count exceeds the array, and true otherwise, even when no clusters
		/// are reported.
		/// </summary>
		public bool ControllerGetClusters()
		{
			ushort index;
			byte[] data = null;
			int count;
			byte[] command = null;
			int i;
			if (m_ProtocolVersion != 2)
			{
				return false;
			}
			command = new byte[m_HidTouch.getFeatureByteLength()];
			command[0] = 194;
			command[1] = 1;
			command[2] = 159;
			command[3] = 0;
			command[4] = 7;
			if (!m_HidTouch.hid_set_feature(command))
			{
				return false;
			}
			// Firmware below revision 776 gets 6 ms before the reply is read, newer firmware 1 ms.
			if (SVNRevision < 776)
			{
				Thread.Sleep(6);
			}
			else
			{
				Thread.Sleep(1);
			}
			bool status = false;
			data = ControllerGetBuffer(ref status);
			if (!status || data.Length == 0)
			{
				return false;
			}
			index = 0;
			if (data.Length < 2)
			{
				return false;
			}
			// The code 7 must be at byte 0 or, failing that, at byte 1; a reply starting 7, 2
			// reads two clusters from byte 2, while one starting x, 7, 2 takes the count from byte
			// 2 and the records from byte 3.
			if (data[index] != 7)
			{
				if (data[1] == 7)
				{
					index += 2;
				}
				else
				{
					return false;
				}
			}
			else
			{
				index = (ushort)(index + 1);
			}
			count = data[index];
			index = (ushort)(index + 1);
			if (count > m_PalmClusters.Length)
			{
				return false;
			}
			// Only State and ID are cleared; the corner fields of unused entries keep the values
			// from earlier replies.
			for (i = 0; i < m_PalmClusters.Length; i++)
			{
				m_PalmClusters[i].State = 0;
				m_PalmClusters[i].ID = 0;
			}
            byte cID;
            byte state;
            // Each record is 10 bytes: ID, state, then C0, R0, C1 and R1 as 16-bit little-endian
            // values. The loop stops after count records, at an ID of 0, or when fewer than 10
            // bytes remain.
            for (i = 0; i < count && index + 10 <= data.Length; i++)
			{
				cID = data[index];
				m_PalmClusters[i].ID = cID;
				index = (ushort)(index + 1);
				if (m_PalmClusters[i].ID == 0)
				{
					break;
				}
				state = data[index];
				m_PalmClusters[i].State = state;
				index = (ushort)(index + 1);
				m_PalmClusters[i].C0 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmClusters[i].R0 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmClusters[i].C1 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmClusters[i].R1 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
			}
			return true;
		}
		/// <summary>
		/// Same exchange as ControllerGetClusters, but with code 8 and filling m_PalmRegions; here
		/// the delay comes after the reply has been read.
		/// </summary>
		public bool ControllerGetRegions()
		{
			ushort index;
			byte[] data = null;
			int count;
			byte[] command = null;
			int i;
			if (m_ProtocolVersion != 2)
			{
				return false;
			}
			command = new byte[m_HidTouch.getFeatureByteLength()];
			command[0] = 194;
			command[1] = 1;
			command[2] = 159;
			command[3] = 0;
			command[4] = 8;
			if (!m_HidTouch.hid_set_feature(command))
			{
				return false;
			}
			bool status = false;
			data = ControllerGetBuffer(ref status);
			if (!status || data.Length == 0)
			{
				return false;
			}
			if (SVNRevision < 776)
			{
				Thread.Sleep(6);
			}
			else
			{
				Thread.Sleep(1);
			}
			index = 0;
			if (data.Length < 2)
			{
				return false;
			}
			if (data[index] != 8)
			{
				if (data[1] == 8)
				{
					index += 2;
				}
				else
				{
					return false;
				}
			}
			else
			{
				index = (ushort)(index + 1);
			}
			count = data[index];
			index = (ushort)(index + 1);
			// Besides State and ID, IsValid is cleared for every entry, and nothing in this method
			// sets it back to true.
			for (i = 0; i < m_PalmRegions.Length; i++)
			{
				m_PalmRegions[i].IsValid = false;
				m_PalmRegions[i].State = 0;
				m_PalmRegions[i].ID = 0;
			}
            byte rID, state;
            // Region records are 12 bytes: ID, state, then C0, R0, C1, R1 and Area, each a 16-bit
            // little-endian value; the same stop rules apply as for clusters.
            for (i = 0; i < count && index + 12 <= data.Length; i++)
			{
				rID = data[index];
				m_PalmRegions[i].ID = rID;
				index = (ushort)(index + 1);
				if (m_PalmRegions[i].ID == 0)
				{
					break;
				}
				state = data[index];
				m_PalmRegions[i].State = state;
				index = (ushort)(index + 1);
				m_PalmRegions[i].C0 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmRegions[i].R0 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmRegions[i].C1 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmRegions[i].R1 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmRegions[i].Area = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
			}
			return true;
		}
		/// <summary>
		/// Same exchange with code 9, filling m_PalmWaters. Besides protocol 2 it needs firmware
		/// revision 776 or later, and it waits 1 ms before reading.
		/// </summary>
		public bool ControllerGetWaters()
		{
			ushort index;
			byte[] data = null;
			int count;
			byte[] command = null;
			int i;
			if (m_ProtocolVersion != 2)
			{
				return false;
			}
			if (SVNRevision < 776)
			{
				return false;
			}
			command = new byte[m_HidTouch.getFeatureByteLength()];
			command[0] = 194;
			command[1] = 1;
			command[2] = 159;
			command[3] = 0;
			command[4] = 9;
			if (!m_HidTouch.hid_set_feature(command))
			{
				return false;
			}
			Thread.Sleep(1);
			bool status = false;
			data = ControllerGetBuffer(ref status);
			if (!status || data.Length == 0)
			{
				return false;
			}
			index = 0;
			if (data.Length < 2)
			{
				return false;
			}
			if (data[index] != 9)
			{
				if (data[1] == 9)
				{
					index += 2;
				}
				else
				{
					return false;
				}
			}
			else
			{
				index = (ushort)(index + 1);
			}
			count = data[index];
			index = (ushort)(index + 1);
			if (count > m_PalmWaters.Length)
			{
				return false;
			}
			for (i = 0; i < m_PalmWaters.Length; i++)
			{
				m_PalmWaters[i].State = 0;
				m_PalmWaters[i].ID = 0;
			}
            byte wID, state;
            for (i = 0; i < count && index + 10 <= data.Length; i++)
			{
				wID = data[index];
				m_PalmWaters[i].ID = wID;
				index = (ushort)(index + 1);
				if (m_PalmWaters[i].ID == 0)
				{
					break;
				}
				state = data[index];
				m_PalmWaters[i].State = state;
				index = (ushort)(index + 1);
				m_PalmWaters[i].C0 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmWaters[i].R0 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmWaters[i].C1 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
				m_PalmWaters[i].R1 = (ushort)((data[index + 1] << 8) + data[index]);
				index += 2;
			}
			return true;
		}
		/// <summary>
		/// Reads the device identity and derives controller type, version text, revision, algorithm
		/// version and protocol from firmwareId. Worked example: 0x25121305 prints as "25121305"
		/// and character 4 is '1', so the type is "T". FWVersion is "2.5.12", SVNRevision is 0x305
		/// = 773, AlgoVersion is 0x25 = 37, and so the protocol becomes 2 with image polling on.
		/// </summary>
		public void readDeviceID()
		{
			string tmp = null;
			int refTime = Module1.clock();
			readFeatureReport();
			// A zero firmwareId after the first read triggers one more readFeatureReport; the
			// message box asking the user to touch the panel appears only if the first read took
			// more than 2000 clock units.
			if (firmwareId == 0)
			{
				if (Module1.clock() - refTime > 2000)
				{
					MessageBox.Show("The selsatia device could be sleeping. Click OK and wake it up in touching the touch panel. Thank you.", "SelsaTia GUI Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
				readFeatureReport();
			}
			tmp = firmwareId.ToString("X8");
			// An ID whose top four hex digits are FFFF is type "R" whatever the fifth digit;
			// otherwise the fifth hex digit picks the type, with both '2' and '8' meaning "S" and
			// any other digit giving "X".
			if (tmp.Substring(0, 4).ToUpper() == "FFFF")
			{
				ControllerType = "R";
			}
			else if (tmp.Substring(4, 1).ToUpper() == "1")
			{
				ControllerType = "T";
			}
			else if (tmp.Substring(4, 1).ToUpper() == "2")
			{
				ControllerType = "S";
			}
			else if (tmp.Substring(4, 1).ToUpper() == "3")
			{
				ControllerType = "U";
			}
			else if (tmp.Substring(4, 1).ToUpper() == "8")
			{
				ControllerType = "S";
			}
			else
			{
				ControllerType = "X";
			}
			m_Flash.ControllerType = ControllerType;
			FWVersion = tmp[0] + "." + tmp[1] + "." + tmp[2] + tmp[3];
			SVNRevision = (ushort)(firmwareId & 0xFFF);
			m_AlgoVersion = (byte)(firmwareId >> 24);
			if (m_AlgoVersion == 37 || m_AlgoVersion == 35)
			{
				m_ProtocolVersion = 2;
				m_ImagePolling = true;
			}
			else
			{
				m_ProtocolVersion = 1;
				m_ImagePolling = false;
			}
		}
		/// <summary>
		/// Creates the parameter interface only once; while m_HidParams exists, later calls do
		/// nothing.
		/// </summary>
		public void openRandomAccessParameters()
		{
			if (m_HidParams != null)
			{
				return;
			}
			m_HidParams = new usbHidCommunication(0, 2, 8, 65, 2);
		}

		/// <summary>
		/// Stops the parameter interface's thread and detaches it but keeps the object, so a
		/// following openRandomAccessParameters returns without creating a new one.
		/// </summary>
		public void closeRandomAccessParameters()
		{
			if (m_HidParams != null)
			{
				m_HidParams.AbordThread();
				m_HidParams.detachUsbDevice();
			}
		}
		/// <summary>
		/// Empties the parameter set when it holds anything; the random-access array is set to null
		/// only when it has at least one entry.
		/// </summary>
		public void clearParameters()
		{
			if (!m_Parameters.isEmpty())
			{
				m_Parameters.clear();
			}
			if (m_RandomAccessParameters != null && m_RandomAccessParameters.Length > 0)
			{
				m_RandomAccessParameters = null;
			}

        }

        /// <summary>
        /// Value sent with command 16 when ControllerStartDebugInterface_WD opens the "S" debug
        /// interface.
        /// </summary>
        public ushort currentImgSrc
        {
            get
            {
                return m_currentImgSrc;
            }
            set
            {
                m_currentImgSrc = value;
            }
        }
        public ushort chA_X
        {
            get
            {
                return m_chA_X;
            }
            set
            {
                m_chA_X = value;
            }
        }
        public ushort chA_Y
        {
            get
            {
                return m_chA_Y;
            }
            set
            {
                m_chA_Y = value;
            }
        }
        public bool chA_en
        {
            get
            {
                return m_chA_en;
            }
            set
            {
                m_chA_en = value;
            }
        }
        public ushort chB_X
        {
            get
            {
                return m_chB_X;
            }
            set
            {
                m_chB_X = value;
            }
        }
        public ushort chB_Y
        {
            get
            {
                return m_chB_Y;
            }
            set
            {
                m_chB_Y = value;
            }
        }
        public bool chB_en
        {
            get
            {
                return m_chB_en;
            }
            set
            {
                m_chB_en = value;
            }
        }
        public ushort chC_X
        {
            get
            {
                return m_chC_X;
            }
            set
            {
                m_chC_X = value;
            }
        }
        public ushort chC_Y
        {
            get
            {
                return m_chC_Y;
            }
            set
            {
                m_chC_Y = value;
            }
        }
        public bool chC_en
        {
            get
            {
                return m_chC_en;
            }
            set
            {
                m_chC_en = value;
            }
        }
        public ushort chD_X
        {
            get
            {
                return m_chD_X;
            }
            set
            {
                m_chD_X = value;
            }
        }
        public ushort chD_Y
        {
            get
            {
                return m_chD_Y;
            }
            set
            {
                m_chD_Y = value;
            }
        }
        public bool chD_en
        {
            get
            {
                return m_chD_en;
            }
            set
            {
                m_chD_en = value;
            }
        }
        public ushort Scope1stSampleIdx => m_Scope1stSampleIdx;

        public ushort ScopeSampleNb => m_ScopeSampleNb;

        public ushort[] ChA_Samples => m_ChA_Samples;

        public ushort[] ChB_Samples => m_ChB_Samples;

        public ushort[] ChC_Samples => m_ChC_Samples;

        public ushort[] ChD_Samples => m_ChD_Samples;

        public RandomAccessParameter[] RandomAccessParameters
        {
            get
            {
                return m_RandomAccessParameters;
            }
            set
            {
                m_RandomAccessParameters = value;
            }
        }
        public bool DebugInterfaceOpen
        {
            get
            {
                return m_DebugInterfaceOpen;
            }
            set
            {
                m_DebugInterfaceOpen = value;
            }
        }
        public bool ImagePolling
        {
            get
            {
                return m_ImagePolling;
            }
            set
            {
                m_ImagePolling = value;
            }
        }
        public bool DeviceBootReady
        {
            get
            {
                return m_DeviceBootReady;
            }
            set
            {
                m_DeviceBootReady = value;
            }
        }
        public int RebootDevice
        {
            get
            {
                return m_RebootDevice;
            }
            set
            {
                m_RebootDevice = value;
            }
        }

        public string BoardType
        {
            get
            {
                return m_BoardType;
            }
            set
            {
                m_BoardType = value;
            }
        }
        public int RandomAccessWrong
        {
            get
            {
                return m_RandomAccessWrong;
            }
            set
            {
                m_RandomAccessWrong = value;
            }
        }
        public byte nTouchesMax
        {
            get
            {
                return m_nTouchesMax;
            }
            set
            {
                m_nTouchesMax = value;
            }
        }
        public uint serialNo
        {
            get
            {
                return m_serialNo;
            }
            set
            {
                m_serialNo = value;
            }
        }
        public uint hardwareId
        {
            get
            {
                return m_hardwareId;
            }
            set
            {
                m_hardwareId = value;
            }
        }
        /// <summary>
        /// Raw firmware ID; readDeviceID and get_fwIdString derive the type, version and revision
        /// from it, and initCmdStruct compares its upper half.
        /// </summary>
        public uint firmwareId
        {
            get
            {
                return m_firmwareId;
            }
            set
            {
                m_firmwareId = value;
            }
        }
        /// <summary>
        /// Holds "T", "S", "U", "R" or "X" after readDeviceID and null before it; the string
        /// comparisons throughout this class depend on these exact letters.
        /// </summary>
        public string ControllerType
        {
            get
            {
                return m_ControllerType;
            }
            set
            {
                m_ControllerType = value;
            }
        }
        public string FWVersion
        {
            get
            {
                return m_FWVersion;
            }
            set
            {
                m_FWVersion = value;
            }
        }
        /// <summary>
        /// Low 12 bits of firmwareId; 776 is the revision that changes the palm reply delay and
        /// allows water queries.
        /// </summary>
        public ushort SVNRevision
        {
            get
            {
                return m_SVNRevision;
            }
            set
            {
                m_SVNRevision = value;
            }
        }
        public byte SVNFwLocalModif
        {
            get
            {
                return m_SVNFwLocalModif;
            }
            set
            {
                m_SVNFwLocalModif = value;
            }
        }
        public ushort SVNAlgoRevision
        {
            get
            {
                return m_SVNAlgoRevision;
            }
            set
            {
                m_SVNAlgoRevision = value;
            }
        }
        public byte SVNAlgoLocalModif
        {
            get
            {
                return m_SVNAlgoLocalModif;
            }
            set
            {
                m_SVNAlgoLocalModif = value;
            }
        }
        public byte AlgoVersion
        {
            get
            {
                return m_AlgoVersion;
            }
            set
            {
                m_AlgoVersion = value;
            }
        }
        public byte ProtocolVersion
        {
            get
            {
                return m_ProtocolVersion;
            }
            set
            {
                m_ProtocolVersion = value;
            }
        }
        public byte[] hwSignature
        {
            get
            {
                return m_hwSignature;
            }
            set
            {
                m_hwSignature = value;
            }
        }
        public string FW_MoreInfo
        {
            get
            {
                return m_FW_MoreInfo;
            }
            set
            {
                m_FW_MoreInfo = value;
            }
        }
        /// <summary>
        /// The getter casts the stored uint to byte, and the setter widens a byte, so through this
        /// property the value stays within 0 to 255.
        /// </summary>
        public byte NTouchPerReport
        {
            get
            {
                return (byte)m_NTouchPerReport;
            }
            set
            {
                m_NTouchPerReport = value;
            }
        }
        /// <summary>
        /// Row width used by ControllerGetZ; changing it changes how every column and row pair maps
        /// into m_Image.
        /// </summary>
        public ushort FrameWidth
        {
            get
            {
                return m_FrameWidth;
            }
            set
            {
                m_FrameWidth = value;
            }
        }
        public ushort FrameHeight
        {
            get
            {
                return m_FrameHeight;
            }
            set
            {
                m_FrameHeight = value;
            }
        }
        public ushort FirstCS
        {
            get
            {
                return m_FirstCS;
            }
            set
            {
                m_FirstCS = value;
            }
        }
        public ushort FirstCD
        {
            get
            {
                return m_FirstCD;
            }
            set
            {
                m_FirstCD = value;
            }
        }
        public ushort LastCS
        {
            get
            {
                return m_LastCS;
            }
            set
            {
                m_LastCS = value;
            }
        }
        public ushort LastCD
        {
            get
            {
                return m_LastCD;
            }
            set
            {
                m_LastCD = value;
            }
        }
        public ushort USB_DBG_CFG
        {
            get
            {
                return m_USB_DBG_CFG;
            }
            set
            {
                m_USB_DBG_CFG = value;
            }
        }
        /// <summary>
        /// Builds a display string from firmwareId: a type letter from the fifth hex digit, then
        /// the version from the first four digits, then the low 12 bits as the revision. For
        /// 0x25121305 it returns "T2.5.12 (r773)", and a zero ID gives an empty string. Unlike
        /// readDeviceID, it gives no "R" letter for an FFFF prefix.
        /// </summary>
        public string get_fwIdString()
		{
			string res = "";
			string tmp = null;
			if (firmwareId == 0)
			{
				return res;
			}
			tmp = firmwareId.ToString("X8");
			char c = tmp[4];
			if (c.CompareTo('1') == 0)
			{
				res = "T";
			}
			else
			{
				if (c.CompareTo('2') == 0)
				{
					res = "S";
				}
				else
				{
					if (c.CompareTo('3') == 0)
					{
						res = "U";
					}
					else
					{
						if (c.CompareTo('8') == 0)
						{
							res = "S";
						}
						else
						{
							res = "X";
						}
					}
				}
			}
			res += tmp[0];
			res = res + "." + tmp[1];
			res = res + "." + tmp[2];
			res += tmp[3];
			uint revision = firmwareId & 0xFFF;
			return res + " (r" + revision.ToString() + ")";
		}

        /// <summary>
        /// Stops the streaming thread of m_HidCustom; ControllerStartDebugInterface restarts
        /// streaming when it finds the thread not running.
        /// </summary>
        public void closeThread()
        {
            if (m_HidCustom != null)
            {
                m_HidCustom.AbordThread();
            }
        }

        public void openThread()
        {
            if (m_HidCustom != null)
            {
                m_HidCustom.enableStreaming();
            }
        }

        /// <summary>
        /// Only the disposing path releases anything; a call with false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                SelsatiaDevice_Dispose(disposing);
            }
        }

        /// <summary>
        /// Releases the HID interfaces and helpers through Dispose(true), then tells the garbage
        /// collector that finalization is no longer needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
