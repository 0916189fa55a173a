/*
 * Adds a device type on top of XPortARDevice. It clears the web server and email trigger flags
 * once the base constructor has run, and it saves settings through SetConfigurationViaXML(false),
 * always reporting 0. xPico derives from it without overriding anything, so it behaves like this
 * type.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Lormerio.Platforms.Evolution.XPort;
using System.Windows.Forms;
using static Lormerio.Windows.Forms.XToolResource;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.ThreadX
{
    [ComVisible(false)]
    [Serializable]
    public class Device : XPortARDevice
    {
        
        #region C'tors
        public Device(IPAddress ipaddr, byte[] initdata, DeviceFinder finder)
        : base(ipaddr, initdata, finder)
        {
            m_webServerEnabled = false;
            m_emailTriggerAvailable = false;
        }
        
        #endregion

        #region Configuration
        public override int SetConfiguration()
        {
            SetConfigurationViaXML(false);
            return 0;
        }
        #endregion
    }

    class xPico : Device
    {
        public xPico(IPAddress ipaddr, byte[] initdata, DeviceFinder finder)
        : base(ipaddr, initdata, finder)
        {
        }
    }
}
