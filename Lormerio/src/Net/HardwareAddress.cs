/*
 * Holds a six-byte hardware address and converts it to and from text made of six two-digit hex
 * pairs separated by hyphens.
 */
using System;
using System.Globalization;
using System.Net.Sockets;

namespace Lormerio.Net
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HardwareAddress
	{
		private byte[] m_address;

		public HardwareAddress(byte[] addr)
		{
			// The array is stored as given and GetAddressBytes returns that same array, so changes
			// through either reference are shared.
			this.m_address = addr;
		}

		public static HardwareAddress Parse(string text)
		{
			if (text == null)
				throw new ArgumentNullException();

			if (text.Length != 17)
				throw new FormatException();

			// Input must be exactly 17 characters with hyphens at 2, 5, 8, 11 and 14. For example,
			// 00-1A-2B-3C-4D-5E yields 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E. A non-hex pair makes
			// byte.Parse throw FormatException.
			if ((text[2] != '-') || (text[5] != '-') || (text[8] != '-') || (text[11] != '-') || (text[14] != '-'))
				throw new FormatException();

			return new HardwareAddress(new byte[] {byte.Parse(text.Substring(0, 2), NumberStyles.AllowHexSpecifier),
													  byte.Parse(text.Substring(3, 2), NumberStyles.AllowHexSpecifier),
													  byte.Parse(text.Substring(6, 2), NumberStyles.AllowHexSpecifier),
													  byte.Parse(text.Substring(9, 2), NumberStyles.AllowHexSpecifier),
													  byte.Parse(text.Substring(12, 2), NumberStyles.AllowHexSpecifier),
													  byte.Parse(text.Substring(15, 2), NumberStyles.AllowHexSpecifier)});
		}

		public byte[] GetAddressBytes()
		{
			return m_address;
		}

		public override string ToString()
		{
			// Output uses uppercase hex and requires at least six bytes.
			return String.Format(@"{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", m_address[0], m_address[1], m_address[2], m_address[3], m_address[4], m_address[5]);
		}

	}
}
