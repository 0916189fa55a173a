using System.Net;
using System.Collections;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms {
	/// <summary>
	/// The SubnetConverter class computes a subnet value given and ip address and
	/// subnet bit mask value.
	/// </summary>
	[ComVisible(false)]
	public class SubnetConverter {
		/// <summary>
		/// The GetSubNetAddress method converts an IP Address into a the subnet mask
		/// address representation of it.
		/// </summary>
		/// <param name="ipAddress">The host portion of this address will be cleared.</param>
		/// <param name="subnetBits">the number of subnet bits required</param>
		public static IPAddress GetSubnetAddress(IPAddress ipAddress, int subnetBits) {
			long mask;
			if (subnetBits>0 && subnetBits<32) {
				mask = 0xffffffff;
				for (int i = 0; i < subnetBits; i++) {
					int byteIndex = (31 - i) >> 3;
					int bitInByte = i & 7;
					int bitIndex = (byteIndex * 0x8) + bitInByte;
					mask &= ~(1 << bitIndex);
				}
			} else {
				byte[] bytes = ipAddress.GetAddressBytes();
				if ( (bytes[0] & 0xE0) == 0xC0) {
					mask = 0xffffff;
				} else if ( (bytes[0] & 0xC0) == 0x80) {
					mask = 0xffff;
				} else {
					mask = 0xff;
				}
			}

			return new IPAddress(mask);
		}


		/// <summary>
		/// compute the number of host bits
		/// </summary>
		public static byte GetHostBits(IPAddress ipAddress, IPAddress subnet) {
			byte HostBits = 0;
			BitArray ba = new BitArray(subnet.GetAddressBytes());
			for (int i = 0; i < ba.Count; i++) {
				if (ba[i] == false)
					HostBits++;
			}
			if (HostBits == 32)
				HostBits = 0;

			return HostBits;
		}
	}
}
