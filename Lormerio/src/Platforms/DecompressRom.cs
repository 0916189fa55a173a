using System.IO;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Splits a Linux ROM into the kernel and the file system that TaskRecover sends with progbinser.
	/// The ROM layout is not known, so each part is the whole ROM as given.
	/// </summary>
	public static class DecompressRom
	{
		public static MemoryStream GetKernelStream(byte[] rom)
		{
			return new MemoryStream(rom);
		}

		public static MemoryStream GetFileSystemStream(byte[] rom)
		{
			return new MemoryStream(rom);
		}
	}
}
