using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using Lormerio.Platforms;
using Lormerio.Platforms.CobOS;

namespace Lormerio.Platforms.CobOS.XPort
{
	/// <summary>
	/// XPort ether IAP device product class.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class XPortExIAPDevice : XPortDevice
	{
		/// <summary>
		/// Raw copy of the record read by GetConfiguration. SetConfiguration copies its unchanged
		/// bytes from here, so GetConfiguration must run before any write.
		/// </summary>
		private byte[] setupRecord;

		/// <summary>
		/// Constructs a new device object.
		/// </summary>
		/// <param name="ipaddr">The IP address of the device unit.</param>
		/// <param name="initdata">The data collected from the device unit discovery process.</param>
		public XPortExIAPDevice(IPAddress ipaddr, byte[] initdata, DeviceFinder finder) : base(ipaddr, initdata, finder)
		{
			setupRecord = null;
		}
		/// <summary>
		/// This method gets the configuration from the unit.
		/// </summary>
		public override void GetConfiguration()
		{
			Stream stream = GetConfigurationRecord(248, false);
			if (stream == null)
			{
				// The status is set before throwing, so callers that catch the exception still see
				// the unit as offline.
				OnlineStatus = OnlineStatus.Offline;
				throw new Exception("Communications error.\nThe configuration was not received from the device.");
			}
			LoadConfiguration0(stream);

			// Rewinds the stream so that the whole record is kept, wherever LoadConfiguration0
			// left the position.
			stream.Seek(0, SeekOrigin.Begin);
			BinaryReader br = new BinaryReader(stream);
			setupRecord = br.ReadBytes((int) stream.Length);
		}
		/// <summary>
		/// This method creates a configuration that can be saved to the unit.
		/// </summary>
		/// <returns>An enumeration of TaskRecover.RecoveryStates.</returns>
		public override int SetConfiguration()
		{
			if (m_modified0)
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);
				// Write layout: bytes 0-3 are the address, 4-5 are copied, 6 is the host bits,
				// 7-11 are copied, 12-15 are the gateway, and 16 to the end are copied.
				bw.Write(Util.IPToUInt32(m_ipAddressConfig));

				bw.Write(this.setupRecord, 4, 2);

				if (m_subnet == null)
				{
					m_subnet = SubnetConverter.GetSubnetAddress(m_ipAddressConfig, 0);
				}
				byte hostBits = SubnetConverter.GetHostBits(m_ipAddressConfig, m_subnet);
				bw.Write(hostBits);
				bw.Write(this.setupRecord, 7, 5);

				if (m_gateway == null)
				{
					// A null gateway is still written as four zero bytes, so the copied tail stays
					// at offset 16.
					uint gateway = 0;
					bw.Write(gateway);
				}
				else
				{
					bw.Write(Util.IPToUInt32(m_gateway));
				}

				bw.Write(this.setupRecord, 16, this.setupRecord.Length - 16);

				SetConfigurationRecord(253, ms);

				// This line is reached only after SetConfigurationRecord returns, so a throw
				// leaves the change pending.
				m_modified0 = false;
				return 1;
			}
			return 0;
		}
	}
}
