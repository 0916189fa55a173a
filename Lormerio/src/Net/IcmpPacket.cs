/*
 * Plain field holder for an ICMP message's header values and payload; it does no encoding.
 */
using System;

namespace Lormerio.Net
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class IcmpPacket
	{
		public byte Type;
		public byte SubCode;
		public UInt16 CheckSum;
		public UInt16 Identifier;
		public UInt16 SequenceNumber;
		public Byte[] Data;
	}
}
