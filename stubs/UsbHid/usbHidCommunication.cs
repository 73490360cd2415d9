// STAND-IN for the USB HID link to the touch controller. The real class drives Windows HID on
// a real controller; neither exists here. This one simulates ONE controller, shared by every
// instance (the touch, custom and parameter interfaces are interfaces of one device), and
// answers from that controller's state. Only the members the program calls are here.
//
// Byte layout (ours; SelsatiaDevice and Flash speak it). Feature reports are 65 bytes.
//   Command  (hid_set_feature): [0]=0xC0 [1]=cmd [2..3]=value, little endian.
//     0x00/0x01 touch reports on/off, 0x02 restart, 0x05 debug interface (1 open, 0 close),
//     0x09 soft reset (value 0x15EA: detach, attach again 1.5 s later), 0x0A flash mode
//     (0xF1A5 enter, 0 leave), 0x0B auto calibration (1 arm, 0 save the reference),
//     0x10 image source.
//   Request  (hid_set_feature): [0]=0xC2 [1]=op (1 read, 2 write) [2..3]=length [4]=buffer
//     [5..8]=address or argument [9..64]=data (write) or a second argument (read).
//   Reply    (hid_get_feature, after every request): [0]=0xC3 [1]=n bytes in this chunk
//     [2]=1 when more chunks follow [3]=status (0 ok, 1 unknown request, 5 flash locked,
//     6 out of range) [4..4+n)=data.
//   Buffers: 0x01 identity, 0x02 status, 0x05 security key (argument: challenge), 0x20 image
//     (argument: 0 raw, 1 processed, 2 reference), 0x40 parameter flash (512 bytes, 256 words
//     at addresses 0x0600..0x06FF), 0x41 parameter records (write: address, value pairs),
//     0x50 firmware (write, address), 0x51 firmware checksum (address, size: 16-bit byte sum).
//   Identity: [0]=0x01, fw id, hw id, serial (u32), first/last CS, first/last CD, frame width,
//     frame height (u16), touches per report, bytes per touch, max touches (u8), USB VID, PID.
//   Status: [0]=0x02 [1]=bit0 flash mode, bit1 debug interface, bit2 touch reports, bit3 auto
//     calibration armed, bit4 reference saved, [2]=image source [3]=reset counter.
//   Touch input report (getInBufLen/read_bytes), 54 bytes: [0]=1, 10 records of 5 bytes
//     (status: slot id << 3 | tip switch, X lo, X hi, Y lo, Y hi; 0..32767), time stamp
//     (100 us), contact count.
// The finger is the mouse: the cursor over the primary screen, the left button the tip switch.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UsbHid
{
	public unsafe class usbHidCommunication : IDisposable
	{
		// Where the finger is (screen point) while it touches, null when lifted; tests may set it.
		public static Func<Point?> FingerSource = MouseFinger;
		// A panel fault tests may set: this CS column reads as open.
		public static int OpenCS = -1;

		private static Controller s_Controller = new Controller();

		public event EventHandler EventStartWakingUp;
		public event EventHandler EventStopWakingUp;

		private readonly int m_FeatureLength;
		private bool m_Detached;
		private bool m_Streaming;
		private byte[] m_Input;

		public usbHidCommunication(int p_Interface, int p_Usage, int p_InputLength, int p_FeatureLength, int p_Collection)
		{
			m_FeatureLength = p_FeatureLength;
		}

		// Back to a new controller off the line (empty parameter flash); for tests.
		public static void ResetController()
		{
			s_Controller = new Controller();
			FingerSource = MouseFinger;
			OpenCS = -1;
		}

		private static Point? MouseFinger()
		{
			if ((Control.MouseButtons & MouseButtons.Left) == 0)
				return null;
			return Control.MousePosition;
		}

		public bool isDeviceAttached()
		{
			return !m_Detached && s_Controller.Attached;
		}

		// The stand-in never sleeps, so there is nothing to wake.
		public bool WakeUp_Device()
		{
			return isDeviceAttached();
		}

		public bool threadRunning
		{
			get { return m_Streaming; }
		}

		public void enableStreaming()
		{
			m_Streaming = true;
		}

		public void AbordThread()
		{
			m_Streaming = false;
		}

		// Streaming data arrives while the debug interface is open.
		public bool isActive()
		{
			return m_Streaming && isDeviceAttached() && s_Controller.DebugOpen;
		}

		public void isActive(bool p_Arm)
		{
		}

		public void detachUsbDevice()
		{
			m_Detached = true;
		}

		// The stand-in needs no window to send its reports to.
		public void RegisterIF0(IntPtr p_Window)
		{
		}

		public int getFeatureByteLength()
		{
			return m_FeatureLength;
		}

		public bool hid_set_feature(byte[] p_Report)
		{
			if (!isDeviceAttached())
				return false;
			lock (s_Controller)
				s_Controller.SetFeature(p_Report);
			return true;
		}

		public bool hid_get_feature(byte[] p_Report)
		{
			if (!isDeviceAttached())
				return false;
			lock (s_Controller)
				return s_Controller.GetFeature(p_Report);
		}

		// Length of the pending touch report, 0 when there is none; it stays pending until read.
		public int getInBufLen()
		{
			if (!isDeviceAttached())
				return 0;
			if (m_Input == null)
				lock (s_Controller)
					m_Input = s_Controller.TouchReport(FingerSource());
			return m_Input == null ? 0 : m_Input.Length;
		}

		public bool read_bytes(byte* p_Buffer, int p_Length)
		{
			if (m_Input == null || p_Length > m_Input.Length)
				return false;
			for (int i = 0; i < p_Length; i++)
				p_Buffer[i] = m_Input[i];
			m_Input = null;
			return true;
		}

		public void Dispose()
		{
			m_Streaming = false;
		}

		private class Controller
		{
			public uint FirmwareId = 0x134221A5;
			public uint HardwareId = 0x5A010203;
			public uint SerialNo = 12345678;
			public ushort FirstCS = 2, LastCS = 41, FirstCD = 1, LastCD = 28;
			public ushort Width = 48, Height = 32;
			public ushort DefaultVid = 0x1A2B, DefaultPid = 0x3C4D;

			public ushort[] PFlash = Erased(256);
			public byte[] Firmware = new byte[0x20000];
			public ushort[] Reference;
			public ushort[] SavedReference;
			public bool DebugOpen, FlashMode, TouchOn = true, AutoCalArmed;
			public byte ImageSource, ResetCounter;
			public ushort Vid, Pid;

			private int m_DetachedUntil;
			private bool m_FingerWasDown;
			private byte[] m_Reply = new byte[0];
			private int m_ReplyPos;
			private byte m_ReplyStatus;
			private readonly Random m_Random = new Random();

			public Controller()
			{
				for (int i = 0; i < Firmware.Length; i++)
					Firmware[i] = 0xFF;
				Boot();
			}

			public bool Attached
			{
				get { return Environment.TickCount - m_DetachedUntil >= 0; }
			}

			private static ushort[] Erased(int p_Words)
			{
				ushort[] words = new ushort[p_Words];
				for (int i = 0; i < p_Words; i++)
					words[i] = 0xFFFF;
				return words;
			}

			// Power-on: USB ids from the parameter flash when it holds them, reference image from
			// the saved one or a fresh capture.
			private void Boot()
			{
				bool stored = PFlash[0] == 0x5AA5;
				Vid = stored ? PFlash[2] : DefaultVid;
				Pid = stored ? PFlash[3] : DefaultPid;
				DebugOpen = FlashMode = AutoCalArmed = false;
				TouchOn = true;
				ImageSource = 0;
				Reference = SavedReference != null ? (ushort[])SavedReference.Clone() : Capture();
			}

			private ushort[] Capture()
			{
				ushort[] first = Raw(null), second = Raw(null);
				for (int i = 0; i < first.Length; i++)
					first[i] = (ushort)((first[i] + second[i]) / 2);
				return first;
			}

			// Raw counts: a baseline per panel cell, low counts on IC channels the panel does not
			// use, near none on an open CS line, small noise, and a dip under the finger.
			private ushort[] Raw(Point? p_Finger)
			{
				ushort[] frame = new ushort[Width * Height];
				double fx = -100, fy = -100;
				if (p_Finger.HasValue)
				{
					Rectangle screen = Screen.PrimaryScreen.Bounds;
					fx = FirstCS + (LastCS - FirstCS) * (p_Finger.Value.X - screen.X) / (double)screen.Width;
					fy = FirstCD + (LastCD - FirstCD) * (p_Finger.Value.Y - screen.Y) / (double)screen.Height;
				}
				for (int y = 0; y < Height; y++)
				{
					for (int x = 0; x < Width; x++)
					{
						bool panel = x >= FirstCS && x <= LastCS && y >= FirstCD && y <= LastCD && x != OpenCS;
						double value = panel ? 3000 + 2 * x + 3 * y : x == OpenCS ? 20 : 200;
						double d2 = (x - fx) * (x - fx) + (y - fy) * (y - fy);
						if (panel && d2 < 25)
							value -= 600 * Math.Exp(-d2 / 4.5);
						frame[y * Width + x] = (ushort)(value + m_Random.Next(-8, 9));
					}
				}
				return frame;
			}

			public void SetFeature(byte[] r)
			{
				if (r[0] == 0xC0)
					Command(r[1], (ushort)(r[2] | r[3] << 8));
				else if (r[0] == 0xC2)
					Request(r);
			}

			private void Command(byte p_Cmd, ushort p_Value)
			{
				switch (p_Cmd)
				{
					case 0x00: TouchOn = true; break;
					case 0x01: TouchOn = false; break;
					case 0x02:
						if (AutoCalArmed)
							Reference = Capture();
						break;
					case 0x05: DebugOpen = p_Value == 1; break;
					case 0x09:
						if (p_Value == 0x15EA)
						{
							ResetCounter++;
							m_DetachedUntil = Environment.TickCount + 1500;
							Boot();
						}
						break;
					case 0x0A: FlashMode = p_Value == 0xF1A5; break;
					case 0x0B:
						if (p_Value == 1)
							AutoCalArmed = true;
						else if (AutoCalArmed)
							SavedReference = (ushort[])Reference.Clone();
						break;
					case 0x10: ImageSource = (byte)p_Value; break;
				}
			}

			private void Request(byte[] r)
			{
				byte op = r[1];
				byte buffer = r[4];
				uint address = (uint)(r[5] | r[6] << 8 | r[7] << 16 | r[8] << 24);
				uint argument = (uint)(r[9] | r[10] << 8 | r[11] << 16 | r[12] << 24);
				int length = Math.Min(r[2] | r[3] << 8, r.Length - 9);
				byte[] reply = null;
				byte status = 0;
				if (op == 1 && buffer == 0x01)
					reply = Bytes(0x01, FirmwareId, HardwareId, SerialNo, FirstCS, LastCS, FirstCD, LastCD, Width, Height, (byte)10, (byte)5, (byte)10, Vid, Pid);
				else if (op == 1 && buffer == 0x02)
					reply = Bytes(0x02, (byte)((FlashMode ? 1 : 0) | (DebugOpen ? 2 : 0) | (TouchOn ? 4 : 0) | (AutoCalArmed ? 8 : 0) | (SavedReference != null ? 16 : 0)), ImageSource, ResetCounter);
				else if (op == 1 && buffer == 0x05)
					reply = Bytes(0x05, SecurityKey(address, HardwareId, SerialNo, FirmwareId));
				else if (op == 1 && buffer == 0x20)
					reply = Image((byte)address);
				else if (op == 1 && buffer == 0x40)
				{
					reply = new byte[513];
					reply[0] = 0x40;
					Buffer.BlockCopy(PFlash, 0, reply, 1, 512);
				}
				else if (op == 2 && (buffer == 0x40 || buffer == 0x41 || buffer == 0x50) && !FlashMode)
					status = 5;
				else if (op == 2 && buffer == 0x40)
				{
					if (address == 0)
						PFlash = Erased(256);
					for (int i = 0; i + 1 < length && address + i + 1 < 512; i += 2)
						PFlash[(address + i) / 2] &= (ushort)(r[9 + i] | r[10 + i] << 8);
				}
				else if (op == 2 && buffer == 0x41)
				{
					for (int i = 0; i + 3 < length; i += 4)
					{
						int word = (r[9 + i] | r[10 + i] << 8) - 0x0600;
						if (word >= 0 && word < PFlash.Length)
							PFlash[word] = (ushort)(r[11 + i] | r[12 + i] << 8);
					}
				}
				else if (op == 2 && buffer == 0x50)
				{
					if (address + length > Firmware.Length)
						status = 6;
					else
					{
						// Programming from address 0 erases the whole chip, parameters included.
						if (address == 0)
						{
							for (int i = 0; i < Firmware.Length; i++)
								Firmware[i] = 0xFF;
							PFlash = Erased(256);
						}
						for (int i = 0; i < length; i++)
							Firmware[address + i] &= r[9 + i];
					}
				}
				else if (op == 1 && buffer == 0x51)
				{
					if (address + argument > Firmware.Length)
						status = 6;
					else
					{
						ushort sum = 0;
						for (uint i = 0; i < argument; i++)
							sum += Firmware[address + i];
						reply = Bytes(0x51, sum);
					}
				}
				else
					status = 1;
				m_Reply = reply ?? new byte[0];
				m_ReplyPos = 0;
				m_ReplyStatus = status;
			}

			private byte[] Image(byte p_Source)
			{
				ushort[] frame = Raw(p_Source == 2 ? null : FingerSource());
				if (p_Source == 1)
					for (int i = 0; i < frame.Length; i++)
						frame[i] = (ushort)Math.Max(0, Reference[i] - frame[i]);
				else if (p_Source == 2)
					frame = Reference;
				byte[] reply = new byte[1 + frame.Length * 2];
				reply[0] = 0x20;
				Buffer.BlockCopy(frame, 0, reply, 1, frame.Length * 2);
				return reply;
			}

			// The key the device feeds back for a challenge: FNV-1a over challenge and identity.
			public static uint SecurityKey(uint p_Challenge, uint p_Hardware, uint p_Serial, uint p_Firmware)
			{
				uint hash = 2166136261;
				foreach (uint word in new uint[] { p_Challenge, p_Hardware, p_Serial, p_Firmware })
					for (int i = 0; i < 32; i += 8)
						hash = (hash ^ (byte)(word >> i)) * 16777619;
				return hash;
			}

			public bool GetFeature(byte[] p_Report)
			{
				Array.Clear(p_Report, 0, p_Report.Length);
				int n = Math.Min(m_Reply.Length - m_ReplyPos, p_Report.Length - 4);
				p_Report[0] = 0xC3;
				p_Report[1] = (byte)n;
				p_Report[2] = (byte)(m_ReplyPos + n < m_Reply.Length ? 1 : 0);
				p_Report[3] = m_ReplyStatus;
				Array.Copy(m_Reply, m_ReplyPos, p_Report, 4, n);
				m_ReplyPos += n;
				return true;
			}

			// The next touch report, or null when touch reports are off or nothing changed.
			public byte[] TouchReport(Point? p_Finger)
			{
				if (!TouchOn || (!p_Finger.HasValue && !m_FingerWasDown))
					return null;
				m_FingerWasDown = p_Finger.HasValue;
				byte[] report = new byte[54];
				Rectangle screen = Screen.PrimaryScreen.Bounds;
				Point p = p_Finger ?? m_LastFinger;
				m_LastFinger = p;
				ushort x = (ushort)Math.Max(0, Math.Min(32767, (p.X - screen.X) * 32767L / screen.Width));
				ushort y = (ushort)Math.Max(0, Math.Min(32767, (p.Y - screen.Y) * 32767L / screen.Height));
				ushort time = (ushort)(Environment.TickCount * 10);
				report[0] = 1;
				report[1] = (byte)(1 << 3 | (p_Finger.HasValue ? 1 : 0));
				report[2] = (byte)x;
				report[3] = (byte)(x >> 8);
				report[4] = (byte)y;
				report[5] = (byte)(y >> 8);
				report[51] = (byte)time;
				report[52] = (byte)(time >> 8);
				report[53] = 1;
				return report;
			}

			private Point m_LastFinger;

			// Little-endian bytes of the values, in order.
			private static byte[] Bytes(params object[] p_Values)
			{
				System.IO.MemoryStream stream = new System.IO.MemoryStream();
				System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
				foreach (object value in p_Values)
				{
					if (value is int)
						writer.Write((byte)(int)value);
					else if (value is byte)
						writer.Write((byte)value);
					else if (value is ushort)
						writer.Write((ushort)value);
					else
						writer.Write((uint)value);
				}
				return stream.ToArray();
			}
		}
	}
}
