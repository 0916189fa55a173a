/*
 * Builds a device record from fixed byte positions in a discovery reply. The configured addresses
 * are zeroed, and the hardware address, firmware version and firmware type are derived directly
 * from the reply. Status is marked as unavailable, assignment and upgrade are refused, and the web
 * port is 443.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using Lormerio.Platforms.Evolution.XPort;
using static Lormerio.Windows.Forms.XToolResource;

using Lormerio.Platforms;

namespace Lormerio.Platforms.SecureLinx
{
    public class SecureLinxDevice : Device
    {
        public SecureLinxDevice(IPAddress ipaddr, byte[] initdata, DeviceFinder finder)
        {
            m_finder = finder;
            m_ipAddressActual = ipaddr;
            m_onlineStatus = OnlineStatus.Online;
            m_hasStatus = false;

            m_ipAddressConfig = new IPAddress(0);
            m_subnet          = new IPAddress(0);
            m_gateway         = new IPAddress(0);

            // Bytes 24 to 29 form the hardware address, so the reply must be at least 30 bytes
            // long.
            m_hardwareAddress = String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
                    initdata[24], initdata[25], initdata[26], initdata[27], initdata[28], initdata[29]);

            byte minor = initdata[7];
            byte major = initdata[6];
            // A zero low nibble in the major byte gives a release version, and any other value
            // gives a beta. Example: minor 2 with major 0x30 gives "2.30". Minor 2 with major 0x31
            // gives "2.3 - Beta 1".
            if ((major & 0x0f) == 0)
                m_firmwareVersion = minor.ToString() + "." + major.ToString("X2");
            else
            {
                byte majorMajor = (byte)((major & 0xf0) >> 4);
                byte majorMinor = (byte)(major & 0xf);
                m_firmwareVersion = minor.ToString() + "." + majorMajor.ToString() + " - Beta " + majorMinor.ToString();
            }
            // Bytes 8 and 9 are taken as two characters forming the firmware type code. The
            // product type is then that firmware type's name.
            m_firmwareType = Products.GetFirmwareType(new String((Char)initdata[8], 1) + new String((Char)initdata[9], 1));

            m_productType = m_firmwareType.Name;

        }

        public override bool CanAssign
        {
            get { return false; }
            // Assignment is never offered, and writes to this property are ignored.
            set { }
        }
        public override bool CanUpgrade
        {
            get { return false; }
        }
        public override int WebPort
        {
            get // SecureLinx devices always use https
            {
                return 443;
            }
        }
    }
}
