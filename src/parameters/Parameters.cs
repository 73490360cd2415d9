using System;

namespace parameters
{
	/// <summary>
	/// The parameter block as read from the device: 256 words at addresses 0x0600..0x06FF, with
	/// the USB ids the device enumerates with. Word 0 is the signature a written block carries,
	/// word 1 the checksum of words 2..255.
	/// </summary>
	public class Parameters : IDisposable
	{
		public const ushort BASE_ADDRESS = 0x0600;
		public const int WORD_COUNT = 256;
		public const ushort SIGNATURE = 0x5AA5;

		private ushort[] m_Block;
		private uint m_UsbVid;
		private uint m_UsbPid;

		public uint getMyUsbVid()
		{
			return m_UsbVid;
		}

		public uint getMyUsbPid()
		{
			return m_UsbPid;
		}

		public void setMyUsbIds(uint p_Vid, uint p_Pid)
		{
			m_UsbVid = p_Vid;
			m_UsbPid = p_Pid;
		}

		// True when no stored block has been read.
		public bool isEmpty()
		{
			return m_Block == null;
		}

		public void clear()
		{
			m_Block = null;
		}

		public ushort[] Block
		{
			get { return m_Block; }
			set { m_Block = value; }
		}

		public static ushort Checksum(ushort[] p_Block)
		{
			ushort sum = 0;
			for (int i = 2; i < p_Block.Length; i++)
				sum += p_Block[i];
			return sum;
		}

		public void Dispose()
		{
			clear();
		}
	}
}
