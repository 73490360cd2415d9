using System;
using UsbHid;
using flash;

namespace ct_device
{
	/// <summary>
	/// The controller's feature-report protocol: commands, buffer requests and their replies
	/// (layout documented at the top of usbHidCommunication).
	/// </summary>
	public partial class SelsatiaDevice
	{
		public const byte BUF_IDENTITY = 0x01;
		public const byte BUF_STATUS = 0x02;
		public const byte BUF_SECURITY_KEY = 0x05;
		public const byte BUF_IMAGE = 0x20;

		private static readonly Random s_Challenge = new Random();

		public static bool FeatureCommand(usbHidCommunication p_Hid, byte p_Cmd, ushort p_Value)
		{
			byte[] report = new byte[p_Hid.getFeatureByteLength()];
			report[0] = 0xC0;
			report[1] = p_Cmd;
			report[2] = (byte)p_Value;
			report[3] = (byte)(p_Value >> 8);
			return p_Hid.hid_set_feature(report);
		}

		/// <summary>
		/// Sends a read (1) or write (2) request for a device buffer; a write carries at most
		/// feature length - 9 bytes of p_Data, a read may carry a second argument in p_Data.
		/// </summary>
		public static bool SendRequest(usbHidCommunication p_Hid, byte p_Op, byte p_Buffer, uint p_Address, byte[] p_Data, int p_Length)
		{
			byte[] report = new byte[p_Hid.getFeatureByteLength()];
			report[0] = 0xC2;
			report[1] = p_Op;
			report[2] = (byte)p_Length;
			report[3] = (byte)(p_Length >> 8);
			report[4] = p_Buffer;
			for (int i = 0; i < 4; i++)
				report[5 + i] = (byte)(p_Address >> (8 * i));
			if (p_Data != null)
				Array.Copy(p_Data, 0, report, 9, Math.Min(p_Data.Length, report.Length - 9));
			return p_Hid.hid_set_feature(report);
		}

		/// <summary>
		/// Collects the reply chunks of the last request. p_Status is the device's status code,
		/// or -1 when no reply came.
		/// </summary>
		public static byte[] GetReply(usbHidCommunication p_Hid, ref int p_Status)
		{
			byte[] report = new byte[p_Hid.getFeatureByteLength()];
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			p_Status = -1;
			do
			{
				if (!p_Hid.hid_get_feature(report) || report[0] != 0xC3)
				{
					p_Status = -1;
					break;
				}
				p_Status = report[3];
				data.Write(report, 4, report[1]);
			}
			while (report[2] == 1);
			return data.ToArray();
		}

		public void ControllerSendCommand(usbHidCommunication p_Hid, byte p_Cmd, ushort p_Value)
		{
			Module1.ConsoleShow("SelsatiaDevice::ControllerSendCommand(" + p_Cmd.ToString("X2") + ", " + p_Value.ToString("X4") + ")");
			FeatureCommand(p_Hid, p_Cmd, p_Value);
		}

		/// <summary>
		/// The reply to the last buffer request on the touch interface.
		/// </summary>
		public byte[] ControllerGetBuffer(ref bool p_Status)
		{
			int status = -1;
			byte[] data = GetReply(m_HidTouch, ref status);
			p_Status = status == 0;
			return data;
		}

		// Reads a buffer from the touch interface; null when the device does not answer it.
		private byte[] ReadBuffer(byte p_Buffer, uint p_Argument, int p_Length)
		{
			bool status = false;
			if (!SendRequest(m_HidTouch, 1, p_Buffer, p_Argument, null, p_Length))
				return null;
			byte[] data = ControllerGetBuffer(ref status);
			if (!status || data.Length == 0 || data[0] != p_Buffer)
				return null;
			return data;
		}

