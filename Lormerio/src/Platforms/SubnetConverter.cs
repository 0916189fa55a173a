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
			long am;
			if (subnetBits>0 && subnetBits<32) {
				am = 0xffffffff;
				for (int i = 0; i < subnetBits; i++) {
					int j0 = (31 - i) >> 3;
					int j1 = i & 7;
					int j2 = (j0 * 0x8) + j1;
					am &= ~(1 << j2);
				}
			} else {
				byte[] bytes = ipAddress.GetAddressBytes();
				if ( (bytes[0] & 0xE0) == 0xC0) {
					am = 0xffffff;
				} else if ( (bytes[0] & 0xC0) == 0x80) {
					am = 0xffff;
				} else {
					am = 0xff;
				}
			}

			return new IPAddress(am);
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
