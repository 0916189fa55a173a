/*
 * Builds a device record from a discovery reply. The constructor fills the inherited fields and
 * the boot flags from the reply, and it keeps the address the reply came from. GetConfiguration
 * and SetConfiguration do not query or change the device afterwards. The stored 16-byte nonce
 * feeds the two-argument GetCreds, which hashes it with a user name and password into an MD5
 * credential. WebPort decides from the product type whether a web interface is offered.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Lormerio.Platforms;
using static Lormerio.Windows.Forms.XToolResource;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.Gordian
{
    [ComVisible(false)]
    public class Device : Lormerio.Platforms.Device
    {
        /// <summary>
        /// Set from record type 4 of the reply, which also becomes the device name.
        /// </summary>
        private string m_serverName;
        /// <summary>
        /// Set from record type 6 and exposed read-only through CompanyName.
        /// </summary>
        private string m_companyName;

        /// <summary>
        /// Holds bytes 12 to 27 of the reply, copied in the constructor. The two-argument GetCreds
        /// turns all 16 into hex text, so the array must keep that length.
        /// </summary>
        public byte[] m_nonce;

        // Boot Flags
        private bool m_dhcp;
        /// <summary>
        /// Together with m_dhcp, these flags are packed into BootFlags. They stay false unless the
        /// reply carries record type 8.
        /// </summary>
        private bool m_rarp;
        private bool m_bootp;
        /// <summary>
        /// The hardware address and nonce are read without length checks, so a reply shorter than
        /// 28 bytes throws. Bytes 6 to 11 become the hardware address as six dash-separated pairs
        /// of upper-case hex digits.
        /// </summary>
        internal Device(IPAddress ipaddr, byte[] initdata, DeviceFinder finder)
        {
            m_finder = finder;
            m_onlineStatus = OnlineStatus.Online;
            m_ipAddressActual = ipaddr;

            m_hardwareAddress = String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
                initdata[6], initdata[7], initdata[8], initdata[9], initdata[10], initdata[11]);

            m_nonce = new byte[16];
            Array.Copy(initdata, 12, m_nonce, 0, 16);

            BinaryReader r;
            int length;
            // From byte 28 on, the reply is a chain of records. Each record has a type byte, a
            // byte that is not read, a two-byte big-endian length, and then that many value bytes.
            int pos = 28;
            // Parsing stops at a zero type byte or when fewer than four header bytes remain.
            while (pos + 4 <= initdata.Length && initdata[pos] != 0)
            {
                // Example: length bytes 0x01 and 0x02 give 1*256 + 2 = 258.
                length = initdata[pos + 2] * 256 + initdata[pos + 3];
                // A record that claims more bytes than the reply still holds ends parsing. Values
                // taken from earlier records are kept.
                if (length > initdata.Length - (pos + 4))
                    break;
                // The reader covers only this record's value bytes, so reads cannot run into the
                // next record.
                r = new BinaryReader(new MemoryStream(initdata, pos + 4, length, false));
                // Record types not listed here, such as 9, are skipped by length.
                switch (initdata[pos])
                {
                    case 1:
                        // ReadUInt32 is little-endian and IPAddress treats the lowest byte as the
                        // first octet. The four value bytes therefore become the address octets in
                        // the order they were sent.
                        m_ipAddressConfig = new IPAddress(r.ReadUInt32());
                        break;
                    case 2:
                        m_subnet = new IPAddress(r.ReadUInt32());
                        break;
                    case 3:
                        m_gateway = new IPAddress(r.ReadUInt32());
                        break;
                    case 4:
                        // Text records of types 4 to 7 read one character fewer than the length,
                        // so the last value byte is left out. Type 10 below reads the full length.
                        m_serverName = new String(r.ReadChars(length - 1));
                        m_name = m_serverName;
                        break;
                    case 5:
                        m_firmwareType = Products.GetFirmwareType(new String(r.ReadChars(length - 1)));
                        break;
                    case 6:
                        m_companyName = new String(r.ReadChars(length - 1));
                        break;
                    case 7:
                        m_productType = new String(r.ReadChars(length - 1));
                        break;
                    case 8:
                        // Only the low three bits of this byte are kept; see BootFlags.
                        BootFlags = r.ReadByte();
                        break;
                    case 10:
                        m_firmwareVersion = new String(r.ReadChars(length));
                        break;
                }
                // Example: a four-byte address record at 28 moves pos to 36, the next header.
                pos += 4 + length;
            }
        }

        /// <summary>
        /// No fields are refreshed; calling this only sets the status back to Online.
        /// </summary>
        public override void GetConfiguration()
        { 
            // Gordian products don't actually have detailed configuration information, 
            // at least not that's unprotected.
            m_onlineStatus = OnlineStatus.Online;
            return;
        }

        /// <summary>
        /// Returns 0 without sending anything to the device.
        /// </summary>
        public override int SetConfiguration()
        {
            return 0;
        }

        /// <summary>
        /// Builds the text nonce, then ":user" (left out when username is null), then ":" and the
        /// upper-cased password. A null password is replaced by a fixed default. The text is then
        /// hashed with MD5 into 16 bytes.
        /// </summary>
        public byte[] GetCreds(String username, String password, String strNonce)
        {
            if (password == null) password = "system";

            if (username != null)
            { strNonce += (":" + username); }

            strNonce += (":" + password.ToUpper());

            //convert strNonce to id hash			
            byte[] values = new byte[strNonce.Length];
            // Each character keeps only its low eight bits, which matches ASCII for ASCII text.
            for (int i = 0; i < strNonce.Length; i++) values[i] = (byte)(strNonce[i]);
            System.Security.Cryptography.MD5 md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            return md5Hasher.ComputeHash(values);
        }

        /// <summary>
        /// Produces the same hash as the three-argument overload, with two differences. The nonce
        /// text is the stored 16-byte nonce written as 32 lowercase hex digits, and a null user
        /// name is replaced by a fixed default, so the user part is always present. Example: nonce
        /// bytes 0xAB, 0x01 start the text "ab01".
        /// </summary>
        public byte[] GetCreds(String username, String password)
        {
            byte[] NONCE = m_nonce;

            String strNonce = "";
            for (int i = 0; i < 16; i++) { strNonce += NONCE[i].ToString("X2"); }
            strNonce = strNonce.ToLower();

            if (username == null) username = "root";

            if (password == null) password = "system";

            if (username != null)
            { strNonce += (":" + username); }

            strNonce += (":" + password.ToUpper());

            //convert strNonce to id hash			
            byte[] values = new byte[strNonce.Length];
            for (int i = 0; i < strNonce.Length; i++) values[i] = (byte)(strNonce[i]);
            System.Security.Cryptography.MD5 md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            return md5Hasher.ComputeHash(values);
        }

        /// <summary>
        /// Packs and unpacks the boot flags: bit 0 is DHCP, bit 1 is BOOTP and bit 2 is RARP.
        /// Example: setting 0xFD keeps only bits 0 and 2, so DHCP and RARP are set, BOOTP is
        /// cleared, and reading back gives 5.
        /// </summary>
        private byte BootFlags
        {
            get
            {
                byte bootFlags = 0;
                if (m_dhcp) bootFlags |= 1;
                if (m_bootp) bootFlags |= 2;
                if (m_rarp) bootFlags |= 4;
                return bootFlags;
            }
            set
            {
                int bootFlags = value;
                m_dhcp = (bootFlags & 1) > 0;
                m_bootp = (bootFlags & 2) > 0;
                m_rarp = (bootFlags & 4) > 0;
            }
        }
        #region Properties
        /// <summary>
        /// Reports false whatever the DHCP, BOOTP and RARP flags hold.
        /// </summary>
        public override bool DynamicIP
        {
            get { return false; }
        }
        [Browsable(false)]
        public bool DHCP
        {
            get { return m_dhcp; }
            set { m_dhcp = value; }
        }
        [Browsable(false)]
        public string CompanyName
        {
            get { return m_companyName; }
        }
        [Browsable(false)]
        public bool BOOTP
        {
            get { return m_bootp; }
            set { m_bootp = value; }
        }
        [Browsable(false)]
        public bool RARP
        {
            get { return m_rarp; }
            set { m_rarp = value; }
        }
        public override bool CanUpgrade { get { return true; } }
        /// <summary>
        /// Prefixes are matched for LPS, ETS2, ETS4 and LRS, and whole names for the other three.
        /// So "ETS16" and "MSS100" get 80, while "MSS1" gets 0, which stands for no web port.
        /// </summary>
        public override int WebPort
        {
            get
            {
                // The ETS, LPS, and LRS products, and some serial servers cannot use Web Manager.
                if (ProductType.StartsWith("LPS") || ProductType.StartsWith("ETS2") || ProductType.StartsWith("ETS4") ||
                            ProductType.StartsWith("LRS") || ProductType == "MPS1" || ProductType == "MSS485" || ProductType == "MSS1")
                    return 0;
                else
                    return 80;
            }
        }
        #endregion
    }
}