		/// <summary>
		/// Identity of the controller: ids, channels, frame size, touch report sizes and the USB
		/// ids it enumerates with. firmwareId stays 0 when it does not answer.
		/// </summary>
		public void readFeatureReport()
		{
			Module1.ConsoleShow("SelsatiaDevice::readFeatureReport()");
			// The flash reads and writes the parameter holders of this device.
			m_Flash.m_Parameters = m_Parameters;
			m_Flash.m_HeadedParameters = m_HeadedParameters;
			firmwareId = 0;
			byte[] data = ReadBuffer(BUF_IDENTITY, 0, 32);
			if (data == null || data.Length < 32)
				return;
			firmwareId = BitConverter.ToUInt32(data, 1);
			hardwareId = BitConverter.ToUInt32(data, 5);
			serialNo = BitConverter.ToUInt32(data, 9);
			FirstCS = BitConverter.ToUInt16(data, 13);
			LastCS = BitConverter.ToUInt16(data, 15);
			FirstCD = BitConverter.ToUInt16(data, 17);
			LastCD = BitConverter.ToUInt16(data, 19);
			FrameWidth = BitConverter.ToUInt16(data, 21);
			FrameHeight = BitConverter.ToUInt16(data, 23);
			NTouchPerReport = data[25];
			m_NBytesTouch = data[26];
			nTouchesMax = data[27];
			m_Parameters.setMyUsbIds(BitConverter.ToUInt16(data, 28), BitConverter.ToUInt16(data, 30));
		}

		/// <summary>
		/// Reads the status flags into the Status_* fields; false when the device does not answer.
		/// </summary>
		public bool ControllerGetStatus()
		{
			byte[] data = ReadBuffer(BUF_STATUS, 0, 4);
			if (data == null || data.Length < 4)
				return false;
			Status_FlashMode = (data[1] & 1) != 0;
			Status_AlgoEnable = (data[1] & 4) != 0;
			Status_CalibrationAuto = (data[1] & 8) != 0;
			Status_UpdateRefImg = (data[1] & 16) != 0;
			Status_ImgSource = data[2];
			Status_ResetCounter = data[3];
			return true;
		}

		/// <summary>
		/// Reads a frame of the current image source (0 raw, 1 processed, 2 reference) into
		/// m_Image.
		/// </summary>
		public bool updateImageData()
		{
			int length = m_FrameWidth * m_FrameHeight;
			byte[] data = ReadBuffer(BUF_IMAGE, m_currentImgSrc, length * 2);
			if (data == null || data.Length < 1 + length * 2)
				return false;
			if (m_Image == null || m_Image.Length != length)
				m_Image = new ushort[length];
			Buffer.BlockCopy(data, 1, m_Image, 0, length * 2);
			raise_EventNewImage(this, EventArgs.Empty);
			return true;
		}

		// 1 in flash mode, 0 out of it, -1 when the device cannot tell.
		public int IsInFlashMode()
		{
			if (!ControllerGetStatus())
				return -1;
			return Status_FlashMode ? 1 : 0;
		}

		/// <summary>
		/// Sends a random challenge; 1 when the key the device feeds back is the one computed
		/// here from the challenge and the identity read from it, 0 when not, -1 without answer.
		/// </summary>
		public int Vnd_Check_HashCode()
		{
			uint challenge;
			lock (s_Challenge)
				challenge = (uint)s_Challenge.Next();
			byte[] data = ReadBuffer(BUF_SECURITY_KEY, challenge, 4);
			if (data == null || data.Length < 5)
				return -1;
			return BitConverter.ToUInt32(data, 1) == SecurityKey(challenge) ? 1 : 0;
		}

		// FNV-1a over the challenge and the hardware id, serial number and firmware id.
		private uint SecurityKey(uint p_Challenge)
		{
			uint hash = 2166136261;
			foreach (uint word in new uint[] { p_Challenge, hardwareId, serialNo, firmwareId })
				for (int i = 0; i < 32; i += 8)
					hash = (hash ^ (byte)(word >> i)) * 16777619;
			return hash;
		}

		/// <summary>
		/// One step of the device monitor, run by the main window's timer: a device that is gone
		/// is not ready; one that comes back is identified, its parameters read, and made ready.
		/// It answers the reboot handshake: RebootDevice 1 becomes 12 once the device is gone,
		/// 2 becomes 22 once it is back and identified again.
		/// </summary>
		public void MonitorDevice()
		{
			if (!m_HidTouch.isDeviceAttached())
			{
				m_DeviceBootReady = false;
				if (m_RebootDevice == 1)
					m_RebootDevice = 12;
				return;
			}
			if (m_DeviceBootReady && m_RebootDevice != 2)
				return;
			readDeviceID();
			if (firmwareId == 0)
				return;
			PFlashOperation(SetupConfigOpCode.Mod_READ);
			m_DeviceBootReady = true;
			if (m_RebootDevice == 2)
				m_RebootDevice = 22;
		}
	}
}
