/*
 * Fills a firmware catalogue with a fixed table of product entries. Each entry pairs a
 * two-character ID with a display name, a family name and a device class that GetFtType resolves
 * from a name relative to Lormerio.Platforms. AddFirmwareTypes first sets the shared
 * XToolResource.PibCode to "0" on every call. After the XPort entries it looks six IDs up again to
 * set DeviceType to "ColdFire", so those entries must be added before that loop.
 */
using System;
using Lormerio.Common;

namespace Lormerio.Platforms
{
    public class EmbededInfoBase
    {
        /// <summary>
        /// Adds entries in source order and relies on GetFtType, which returns a class for every
        /// entry, even for a name that does not resolve.
        /// </summary>
        public void AddFirmwareTypes(FirmwareTypeList firmwareTypes)
        {
            // This static is set before any entry is added, so calling the method also resets
            // PibCode to "0" as a side effect.
            Lormerio.Windows.Forms.XToolResource.PibCode = "0";

            // The arguments are, in order, the ID, the display name, the family name and the
            // device class; every UDS entry here uses the generic CobOS.Device class.
            firmwareTypes.Add(new FirmwareType("3Q", "UDS-10/Cobox 4.X", "UDS", GetFtType("CobOS.Device"))); 
            firmwareTypes.Add(new FirmwareType("3L", "UDS-10/Cobox 5.X", "UDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("AD", "UDS-10/Cobox-FL IAP DF1 Multi-Master", "UDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("AM", "UDS-10/Cobox-FL IAP Modbus Bridge", "UDS", GetFtType("CobOS.Device"))); 
            firmwareTypes.Add(new FirmwareType("AQ", "UDS-10/Cobox-FL IAP Standard Tunnel", "UDS", GetFtType("CobOS.Device"))); 
            firmwareTypes.Add(new FirmwareType("DA", "UDS100/XPress DR IAP", "UDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("3D", "UDS100/XPress DR", "UDS", GetFtType("CobOS.Device")));

            firmwareTypes.Add(new FirmwareType("rA", "XPress DR+", "XPress DR+", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("IA", "XPress DR+ Wireless", "XPress DR+", GetFtType("CobOS.Device")));

            firmwareTypes.Add(new FirmwareType("U2", "UDS200", "UDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("U3", "UDS1100", "UDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("U4", "UDS2100", "UDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("UA", "UDS1100-IAP", "UDS", GetFtType("CobOS.Device")));

            firmwareTypes.Add(new FirmwareType("3M", "Micro-100", "Micro", GetFtType("CobOS.Device")));
            // 4M repeats the display name of 3M, so only the ID tells these two entries apart.
            firmwareTypes.Add(new FirmwareType("4M", "Micro-100", "Micro", GetFtType("CobOS.Device")));

            firmwareTypes.Add(new FirmwareType("X1", "XPort-01", "XPort", GetFtType("CobOS.XPort.XPortDevice")));
            firmwareTypes.Add(new FirmwareType("X2", "XPort-03", "XPort", GetFtType("CobOS.XPort.XPortExDevice")));
            firmwareTypes.Add(new FirmwareType("X3", "XPort485", "XPort", GetFtType("CobOS.XPort.XPort485Device")));
            // X4 and X5 repeat the names and classes of X1 and X2 under different IDs.
            firmwareTypes.Add(new FirmwareType("X4", "XPort-01", "XPort", GetFtType("CobOS.XPort.XPortDevice")));
            firmwareTypes.Add(new FirmwareType("X5", "XPort-03", "XPort", GetFtType("CobOS.XPort.XPortExDevice")));
            // The loop below looks up X1 through X5 and XA by ID, so renaming, removing or moving
            // any of these six lines means changing that loop's array as well.
            firmwareTypes.Add(new FirmwareType("XA", "XPort-IAP", "XPort", GetFtType("CobOS.XPort.XPortExIAPDevice")));
            // The XPorts recover over the ColdFire "!DL" serial path, the FirmwareType defaults;
            // a DeviceType marks a type the recovery dialog offers.
            foreach (string id in new string[] { "X1", "X2", "X3", "X4", "X5", "XA" })
                firmwareTypes.GetFirmwareFromID(id).DeviceType = "ColdFire";
            // X# and T# are added after the loop and are not in its array, so they keep the
            // FirmwareType default DeviceType.
            firmwareTypes.Add(new FirmwareType("X#", "XPort.NET", "XPort", GetFtType("XNet.Device")));
            firmwareTypes.Add(new FirmwareType("T#", "XPress.NET", "XPress", GetFtType("XNet.Device")));

            // Wired products that use XPort Hardware
            firmwareTypes.Add(new FirmwareType("V2", "EVLETIX110", "EVLETIX", GetFtType("CobOS.XPort.XPortDevice")));

            //SLC Family (supported by [Secure Linx DLX])
            firmwareTypes.Add(new FirmwareType("SC", "SecureLinx Console Manager", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));
            firmwareTypes.Add(new FirmwareType("S1", "SLC01", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));
            firmwareTypes.Add(new FirmwareType("S2", "SLC02", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));
            firmwareTypes.Add(new FirmwareType("S3", "SLC04", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));
            firmwareTypes.Add(new FirmwareType("S4", "SLC08", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));
            firmwareTypes.Add(new FirmwareType("S5", "SLC16", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));
            firmwareTypes.Add(new FirmwareType("S6", "SLC32", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));
            firmwareTypes.Add(new FirmwareType("S7", "SLC48", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));

            // SLM Family (supported by [Secure Linx DLX])
            firmwareTypes.Add(new FirmwareType("M1", "SLM", "SecureLinx", GetFtType("SecureLinx.SecureLinxDevice")));


            // WiPort
            firmwareTypes.Add(new FirmwareType("W1", "WiPort", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));
            // Every WiPort-family entry except WA resolves to WiPortDevice; WA gets the separate
            // WiPortIAPDevice class.
            firmwareTypes.Add(new FirmwareType("W2", "WiBox", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));
            firmwareTypes.Add(new FirmwareType("W3", "WiPort 485", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));
            firmwareTypes.Add(new FirmwareType("W4", "WiPort", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));
            firmwareTypes.Add(new FirmwareType("W5", "WiBox", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));
            firmwareTypes.Add(new FirmwareType("W6", "WiPort BG", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));
            firmwareTypes.Add(new FirmwareType("W7", "WiBox BG", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));
            firmwareTypes.Add(new FirmwareType("WA", "WiPort-IAP", "Wireless", GetFtType("CobOS.XPort.WiPortIAPDevice")));
            firmwareTypes.Add(new FirmwareType("FX", "WiPort NR", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));

            // Server Appliance
            firmwareTypes.Add(new FirmwareType("D1", "SDS1100", "SDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("D2", "SDS2100", "SDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("D3", "SDS1101", "SDS", GetFtType("CobOS.Device")));
            firmwareTypes.Add(new FirmwareType("D4", "SDS2101", "SDS", GetFtType("CobOS.Device")));

            firmwareTypes.Add(new FirmwareType("V1", "VDS100", "VDS", GetFtType("CobOS.Device")));

            // HDL - Keri Systems Product
            firmwareTypes.Add(new FirmwareType("KR", "Keri Systems LAN-520", "LAN-520", GetFtType("CobOS.Device")));
            
            // XPress.AR, XPress I/O, EDS Support
            firmwareTypes.Add(new FirmwareType("A1", "XPort AR", "XPort", GetFtType("Evolution.XPort.XPortARDevice")));
            // The A-series entries name a class under Evolution rather than CobOS, so they are
            // resolved through a different sub-namespace of Lormerio.Platforms.
            firmwareTypes.Add(new FirmwareType("A2", "EDS4100", "EDS", GetFtType("Evolution.XPort.XPortARDevice")));
            firmwareTypes.Add(new FirmwareType("A3", "EDS32PR", "EDS", GetFtType("Evolution.XPort.XPortARDevice")));
            firmwareTypes.Add(new FirmwareType("A4", "EDS16PR", "EDS", GetFtType("Evolution.XPort.XPortARDevice")));
            firmwareTypes.Add(new FirmwareType("A5", "XPress I/O", "XPort", GetFtType("Evolution.XPort.XPortARDevice")));

            // IAP for Mitsubishi
            firmwareTypes.Add(new FirmwareType("N0", "Mitsubishi Projector", "Mitsubishi", GetFtType("CobOS.XPort.XPortExDevice")));
            // N0 and N1 share a display name and both use XPortExDevice, so they differ only in
            // ID.
            firmwareTypes.Add(new FirmwareType("N1", "Mitsubishi Projector", "Mitsubishi", GetFtType("CobOS.XPort.XPortExDevice")));

            // One Touch Wireless product that uses an XPort Hardware 
            firmwareTypes.Add(new FirmwareType("L1", "OneTouch", "Wireless", GetFtType("CobOS.XPort.WiPortDevice")));  // B and G devices
            // L1 and L2 are listed in the Wireless family with WiPortDevice, even though their
            // comment says they use XPort hardware.
            firmwareTypes.Add(new FirmwareType("L2", "OneTouch BG", "Wireless", GetFtType("CobOS.XPort.WiPortDevice"))); // B and G devices

        }

        /// <summary>
        /// Resolves a class name relative to the Lormerio.Platforms namespace, so "CobOS.Device"
        /// becomes "Lormerio.Platforms.CobOS.Device". A name that does not resolve never yields
        /// null: it falls back to the generic CobOS device class, so a misspelled entry silently
        /// gets generic behaviour instead of failing.
        /// </summary>
        private Type GetFtType(string str)
        {
            // t is declared outside the try so the finally block can still inspect it after an
            // exception.
            Type t = null;
            try
            {
                t = null;
                // Type.GetType with a namespace-qualified name and no assembly name looks only in
                // the calling assembly and mscorlib, and returns null when the type is not found
                // there.
                t = Type.GetType("Lormerio.Platforms." + str);
            }

            catch
            {
            }
            finally
            {
                // The finally block runs both after a normal lookup and after an exception
                // swallowed by the empty catch, so one null test covers a missing type and a
                // malformed name alike.
                if (t == null)
                {
                    // For example, GetFtType("XNet.Device") yields Lormerio.Platforms.XNet.Device
                    // if that class exists in this assembly, and CobOS.Device otherwise.
                    t = typeof(Lormerio.Platforms.CobOS.Device);
                }
            }


            // The returned Type is never null, so callers can use it without checking.
            return t;
        }
    }

}
