using System;
using ct_device;
using parameters;
using UsbHid;

namespace flash
{
	public enum SetupConfigOpCode
	{
		Mod_READ,       // parameter flash -> Parameters and HeadedParameters
		Mod_WRITE,      // HeadedParameters -> the whole block, erased and programmed
		Mod_WRITE_NEW   // HeadedParameters -> only the words that differ, written in place
	}

	/// <summary>
	/// The controller's flash: flash mode, the parameter block and the firmware sections.
	/// Parameter operations return 0 when done, 1 without answer, 5 when the flash is locked,
	/// 6 when the read-back differs, 8 when no parameters are stored, 9 on a bad checksum.
	/// </summary>
	public class Flash : IDisposable
	{
		public const int ERR_NO_ANSWER = 1;
		public const int ERR_LOCKED = 5;
		public const int ERR_VERIFY = 6;
		public const int ERR_EMPTY = 8;
		public const int ERR_CHECKSUM = 9;
		public const byte BUF_PFLASH = 0x40;
		public const byte BUF_PRECORDS = 0x41;
		public const byte BUF_FIRMWARE = 0x50;
		public const byte BUF_FW_CHECKSUM = 0x51;
		public const int SECTION_SIZE = 4096;

		private string m_ControllerType;
		public Parameters m_Parameters;
		public HeadedParameters m_HeadedParameters;

		public string ControllerType
		{
			get { return m_ControllerType; }
			set { m_ControllerType = value; }
		}

		public int UnlockFlash(usbHidCommunication p_Hid)
		{
			return SelsatiaDevice.FeatureCommand(p_Hid, 0x0A, 0xF1A5) ? 0 : -1;
		}

		public int LockFlash(usbHidCommunication p_Hid)
		{
			return SelsatiaDevice.FeatureCommand(p_Hid, 0x0A, 0) ? 0 : -1;
		}

		public int PFlashOperation(SetupConfigOpCode p_Operation, usbHidCommunication p_HidCustom, usbHidCommunication p_HidTouch, string p_ControllerType)
		{
			Module1.ConsoleShow("Flash::PFlashOperation(" + p_Operation + ")");
			usbHidCommunication hid = p_ControllerType == "S" ? p_HidTouch : p_HidCustom;
			ushort[] stored = null;
			int ret = ReadBlock(hid, ref stored);
			if (p_Operation == SetupConfigOpCode.Mod_READ)
			{
				// An empty block still gives every entry its erased value.
				if (ret != 0 && ret != ERR_EMPTY)
				{
					m_Parameters.clear();
					return ret;
				}
				m_Parameters.Block = ret == 0 ? stored : null;
				if (m_HeadedParameters.m_Parameters.Length == 0)
					m_HeadedParameters.UseHeader();
				foreach (HeadedParameter parameter in m_HeadedParameters.m_Parameters)
				{
					int word = parameter.Address - Parameters.BASE_ADDRESS;
					uint value = stored[word];
					if (parameter.Size == 4)
						value |= (uint)stored[word + 1] << 16;
					parameter.Value = "0x" + value.ToString(parameter.Size == 4 ? "X8" : "X4");
				}
				return ret;
			}
			if (ret != 0 && ret != ERR_EMPTY && ret != ERR_CHECKSUM)
				return ret;
			ushort[] block = ret == 0 ? (ushort[])stored.Clone() : new ushort[Parameters.WORD_COUNT];
			if (ret != 0)
			{
				for (int i = 0; i < block.Length; i++)
					block[i] = 0xFFFF;
			}
			foreach (HeadedParameter parameter in m_HeadedParameters.m_Parameters)
			{
				int word = parameter.Address - Parameters.BASE_ADDRESS;
				block[word] = (ushort)parameter.getUInt();
				if (parameter.Size == 4)
					block[word + 1] = (ushort)(parameter.getUInt() >> 16);
			}
			block[0] = Parameters.SIGNATURE;
			block[1] = Parameters.Checksum(block);
			ret = p_Operation == SetupConfigOpCode.Mod_WRITE ? WriteBlock(hid, block) : WriteRecords(hid, block, ret == 0 ? stored : null);
			if (ret != 0)
				return ret;
			ret = ReadBlock(hid, ref stored);
			if (ret != 0)
				return ret;
			for (int i = 0; i < block.Length; i++)
			{
				if (block[i] != stored[i])
					return ERR_VERIFY;
			}
			m_Parameters.Block = stored;
			return 0;
		}

