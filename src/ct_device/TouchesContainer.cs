using System;

namespace ct_device
{
	/// <summary>
	/// One contact of a touch report: x/y are 0..1 of the panel, xu/yu the raw 0..32767 values.
	/// </summary>
	public struct Touch
	{
		public byte ID;
		public float x;
		public float y;
		public ushort xu;
		public ushort yu;
		public byte z;
		public ushort t;
		public bool tipsw;
	}

	/// <summary>
	/// The contacts of the last touch report, one slot per touch id.
	/// </summary>
	public class TouchesContainer : IDisposable
	{
		public Touch[] touches;
		public byte nMax;
		public byte nTotal;
		public ushort TimeStamp;

		public TouchesContainer(byte p_nMax)
		{
			nMax = p_nMax;
			touches = new Touch[p_nMax];
		}

		// Copies the contacts of p_Source into this container.
		public void Assign(TouchesContainer p_Source)
		{
			if (p_Source == this)
				return;
			Array.Copy(p_Source.touches, touches, Math.Min(touches.Length, p_Source.touches.Length));
			nTotal = p_Source.nTotal;
			TimeStamp = p_Source.TimeStamp;
		}

		public void Dispose()
		{
		}
	}

	// Palm data of protocol 2 controllers, filled by ControllerGetClusters/Regions/Waters.
	public struct PalmCluster
	{
		public byte ID;
		public byte State;
		public ushort C0, R0, C1, R1;
	}

	public struct PalmRegion_v2
	{
		public bool IsValid;
		public byte ID;
		public byte State;
		public ushort C0, R0, C1, R1;
		public ushort Area;
	}

	public struct PalmWater
	{
		public byte ID;
		public byte State;
		public ushort C0, R0, C1, R1;
	}

	// A parameter the device exposes for random access; the program keeps only the list.
	public struct RandomAccessParameter
	{
	}

	/// <summary>
	/// Command block of the DSP interface, 8 bytes: the command word, two argument words, two
	/// flag bytes (see SelsatiaDevice.initCmdStruct).
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct DspCmdStruct
	{
		public short Command;
		public short Arg0;
		public short Arg1;
		public byte Flag0;
		public byte Flag1;
	}
}
