/*
 * Declares ANSI and wide variants, each pairing an item count with one file descriptor.
 */
using System;

namespace Lormerio.Windows.Forms
{
	[Serializable]
	internal struct FILEGROUPDESCRIPTOR
	{
		public uint cItems;
		public FILEDESCRIPTOR fgd;
	}

	[Serializable]
	internal struct FILEGROUPDESCRIPTORW
	{
		public uint cItems;
		public FILEDESCRIPTORW fgd;
	}
}
