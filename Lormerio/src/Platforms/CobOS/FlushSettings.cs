/*
 * Holds three flags that say when data is cleared: when the unit opens a connection, when the
 * network opens one, and when a connection drops. Each flag is exposed as a property carrying
 * description, default and converter attributes for a property editor. Every setter also marks the
 * owning Device as modified through m_modified0.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Lormerio.Platforms.CobOS
{
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FlushSettings : GlobalizedObject, Lormerio.IO.Tunnel.IFlushSettings
	{
        #region Private Declarations

        /// <summary>
        /// Owning device, written by each setter, so it must not be null when any property is
        /// assigned.
        /// </summary>
        private Device m_device;
        /// <summary>
        /// Internal, so assembly code can load these flags directly, bypassing the setters and
        /// leaving m_modified0 unchanged.
        /// </summary>
        internal bool m_active;      // Clear with Initiative on
        internal bool m_passive;     // Clear with Passive on
        internal bool m_disconnect;  // Clear on Disconnect on

        #endregion

        #region Constructor

        public FlushSettings(Device device)
        {
            m_device = device;
        }

        #endregion

        public override string ToString()
        {
            return "";
        }

        #region Public Properties

        [Description("Clear with a connection that is initiated from the unit to the network.")]
        [DefaultValue(false)]
        [TypeConverter(typeof(XToolBoolConverter))]
        public bool OnActiveConnection
        {
            get
            {
                return m_active;
            }
            set
            {
                m_active = value;
                // Set even when the value does not change, so assigning false to an already false
                // flag still marks the device modified.
                m_device.m_modified0 = true;
            }
        }

        [Description("Clear with a connection that is initiated from the network to the unit.")]
        [DefaultValue(false)]
        [TypeConverter(typeof(XToolBoolConverter))]
        public bool OnPassiveConnection
        {
            get
            {
                return m_passive;
            }
            set
            {
                m_passive = value;
                // Marks the device modified on every assignment, as OnActiveConnection does.
                m_device.m_modified0 = true;
            }
        }

        [Description("Clear when the network connection to or from the unit is disconnected.")]
        [DefaultValue(false)]
        [TypeConverter(typeof(XToolBoolConverter))]
        public bool AtTimeOfDisconnect
        {
            get
            {
                return m_disconnect;
            }
            set
            {
                m_disconnect = value;
                m_device.m_modified0 = true;
            }
        }

        #endregion
    }
}
