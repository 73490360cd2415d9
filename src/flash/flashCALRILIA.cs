/*
 * Describes a firmware section by type, address and size, holding its checksum from the file and
 * from the device.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
namespace flash {
	public struct FwSection {
		public byte Type;
		public uint Address;
		public bool Checked;
		public uint SizeInBytes;
		public ushort ChecksumFromFile;
		public ushort ChecksumFromDevice;
	}
	public class flashCALRILIA {
	}
}