		private int ReadBlock(usbHidCommunication p_Hid, ref ushort[] p_Block)
		{
			int status = -1;
			if (!SelsatiaDevice.SendRequest(p_Hid, 1, BUF_PFLASH, 0, null, Parameters.WORD_COUNT * 2))
				return ERR_NO_ANSWER;
			byte[] data = SelsatiaDevice.GetReply(p_Hid, ref status);
			if (status != 0 || data.Length < 1 + Parameters.WORD_COUNT * 2)
				return status > 0 ? status : ERR_NO_ANSWER;
			p_Block = new ushort[Parameters.WORD_COUNT];
			Buffer.BlockCopy(data, 1, p_Block, 0, Parameters.WORD_COUNT * 2);
			if (p_Block[0] != Parameters.SIGNATURE)
				return ERR_EMPTY;
			if (p_Block[1] != Parameters.Checksum(p_Block))
				return ERR_CHECKSUM;
			return 0;
		}

		// Erases the block (the write at offset 0 does) and programs it in chunks.
		private int WriteBlock(usbHidCommunication p_Hid, ushort[] p_Block)
		{
			byte[] bytes = new byte[p_Block.Length * 2];
			Buffer.BlockCopy(p_Block, 0, bytes, 0, bytes.Length);
			return Write(p_Hid, BUF_PFLASH, bytes, 0, bytes.Length);
		}

		// Writes (address, value) records for the words that differ from p_Stored; a request's
		// 56 data bytes hold 14 whole records.
		private int WriteRecords(usbHidCommunication p_Hid, ushort[] p_Block, ushort[] p_Stored)
		{
			System.IO.MemoryStream records = new System.IO.MemoryStream();
			for (int i = 0; i < p_Block.Length; i++)
			{
				if (p_Stored != null && p_Stored[i] == p_Block[i])
					continue;
				ushort address = (ushort)(Parameters.BASE_ADDRESS + i);
				records.Write(new byte[] { (byte)address, (byte)(address >> 8), (byte)p_Block[i], (byte)(p_Block[i] >> 8) }, 0, 4);
			}
			return Write(p_Hid, BUF_PRECORDS, records.ToArray(), 0, (int)records.Length);
		}

		/// <summary>
		/// Writes p_Length bytes of p_Data from p_Offset to the buffer at the same address, one
		/// request per chunk; 0, or the device's error.
		/// </summary>
		private int Write(usbHidCommunication p_Hid, byte p_Buffer, byte[] p_Data, int p_Offset, int p_Length)
		{
			int chunk = p_Hid.getFeatureByteLength() - 9;
			for (int done = 0; done < p_Length; done += chunk)
			{
				int status = -1;
				int count = Math.Min(chunk, p_Length - done);
				byte[] part = new byte[count];
				Array.Copy(p_Data, p_Offset + done, part, 0, count);
				if (!SelsatiaDevice.SendRequest(p_Hid, 2, p_Buffer, (uint)(p_Offset + done), part, count))
					return ERR_NO_ANSWER;
				SelsatiaDevice.GetReply(p_Hid, ref status);
				if (status != 0)
					return status > 0 ? status : ERR_NO_ANSWER;
			}
			return 0;
		}

		/// <summary>
		/// Splits a firmware image into sections of SECTION_SIZE bytes from address 0, each with
		/// the 16-bit byte sum of its file bytes.
		/// </summary>
		public static FwSection[] GetSections(byte[] p_Image)
		{
			FwSection[] sections = new FwSection[(p_Image.Length + SECTION_SIZE - 1) / SECTION_SIZE];
			for (int i = 0; i < sections.Length; i++)
			{
				sections[i].Type = 1;
				sections[i].Address = (uint)(i * SECTION_SIZE);
				sections[i].SizeInBytes = (uint)Math.Min(SECTION_SIZE, p_Image.Length - i * SECTION_SIZE);
				for (uint j = 0; j < sections[i].SizeInBytes; j++)
					sections[i].ChecksumFromFile += p_Image[sections[i].Address + j];
			}
			return sections;
		}

		// Programs one section (the section at address 0 erases the chip first); 0 or the error.
		public int WriteSection(usbHidCommunication p_Hid, FwSection p_Section, byte[] p_Image)
		{
			return Write(p_Hid, BUF_FIRMWARE, p_Image, (int)p_Section.Address, (int)p_Section.SizeInBytes);
		}

		// Reads the device's checksum of a section into ChecksumFromDevice; 0 or the error.
		public int ReadSectionChecksum(usbHidCommunication p_Hid, ref FwSection p_Section)
		{
			int status = -1;
			if (!SelsatiaDevice.SendRequest(p_Hid, 1, BUF_FW_CHECKSUM, p_Section.Address, BitConverter.GetBytes(p_Section.SizeInBytes), 2))
				return ERR_NO_ANSWER;
			byte[] data = SelsatiaDevice.GetReply(p_Hid, ref status);
			if (status != 0 || data.Length < 3)
				return status > 0 ? status : ERR_NO_ANSWER;
			p_Section.ChecksumFromDevice = BitConverter.ToUInt16(data, 1);
			p_Section.Checked = p_Section.ChecksumFromDevice == p_Section.ChecksumFromFile;
			return 0;
		}

		public void Dispose()
		{
		}
	}
}
