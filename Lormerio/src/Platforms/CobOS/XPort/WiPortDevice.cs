/*
 * Models a device's WLAN, configurable-pin and email-trigger settings for a property-grid editor,
 * and converts them to and from the device's binary configuration records. WiPortDevice extends
 * XPortDevice: GetConfiguration reads the base records and then two more records into fields,
 * property setters change those fields and raise per-record modified flags, and SetConfiguration
 * writes one pending record per call until none remain. Nested type converters read the edited
 * device's current state to narrow each dropdown, for example channels by country, encryption by
 * security mode and pin functions by what other pins already use. The country, security and
 * encryption setters keep snapshots of dependent values so that choosing the earlier value again
 * restores them.
 */
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

namespace Lormerio.Platforms.CobOS.XPort {
    #region WiPortDevice
    #region WiPortDevice class
    /// <summary></summary>
    [Serializable, System.Runtime.InteropServices.ComVisible(false)]
    public class WiPortDevice : XPortDevice, ICustomTypeDescriptor {
        #region private members
        private NetworkInterfaceEnum m_curNetInterface;		// Record 8
        /// <summary>
        /// These defaults last until LoadConfiguration8 overwrites them, and they match the
        /// DefaultValue attributes on PowerLevel, DataRate and AdHocNetworkChannel.
        /// </summary>
        private PowerLevelEnum m_powerLevel = PowerLevelEnum._17_dBm;
        private DataRateEnum m_dataRate = DataRateEnum._2_Mbps;
        private EnableDisable m_radioPowerManagement;
        private EnableDisable m_adHocNetworkCreation;
        private Country m_adHocCountry;
        private Channel m_adHocNetworkChannel = Channel._1;
        private SecurityEnum m_security;
        private AuthenticationEnum m_authentication;
        /// <summary>
        /// Changed by the Encryption setter and also written directly by the Security setter, which
        /// applies its own key-length limits; IsPropertyEnabled and SaveConfiguration8 read it.
        /// </summary>
        public EncryptionEnum m_encryption;
        private String m_networkName = "";
        private String m_adHocNetworkName = "";
        /// <summary>
        /// Holds the 57 characters read from record 8 with up to 7 more appended from record 9, see
        /// LoadConfiguration9 and SaveConfiguration9.
        /// </summary>
        private String m_passphrase = "";
        /// <summary>
        /// Pending-write flags for the two WLAN records. Every WLAN setter and
        /// EncryptionClass.EncryptionStr raise both, NumModifiedRecords counts them, and
        /// SetConfiguration clears each one after writing its record.
        /// </summary>
        private bool m_modified8 = false;
        private bool m_modified9 = false;
        /// <summary>
        /// Byte blocks this class does not interpret, kept between load and save so they are
        /// written back unchanged. Their sizes of 13, 114 and 87 must match the counts used by the
        /// Load and Save methods of records 3, 7 and 9.
        /// </summary>
        private byte[] m_rec3_112_124;				// Record 3
        private byte[] m_rec7_11_124;				// Record 7
        private byte[] m_rec9_39_125;				// Record 9
        /// <summary>
        /// Snapshot pairs. The first change of country or security in a series saves the dependent
        /// values here, choosing the original value again restores them, and a direct edit of a
        /// dependent property clears the matching flags so the snapshot no longer applies.
        /// </summary>
        private bool m_countryChanged = false;
        private Country m_origCountry;
        private bool m_channelChanged = false;
        private Channel m_origChannel;
        private bool m_securityChanged = false;
        private SecurityEnum m_origSecurity;
        private bool m_authenChanged = false;
        private AuthenticationEnum m_origAuthen;
        private bool m_encryptChanged = false;
        private EncryptionEnum m_origEncrypt;
        private bool m_encryptKeyChanged = false;
        private String m_origEncryptKey;
        /// <summary>
        /// Full key saved by the Encryption setter before it trims the key to 10 or 26 characters;
        /// empty when the last change did not trim anything.
        /// </summary>
        private String m_origKey;
        private ConfigPinCollection m_configPinCollection;

        /// <summary>
        /// Assigned only in LoadConfiguration9, so the Security and Encryption setters and
        /// SaveConfiguration9 need record 9 to have been loaded first.
        /// </summary>
        public EncryptionClass m_encryptClass;

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="ipaddr">IP address of the device.</param>
        /// <param name="initdata">Initialization data.</param>
        /// <param name="finder">Reference to the Device Finder.</param>
        public WiPortDevice(IPAddress ipaddr, byte[] initdata, DeviceFinder finder) : base(ipaddr, initdata, finder) {
            // m_triggerCollection is inherited; it is filled here with three WiPort triggers,
            // indices 0 to 2, matching the three mask bits that EmailTrigger.LoadConfiguration
            // decodes.
            m_triggerCollection = new EmailTriggerCollection();
            m_triggerCollection.Add(new EmailTrigger(this, 0));
            m_triggerCollection.Add(new EmailTrigger(this, 1));
            m_triggerCollection.Add(new EmailTrigger(this, 2));
            // Eleven pins, indices 0 to 10. LoadConfiguration7 and SaveConfiguration7 handle one
            // byte per pin in this order, so the count and order fix the start of the record 7
            // layout.
            m_configPinCollection = new ConfigPinCollection();
            m_configPinCollection.Add(new ConfigurablePin(this, 0));
            m_configPinCollection.Add(new ConfigurablePin(this, 1));
            m_configPinCollection.Add(new ConfigurablePin(this, 2));
            m_configPinCollection.Add(new ConfigurablePin(this, 3));
            m_configPinCollection.Add(new ConfigurablePin(this, 4));
            m_configPinCollection.Add(new ConfigurablePin(this, 5));
            m_configPinCollection.Add(new ConfigurablePin(this, 6));
            m_configPinCollection.Add(new ConfigurablePin(this, 7));
            m_configPinCollection.Add(new ConfigurablePin(this, 8));
            m_configPinCollection.Add(new ConfigurablePin(this, 9));
            m_configPinCollection.Add(new ConfigurablePin(this, 10));
            // Sized to the block lengths that the record 3, 7 and 9 load and save methods read and
            // write.
            m_rec3_112_124 = new Byte[13];
            m_rec7_11_124 = new Byte[114];
            m_rec9_39_125 = new Byte[87];
            m_230BaudAvailable = true;
            m_920BaudAvailable = true;
            // m_firmwareType is read only after the base constructor has run; these three firmware
            // IDs turn off email triggers and configurable pins.
            if ((m_firmwareType.ID == "W2")
                || (m_firmwareType.ID == "W5")
                || (m_firmwareType.ID == "W7")) {
                m_emailTriggerAvailable = false;
                m_configPinsAvailable = false;
            }
            // Every firmware ID other than FX and FY is marked wireless.
            if ((m_firmwareType.ID != "FX") && (m_firmwareType.ID != "FY")) {
                m_isWireless = true;
            }
            // Leaves a newly built device with no pending write for the two WLAN records.
            m_modified8 = false;
            m_modified9 = false;

        } // end WiPortDevice constructor
        #endregion constructors

        #region methods
        /// <summary>
        /// This function support Property Grid view override
        /// </summary>
        /// <param name="pd">PropertyDescriptor object to evaluate.</param>
        /// <returns>True if the PropertyDescriptor should be visible, false otherwise.</returns>
        public override bool IsPropertyVisible(PropertyDescriptor pd) {
            // Pin1 to Pin3 and UserIO are hidden here, as are PowerLevel and Passphrase, though
            // those two are still loaded and saved in record 8. Any other name falls through to
            // the base rule.
            if (pd.Name == "Pin1") {
                return false;
            }
            else if (pd.Name == "Pin2") {
                return false;
            }
            else if (pd.Name == "Pin3") {
                return false;
            }
            else if (pd.Name == "UserIO") {
                return false;
            }
            else if (pd.Name == "PowerLevel") {
                return false;
            }
            else if (pd.Name == "Passphrase") {
                return false;
            }
            return base.IsPropertyVisible(pd);
        } // end IsPropertyVisible

        /// <summary>
        /// Indication whether device is WiPort.
        /// </summary>
        /// <returns>Always true for WiPort devices.</returns>
        public override bool IsWiPort() {
            return true;
        } // end IsWiPort
        /// <summary>
        /// This function support Property Grid view override
        /// </summary>
        /// <param name="pd">PropertyDescriptor object to evaluate.</param>
        /// <returns>True if the PropertyDescriptor should be enable, false otherwise.</returns>
        public override bool IsPropertyEnabled(PropertyDescriptor pd) {
            // Passphrase is always read-only. Key, authentication and encryption are editable only
            // while encryption is not None, and the three ad hoc fields only while ad hoc creation
            // is not Disabled.
            if (pd.Name == "Passphrase") {
                return false;
            }
            else if ((pd.Name == "EncryptionKey") || (pd.Name == "Authentication") || (pd.Name == "Encryption")) {
                if (m_encryption == EncryptionEnum.None)
                    return false;
                else
                    return true;
            }
            else if ((pd.Name == "AdHocCountry") || (pd.Name == "AdHocNetworkChannel") || (pd.Name == "AdHocNetworkName")) {
                if (m_adHocNetworkCreation == EnableDisable.Disabled)
                    return false;
                else
                    return true;
            }
            return base.IsPropertyEnabled(pd);
        } // end IsPropertyEnabled

        /// <summary>
        /// This function support Property Grid view override
        /// </summary>
        /// <param name="pdc">PropertyDescriptorCollection object to reorder.</param>
        /// <returns>The reordered PropertyDescriptorCollection.</returns>
        public override PropertyDescriptorCollection reorderList(PropertyDescriptorCollection pdc) {
            // Removing and re-adding each listed descriptor moves it to the end, so these
            // properties follow all others in exactly this order; a name not present in the
            // collection is skipped.
            String[] props = new String[] {
                "CurrentNetworkInterface", "NetworkNameToSearch",
                "AdHocNetworkCreation", "AdHocNetworkName", "AdHocCountry", "AdHocNetworkChannel",
                "Security", "Authentication", "Encryption", "EncryptionKey",
                "DataRate", "RadioPowerManagement"
            };
            foreach (String str in props) {
                PropertyDescriptor pd = pdc.Find(str, true);
                if (pd != null) {
                    pdc.Remove(pd);
                    pdc.Add(pd);
                }
            }
            return pdc;		// the new list
        } // end reorderList
        #endregion methods

        #region properties
        #region network configuration properties
        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Indicates whether the device communicates over the network using WLAN or Ethernet.")]
        [DefaultValue(NetworkInterfaceEnum.Ethernet)]
        [TypeConverter(typeof(WiPortDevice.NetworkInterfaceEnumTypeConverter))]
        public NetworkInterfaceEnum CurrentNetworkInterface { // (1 byte)  Record 8
            get {
                return m_curNetInterface;
            }
            set {
                // Every WLAN setter raises both flags, so a single edit queues writes of both
                // records, taken one per SetConfiguration call.
                m_curNetInterface = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Power Level.")]
        [DefaultValue(PowerLevelEnum._17_dBm)]
        [TypeConverter(typeof(ReplaceUnderlineEnumTypeConverter))]
        public PowerLevelEnum PowerLevel { // (4 LSB bit of 1 byte)  Record 8
            get {
                return m_powerLevel;
            }
            set {
                m_powerLevel = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Data Rate.")]
        [DefaultValue(DataRateEnum._2_Mbps)]
        [TypeConverter(typeof(WiPortDevice.DataRateTypeConverter))]
        public DataRateEnum DataRate { // (4 MSB bit of 1 byte)  Record 8
            get {
                return m_dataRate;
            }
            set {
                m_dataRate = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Radio Power Management.")]
        [DefaultValue(EnableDisable.Enabled)]
        public EnableDisable RadioPowerManagement { // (1 bit of 1 byte)  Record 8
            get {
                return m_radioPowerManagement;
            }
            set {
                m_radioPowerManagement = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Ad Hoc Network Creation.")]
        [DefaultValue(EnableDisable.Disabled)]
        public EnableDisable AdHocNetworkCreation { // (1 bit of 1 byte)  Record 8
            get {
                return m_adHocNetworkCreation;
            }
            set {
                m_adHocNetworkCreation = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Ad Hoc Country.")]
        [DefaultValue(Country.United_States)]
        [TypeConverter(typeof(ReplaceUnderlineEnumTypeConverter))]
        public Country AdHocCountry { // (3 bits of 1 byte)  Record 8
            get {
                return m_adHocCountry;
            }
            set {
                // Revert path: while a country change is pending, choosing the original country
                // again restores the channel saved at the first change and drops the snapshot.
                // Example: Japan with channel 14 changed to United_States saves Japan and 14 and
                // forces channel 1; choosing Japan again brings back 14.
                if (m_countryChanged && (m_origCountry == value)) {
                    if (m_channelChanged) {
                        m_adHocNetworkChannel = m_origChannel;
                        m_countryChanged = false;
                        m_channelChanged = false;
                    }
                }
                else {
                    // Only the first change in a series takes the snapshot. Example: Japan with
                    // channel 14, then France (channel forced to 10), then United_States (10 is
                    // kept), then Japan restores 14, the value from before the first change.
                    if (!m_countryChanged) {
                        m_origCountry = m_adHocCountry;
                        m_origChannel = m_adHocNetworkChannel;
                        m_countryChanged = true;
                        m_channelChanged = true;
                    }
                    // Make sure channel value is valid for the new country value.
                    if (value == Country.United_States) {
                        // The channel is kept when it lies in the new country's range, the same
                        // ranges ChannelTypeConverter offers, and otherwise reset to the lowest
                        // channel of that range.
                        switch (m_adHocNetworkChannel) {
                        case Channel._1:
                        case Channel._2:
                        case Channel._3:
                        case Channel._4:
                        case Channel._5:
                        case Channel._6:
                        case Channel._7:
                        case Channel._8:
                        case Channel._9:
                        case Channel._10:
                        case Channel._11:
                            break;
                        default:
                            m_adHocNetworkChannel = Channel._1;
                            break;
                        }
                    }
                    else if (value == Country.France) {
                        switch (m_adHocNetworkChannel) {
                        case Channel._10:
                        case Channel._11:
                        case Channel._12:
                        case Channel._13:
                            break;
                        default:
                            m_adHocNetworkChannel = Channel._10;
                            break;
                        }
                    }
                    else if (value == Country.Japan) {
                        switch (m_adHocNetworkChannel) {
                        case Channel._1:
                        case Channel._2:
                        case Channel._3:
                        case Channel._4:
                        case Channel._5:
                        case Channel._6:
                        case Channel._7:
                        case Channel._8:
                        case Channel._9:
                        case Channel._10:
                        case Channel._11:
                        case Channel._12:
                        case Channel._13:
                        case Channel._14:
                            break;
                        default:
                            m_adHocNetworkChannel = Channel._1;
                            break;
                        }
                    }
                    else {
                        // Any other country allows channels 1 to 13.
                        switch (m_adHocNetworkChannel) {
                        case Channel._1:
                        case Channel._2:
                        case Channel._3:
                        case Channel._4:
                        case Channel._5:
                        case Channel._6:
                        case Channel._7:
                        case Channel._8:
                        case Channel._9:
                        case Channel._10:
                        case Channel._11:
                        case Channel._12:
                        case Channel._13:
                            break;
                        default:
                            m_adHocNetworkChannel = Channel._1;
                            break;
                        }
                    }
                }
                // The country is stored on both paths, including the revert path.
                m_adHocCountry = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Ad Hoc Network Channel.")]
        [DefaultValue(Channel._1)]
        [TypeConverter(typeof(WiPortDevice.ChannelTypeConverter))]
        public Channel AdHocNetworkChannel { // (4 bits of 1 byte)  Record 8
            get {
                return m_adHocNetworkChannel;
            }
            set {
                // A direct channel choice clears the country snapshot, so choosing the earlier
                // country later no longer overwrites this channel.
                m_adHocNetworkChannel = value;
                m_countryChanged = false;
                m_channelChanged = false;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Security.")]
        [DefaultValue(SecurityEnum.None)]
        public SecurityEnum Security { // (2 bits of 1 byte)  Record 8
            get {
                return m_security;
            }
            set {
                // Revert path: choosing again the security value held before the first change
                // restores authentication, encryption and key from the snapshot. None is excluded,
                // so choosing None always goes through the reset branch below.
                if (m_securityChanged && (m_origSecurity == value) && (value != SecurityEnum.None)) {
                    if (m_authenChanged) {
                        m_authentication = m_origAuthen;
                        m_securityChanged = false;
                        m_authenChanged = false;
                    }
                    if (m_encryptChanged) {
                        m_encryption = m_origEncrypt;
                        m_securityChanged = false;
                        m_encryptChanged = false;
                    }
                    if (m_encryptKeyChanged) {
                        m_encryptClass.EncryptionStr = m_origEncryptKey;
                        m_securityChanged = false;
                        m_encryptKeyChanged = false;
                    }
                }
                else {
                    // The first change in a series snapshots security, authentication, encryption
                    // and the key; later changes in the same series keep that snapshot.
                    if (!m_securityChanged) {
                        m_origSecurity = m_security;
                        m_origAuthen = m_authentication;
                        m_origEncrypt = m_encryption;
                        m_origEncryptKey = m_encryptClass.EncryptionStr;
                        m_securityChanged = true;
                        m_authenChanged = true;
                        m_encryptChanged = true;
                        m_encryptKeyChanged = true;
                    }
                    // Authentication goes back to None on every change of security mode outside
                    // the revert path.
                    m_authentication = AuthenticationEnum.None;
                    // Switching to WEP keeps 64-bit encryption if it is already chosen and
                    // otherwise selects 128-bit, then trims the key to 10 or 26 characters.
                    // Example: encryption None with a 30-character key becomes 128-bit with the
                    // first 26 characters, the full 30 being kept in the snapshot.
                    if (value == SecurityEnum.WEP) {
                        if (m_encryption != EncryptionEnum._64_Bits) {
                            m_encryption = EncryptionEnum._128_Bits;
                            if (m_encryptClass.EncryptionStr.Length > 26) {
                                // Overwrites the snapshot key with the current untrimmed key so a
                                // later revert brings it back in full.
                                m_origEncryptKey = m_encryptClass.EncryptionStr;
                                m_encryptKeyChanged = true;
                                m_encryptClass.EncryptionStr = m_encryptClass.EncryptionStr.Substring(0, 26);
                            }
                        }
                        else {
                            if (m_encryptClass.EncryptionStr.Length > 10) {
                                m_origEncryptKey = m_encryptClass.EncryptionStr;
                                m_encryptKeyChanged = true;
                                m_encryptClass.EncryptionStr = m_encryptClass.EncryptionStr.Substring(0, 10);
                            }
                        }
                    }
                    else {
                        // Any non-WEP mode has no encryption, which matches the single None choice
                        // EncryptionTypeConverter offers outside WEP.
                        m_encryption = EncryptionEnum.None;
                    }
                }
                m_security = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Authentication.")]
        [DefaultValue(AuthenticationEnum.None)]
        [TypeConverter(typeof(WiPortDevice.AuthenticationTypeConverter))]
        public AuthenticationEnum Authentication { // (3 bits of 1 byte)  Record 8
            get {
                return m_authentication;
            }
            set {
                // An explicit authentication choice clears the security snapshot flag, so choosing
                // the earlier security value later does not replace this choice.
                m_securityChanged = false;
                m_authenChanged = false;
                m_authentication = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Encryption.")]
        [DefaultValue(EncryptionEnum.None)]
        [TypeConverter(typeof(WiPortDevice.EncryptionTypeConverter))]
        public EncryptionEnum Encryption { // (3 bits of 1 byte)  Record 8
            get {
                return m_encryption;
            }
            set {
                // 64-bit keeps at most 10 key characters and stores the full key in m_origKey so a
                // later switch to 128-bit can restore it. Example: a 30-character key becomes 10
                // characters with all 30 saved.
                if (value == EncryptionEnum._64_Bits) {
                    if (m_encryptClass.EncryptionStr.Length > 10) {
                        m_origKey = m_encryptClass.EncryptionStr;
                        m_encryptClass.EncryptionStr = m_encryptClass.EncryptionStr.Substring(0, 10);
                    }
                    else {
                        m_origKey = "";
                    }
                }
                else if (value == EncryptionEnum._128_Bits) {
                    // If the original passphrase was truncated, reset if back.
                    if ((m_origKey != null) && (m_origKey.Length > 0)) {
                        m_encryptClass.EncryptionStr = m_origKey;
                    }
                    if (m_encryptClass.EncryptionStr.Length > 26) {
                        m_origKey = m_encryptClass.EncryptionStr;
                        m_encryptClass.EncryptionStr = m_encryptClass.EncryptionStr.Substring(0, 26);
                    }
                    else {
                        m_origKey = "";
                    }
                }
                // Values other than the two bit widths, such as None, leave the key and m_origKey
                // as they were.
                m_encryption = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Network name to search for.")]
        public String NetworkNameToSearch {  // ASCII encoded (33 bytes)  Record 8
            get {
                return m_networkName;
            }
            set {
                ValidateStringLength(value, 34);
                m_networkName = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Ad Hoc network creation name.")]
        public String AdHocNetworkName {  // ASCII encoded (33 bytes)  Record 8
            get {
                return m_adHocNetworkName;
            }
            set {
                ValidateStringLength(value, 34);
                m_adHocNetworkName = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Passphrase.")]
        [DefaultValue("")]
        public String Passphrase {  // ASCII encoded (65 bytes)  Record 8,9
            get {
                return m_passphrase;
            }
            set {
                // The passphrase is split across records, 57 characters in record 8 and any
                // remainder of up to 7 in record 9, which is why both records are flagged.
                ValidateStringLength(value, 65);
                m_passphrase = value;
                m_modified8 = true;
                m_modified9 = true;
            }
        }

        /// <summary></summary>
        [Category("5. WLAN Configurable Items")]
        [Description("Encryption key.")]
        [Editor(typeof(PasswordTextboxEditor), typeof(UITypeEditor))]
        public EncryptionClass EncryptionKey {  // ASCII encoded (33 bytes)  Record 9
            // Returns the shared EncryptionClass instance. There is no setter, so edits go through
            // EncryptionStr, which flags the device itself; LoadConfiguration9 replaces the
            // instance each time it runs.
            get {
                return m_encryptClass;
            }
        }

        /// <summary></summary>
        [Category("4. OEM Configurable Pins")]
        [Description("Configurable Pins.")]
        [MergableProperty(false)]
        [Editor(typeof(EnhancedCollectionEditor), typeof(UITypeEditor))]
        public ConfigPinCollection ConfigurablePins {
            // The collection itself is fixed after construction; pins are edited in place through
            // the collection editor.
            get {
                return m_configPinCollection;
            }
        }
        #endregion network configuration properties
        #endregion properties

        #region ConfigurablePin class
        /// <summary></summary>
        [Serializable, System.Runtime.InteropServices.ComVisible(false)]
        public class ConfigurablePin : GlobalizedObject {
            /// <summary>
            /// Back-reference used to raise the owning device's modified flags and, in the type
            /// converters, to reach the device's full pin collection.
            /// </summary>
            public WiPortDevice m_device;
            private int m_index;

            internal ConfigPinFunctionEnum m_configPinFunction;
            internal ConfigPinDirectionEnum m_configPinDirection;
            internal ConfigPinActiveLevelEnum m_configPinActiveLevel;

            /// <summary></summary>
            public ConfigurablePin(WiPortDevice device, int index) {
                // New pins start as GPIO inputs with a high active level, the same values their
                // DefaultValue attributes declare.
                m_device = device;
                m_index = index;
                m_configPinFunction = ConfigPinFunctionEnum.GPIO;
                m_configPinDirection = ConfigPinDirectionEnum.Input;
                m_configPinActiveLevel = ConfigPinActiveLevelEnum.High;
            }

            /// <summary></summary>
            public override bool IsPropertyVisible(PropertyDescriptor pd) {
                return true;
            }
            /// <summary></summary>
            public override bool IsPropertyEnabled(PropertyDescriptor pd) {
                // Direction applies only to GPIO, so any other function disables it in the grid.
                if (pd.Name == "ConfigPinDirection") {
                    if (m_configPinFunction == ConfigPinFunctionEnum.GPIO)
                        return true;
                    else
                        return false;
                }
                return base.IsPropertyEnabled(pd);
            }
            /// <summary></summary>
            public override PropertyDescriptorCollection reorderList(PropertyDescriptorCollection pdc) {
                // Moves these three descriptors to the end of the list in this order, the same
                // approach as the device's reorderList.
                String[] props = new String[] {
                    "ConfigPinFunction", "ConfigPinDirection", "ConfigPinActiveLevel"
                };
                foreach (String str in props) {
                    PropertyDescriptor pd = pdc.Find(str, true);
                    if (pd != null) {
                        pdc.Remove(pd);
                        pdc.Add(pd);
                    }
                }
                return pdc;		// the new list
            }

            /// <summary></summary>
            public override String ToString() {
                // Label the collection editor lists for this pin, for example "Configurable Pin
                // 3".
                return "Configurable Pin " + m_index;
            }

            /// <summary></summary>
            [Category("Current Settings")]
            [Description("Direction.")]
            [DefaultValue(ConfigPinDirectionEnum.Input)]
            [TypeConverter(typeof(WiPortDevice.ConfigPinDirectionTypeConverter))]
            public ConfigPinDirectionEnum ConfigPinDirection {
                get {
                    Attribute[] attrs = new Attribute[] {
                        new BrowsableAttribute(true)
                    };
                    GetProperties(attrs);
                    return m_configPinDirection;
                }
                set {
                    m_configPinDirection = value;
                    // Pin edits raise the device's m_modified7 flag, tied to the pin bytes
                    // SaveConfiguration7 writes, together with m_collectionModified.
                    m_device.m_modified7 = true;
                    m_device.m_collectionModified = true;
                }
            }

            /// <summary></summary>
            [Category("Current Settings")]
            [Description("Active Level.")]
            [DefaultValue(ConfigPinActiveLevelEnum.High)]
            public ConfigPinActiveLevelEnum ConfigPinActiveLevel {
                get {
                    return m_configPinActiveLevel;
                }
                set {
                    m_configPinActiveLevel = value;
                    m_device.m_modified7 = true;
                    m_device.m_collectionModified = true;
                }
            }

            /// <summary></summary>
            [Category("Current Settings")]
            [Description("Function.")]
            [DefaultValue(ConfigPinFunctionEnum.GPIO)]
            [TypeConverter(typeof(WiPortDevice.ConfigPinFuncTypeConverter))]
            public ConfigPinFunctionEnum ConfigPinFunction {
                get {
                    return m_configPinFunction;
                }
                set {
                    m_configPinFunction = value;
                    m_device.m_modified7 = true;
                    m_device.m_collectionModified = true;
                }
            }
        }
        #endregion ConfigurablePin class

        #region ConfigPinCollection class
        /// <summary></summary>
        [Serializable, System.Runtime.InteropServices.ComVisible(false)]
        public class ConfigPinCollection : ReadOnlyCollectionBase {
            /// <summary></summary>
            public ConfigurablePin this[int index] {
                get {
                    // Casts back from the untyped inner list; Add accepts only ConfigurablePin, so
                    // every item added through it casts cleanly.
                    return (ConfigurablePin)InnerList[index];
                }
            }
            /// <summary></summary>
            public void Add(ConfigurablePin item) {
                // The only way to fill the collection, because ReadOnlyCollectionBase has no
                // public add.
                InnerList.Add(item);
            }
        }
        #endregion ConfigPinCollection class

        #region EmailTrigger class
        /// <summary></summary>
        public class EmailTrigger : Lormerio.Platforms.CobOS.XPort.EmailTrigger {
            #region members
            internal EnableDisable m_serialTriggerInput;
            internal Channel m_channelSelect;
            internal SizeOfDataEnum m_sizeOfData;
            internal String m_matchData;
            /// <summary>
            /// Match data saved when SizeOfData trims it to one byte; empty when nothing is held
            /// for restore.
            /// </summary>
            internal String m_origData = "";
            #endregion members

            /// <summary></summary>
            public EmailTrigger(XPortDevice device, int index) : base(device, index) {
                // Defaults match the DefaultValue attributes of the trigger properties.
                m_serialTriggerInput = EnableDisable.Enabled;
                m_channelSelect = Channel._1;
                m_sizeOfData = SizeOfDataEnum.Two_Bytes;
                m_matchData = "";
            }

            /// <summary>
            /// Indication whether device is WiPort.
            /// </summary>
            /// <returns>Always true for WiPort devices.</returns>
            public override bool IsWiPort() {
                return true;
            } // end IsWiPort
            /// <summary></summary>
            public override bool IsPropertyVisible(PropertyDescriptor pd) {
                // The base SerialCompare1 and SerialCompare2 properties are hidden for this
                // trigger type.
                if (pd.Name == "SerialCompare1") {
                    return false;
                }
                else if (pd.Name == "SerialCompare2") {
                    return false;
                }
                return base.IsPropertyVisible(pd);
            }

            /// <summary></summary>
            public override bool IsPropertyEnabled(PropertyDescriptor pd) {
                // With the serial trigger input disabled, its channel, size and match data are
                // greyed out; other names use the base rule.
                if (m_serialTriggerInput == EnableDisable.Disabled) {
                    if (pd.Name == "ChannelSelect") {
                        return false;
                    }
                    else if (pd.Name == "SizeOfData") {
                        return false;
                    }
                    else if (pd.Name == "MatchData") {
                        return false;
                    }
                }
                return base.IsPropertyEnabled(pd);
            }

            /// <summary></summary>
            public override PropertyDescriptorCollection reorderList(PropertyDescriptorCollection pdc) {
                // Moves these descriptors to the end in this order; names not in the collection,
                // such as hidden ones, are skipped by the null check.
                String[] props = new String[] {
                    "Pin1", "Pin2", "Pin3",
                    "SerialTriggerInput", "ChannelSelect", "SizeOfData",
                    "MatchData",  "Message", "Priority",
                    "MinimumNotificationInterval", "RenotificationInterval"
                };
                foreach (String str in props) {
                    PropertyDescriptor pd = pdc.Find(str, true);
                    if (pd != null) {
                        pdc.Remove(pd);
                        pdc.Add(pd);
                    }
                }
                return pdc;		// the new list
            }
            #region properties
            /// <summary></summary>
            [Category("Conditions")]
            [Description("Sertial Trigger Input.")]
            [DefaultValue(EnableDisable.Enabled)]
            public EnableDisable SerialTriggerInput {
                get {
                    return m_serialTriggerInput;
                }
                set {
                    m_serialTriggerInput = value;
                    // Trigger edits raise the device's m_modified6 flag and m_collectionModified.
                    m_device.m_modified6 = true;
                    m_device.m_collectionModified = true;
                }
            }

            /// <summary></summary>
            [Category("Conditions")]
            [Description("Channel Select.")]
            [DefaultValue(Channel._1)]
            [TypeConverter(typeof(WiPortDevice.EmailTrigger.ChannelSelectTypeConverter))]
            public Channel ChannelSelect {
                get {
                    return m_channelSelect;
                }
                set {
                    m_channelSelect = value;
                    m_device.m_modified6 = true;
                    m_device.m_collectionModified = true;
                }
            }

            /// <summary></summary>
            [Category("Conditions")]
            [Description("Size of Data in bytes.")]
            [DefaultValue(SizeOfDataEnum.Two_Bytes)]
            [TypeConverter(typeof(ReplaceUnderlineEnumTypeConverter))]
            public SizeOfDataEnum SizeOfData {
                get {
                    return m_sizeOfData;
                }
                set {
                    // Example: with "1A2B", switching to One_Byte saves "1A2B" and keeps "1A"; any
                    // later size change, including to One_Byte with short data, restores "1A2B" if
                    // an original is held.
                    if ((value == SizeOfDataEnum.One_Byte) && (m_matchData.Length > 2)) {
                        m_origData = m_matchData;
                        m_matchData = m_matchData.Substring(0, 2);
                    }
                    else if (m_origData.Length > 0) {
                        m_matchData = m_origData;
                        m_origData = "";
                    }
                    m_sizeOfData = value;
                    m_device.m_modified6 = true;
                    m_device.m_collectionModified = true;
                }
            }

            /// <summary></summary>
            [Category("Conditions")]
            [Description("Match Data.")]
            [DefaultValue("")]
            public String MatchData {
                get {
                    return m_matchData;
                }
                set {
                    // The length limit passed depends on the current size, 3 for one byte and 5
                    // for two; the text is then checked as hex and upper-cased so it matches the
                    // X2 format LoadConfiguration produces.
                    if (m_sizeOfData == SizeOfDataEnum.One_Byte) {
                        m_device.ValidateStringLength(value, 3);
                    }
                    else {
                        m_device.ValidateStringLength(value, 5);
                    }
                    m_device.ValidateHexValues(value);
                    value = value.ToUpper();
                    // A new entry drops any held original, so a later size change cannot bring
                    // back older data.
                    m_origData = "";
                    m_matchData = value;
                    m_device.m_modified6 = true;
                    m_device.m_collectionModified = true;
                }
            }
            #endregion properties
            #region methods
            /// <summary></summary>
            public override void LoadConfiguration(Stream stream) {
                BinaryReader reader = new BinaryReader(stream);
                // Record layout read in order: enable mask, active mask, serial trigger byte, two
                // match bytes, a 24-character message, priority byte, then two 16-bit intervals.
                // SaveConfiguration writes the same order, so both must change together.
                byte enableMask = reader.ReadByte();				// Byte 1
                byte activeMask = reader.ReadByte();				// Byte 2
                // Bits 0 to 3 give the input state, bits 4 and 5 the channel minus one, bits 6 and
                // 7 the size. Example: 0x50 has a zero low nibble (enum value 1), channel (1)+1 =
                // 2, and size bits 1, giving enum value 1; size bits of 0 give enum value 2.
                byte serialTriggerByte = reader.ReadByte();		// Byte 3
                byte tmpByte = (byte)(serialTriggerByte & 0x0f);
                m_serialTriggerInput = (EnableDisable)((tmpByte == 0) ? 1 : 0);
                tmpByte = (byte)(((serialTriggerByte >> 4) & 0x03) + 1);
                m_channelSelect = (Channel)tmpByte;
                tmpByte = (byte)((serialTriggerByte >> 6) & 0x03);
                m_sizeOfData = (SizeOfDataEnum)(tmpByte == 0 ? 2 : 1);
                // The first match byte is the high one. Example: bytes 0x1A and 0x2B give "1A"
                // with one-byte size or "1A2B" with two.
                byte highByteMLDP = reader.ReadByte();	// Byte 4 MustMatch2
                byte lowByteMLDP = reader.ReadByte();	// Byte 5 MustMatch1
                if (m_sizeOfData == SizeOfDataEnum.One_Byte) {
                    m_matchData = highByteMLDP.ToString("X2");
                }
                else {
                    m_matchData = highByteMLDP.ToString("X2") + lowByteMLDP.ToString("X2");
                }
                m_message = m_device.ReadString(stream, 24);
                byte priority = reader.ReadByte();				// Byte 6
                // Only 1 reads as High; any other byte value reads as Low.
                if (priority == 1) {
                    m_priority = EmailTriggerPriority.High;
                }
                else {
                    m_priority = EmailTriggerPriority.Low;
                }
                // BinaryReader reads these 16-bit values little-endian, and SaveConfiguration's
                // BinaryWriter writes them the same way.
                m_minNotificationInterval = reader.ReadUInt16();		// Bytes 7 & 8
                m_renotificationInterval = reader.ReadUInt16();		// Bytes 9 & 10
                // Bit ii of each mask belongs to condition ii: both bits set is Active, only the
                // enable bit is Inactive, and anything else, including an active bit alone, is
                // None.
                for (int ii = 0; ii < 3; ii++) {
                    byte mask = (byte)(1 << ii);
                    if (((enableMask & mask) != 0) && ((activeMask & mask) != 0)) {
                        m_conditions[ii] = EmailTriggerCondition.Active;
                    }
                    else if ((enableMask & mask) != 0) {
                        m_conditions[ii] = EmailTriggerCondition.Inactive;
                    }
                    else {
                        m_conditions[ii] = EmailTriggerCondition.None;
                    }
                }
            } // end LoadConfiguration

            /// <summary></summary>
            public override void SaveConfiguration(Stream stream) {
                BinaryWriter writer = new BinaryWriter(stream);
                byte enableMask = 0;
                byte activeMask = 0;
                byte serialTriggerByte = 0;
                byte highByteMLDP = 0;
                byte lowByteMLDP = 0;
                byte tmpByte = 0;
                String highHex;
                // Inverse of the loader's mask decoding: Active sets both bits, Inactive only the
                // enable bit, and None neither, condition ii using bit ii.
                for (int ii = 0; ii < 3; ii++) {
                    byte mask = (byte)(1 << ii);
                    switch (m_conditions[ii]) {
                    case EmailTriggerCondition.Active:
                        enableMask |= mask;
                        activeMask |= mask;
                        break;
                    case EmailTriggerCondition.Inactive:
                        enableMask |= mask;
                        activeMask &= (byte)~mask;
                        break;
                    case EmailTriggerCondition.None:
                    default:
                        enableMask &= (byte)~mask;
                        activeMask &= (byte)~mask;
                        break;
                    }
                }
                // Packs the size (0 for two bytes and 1 for one, as the loader reads it) into bits
                // 6-7 and the channel into bits 4-5; disabled is written as 3 in the low bits, and
                // any non-zero value there is read back as disabled.
                byte sizeBits = (byte)((m_sizeOfData == SizeOfDataEnum.Two_Bytes ? 0 : 1) << 6);
                // The channel is stored minus one, the inverse of the loader's plus one; channel 2
                // becomes 1 << 4 = 0x10.
                tmpByte = (byte)((byte)m_channelSelect - 1);
                tmpByte <<= 4;
                byte serialTriggerBits = (byte)((m_serialTriggerInput == EnableDisable.Disabled) ? 3 : 0);
                serialTriggerByte = (byte)(sizeBits | tmpByte | serialTriggerBits);
                // Short match data is padded on the right with zeros to four hex digits: "1A"
                // becomes "1A00", giving bytes 0x1A and 0x00, and empty data writes two zero
                // bytes.
                String paddedMatchData = m_matchData.PadRight(4, '0');
                highHex = paddedMatchData.Substring(0, 2);
                String lowHex = paddedMatchData.Substring(2, 2);
                highByteMLDP = System.Convert.ToByte(highHex, 16);
                lowByteMLDP = System.Convert.ToByte(lowHex, 16);
                writer.Write(enableMask);
                writer.Write(activeMask);
                writer.Write(serialTriggerByte);
                writer.Write(highByteMLDP);
                writer.Write(lowByteMLDP);

                // The message is written as 24 characters through the device's WriteString,
                // mirroring the ReadString call in LoadConfiguration.
                m_device.WriteString(stream, m_message, 24);

                // Priority is written as its enum value, while the loader reads only 1 as High.
                writer.Write((byte)m_priority);
                writer.Write(m_minNotificationInterval);
                writer.Write(m_renotificationInterval);
            } // end SaveConfiguration

            /// <summary></summary>
            public class ChannelSelectTypeConverter : ReplaceUnderlineEnumTypeConverter {
                /// <summary></summary>
                public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                    // Offers only the names of values 1 and 2 of the property's enum type.
                    String[] values = new String[2];
                    values[0] = System.Enum.GetName(context.PropertyDescriptor.PropertyType, 1);
                    values[1] = System.Enum.GetName(context.PropertyDescriptor.PropertyType, 2);
                    return new StandardValuesCollection(values);
                }
            }
            #endregion methods
        }
        #endregion EmailTrigger class

        #region WiPortTypeConverter class
        /// <summary></summary>
        public class WiPortTypeConverter : TypeConverter {
            /// <summary></summary>
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
                // Supported and exclusive standard values make the grid show a dropdown limited to
                // the list a derived converter returns.
                return true;
            }
            /// <summary></summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
                return true;
            }
            /// <summary></summary>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
                if (sourceType == typeof(String)) {
                    return true;
                }
                return true;
            }
        }
        #endregion WiPortTypeConverter class

        #region NetworkInterfaceEnumTypeConverter
        /// <summary></summary>
        public class NetworkInterfaceEnumTypeConverter : ReplaceUnderlineEnumTypeConverter {
            /// <summary></summary>
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                String[] values;
                Device device;
                // With several devices selected the first one decides the list; an empty selection
                // gets every enum name.
                if (context.Instance is Array) {
                    Array instArray = (Array)context.Instance;
                    if (instArray.Length <= 0) {
                        return new StandardValuesCollection(System.Enum.GetNames(typeof(NetworkInterfaceEnum)));
                    }
                    device = (Device)instArray.GetValue(0);
                }
                else {
                    device = (Device)context.Instance;
                }
                // A device without wired support is offered only WLAN.
                if (device.m_wiredAvailable)
                    values = System.Enum.GetNames(typeof(NetworkInterfaceEnum));
                else
                    values = new String[] {
					NetworkInterfaceEnum.WLAN.ToString()
				};
                return new StandardValuesCollection(values);
            }
        }
        #endregion NetworkInterfaceEnumTypeConverter

        #region DataRateTypeConverter class
        /// <summary></summary>
        public class DataRateTypeConverter : ReplaceUnderlineEnumTypeConverter {
            internal override String[] populateStringPairList(ITypeDescriptorContext context) {
                String tmpStr;
                String[] names;
                // The display names are built once and cached in m_stringPairList, each pair
                // linking display text to the enum name; later calls reuse the cached list.
                if (m_stringPairList.Count == 0) {
                    names = Enum.GetNames(context.PropertyDescriptor.PropertyType);
                    for (int ii = 0; ii < names.Length; ++ii) {
                        // The "_and_" and "_pnt_" patterns are replaced before single underscores,
                        // whose replacement would otherwise break them up first.
                        tmpStr = replaceUnderlines(names[ii], "_and_", ", ");
                        tmpStr = replaceUnderlines(tmpStr, "_pnt_", ".");
                        tmpStr = replaceUnderlines(tmpStr, "_", " ");
                        m_stringPairList.Add(new StringPair(tmpStr, names[ii]));
                        names[ii] = tmpStr;
                    }
                }
                else {
                    names = m_stringPairList.GetNewStrList();
                }
                return names;
            }
        }
        #endregion DataRateTypeConverter class

        #region EncryptionTypeConverter class
        /// <summary></summary>
        public class EncryptionTypeConverter : ReplaceUnderlineEnumTypeConverter {
            /// <summary></summary>
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                String[] values;
                WiPortDevice device;
                // Same selection rule as the other converters: the first selected device decides,
                // and an empty selection gets every name.
                if (context.Instance is Array) {
                    Array instArray = (Array)context.Instance;
                    if (instArray.Length <= 0) {
                        return new StandardValuesCollection(System.Enum.GetNames(typeof(EncryptionEnum)));
                    }
                    device = (WiPortDevice)instArray.GetValue(0);
                }
                else {
                    device = (WiPortDevice)context.Instance;
                }
                // WEP offers the two bit widths; every other mode offers only None, matching what
                // the Security setter stores.
                if (device.m_security == SecurityEnum.WEP) {
                    values = new String[] {
						EncryptionEnum._64_Bits.ToString(),
						EncryptionEnum._128_Bits.ToString()
					};
                }
                else {
                    values = new String[] {
						EncryptionEnum.None.ToString()
					};
                }
                return new StandardValuesCollection(values);	// Be sure to keep this compatible with the WEP stuff.
            }
        }
        #endregion EncryptionTypeConverter class

        #region AuthenticationTypeConverter class
        /// <summary></summary>
        public class AuthenticationTypeConverter : WiPortTypeConverter {
            /// <summary></summary>
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                String[] values;
                WiPortDevice device;
                if (context.Instance is Array) {
                    Array instArray = (Array)context.Instance;
                    if (instArray.Length <= 0) {
                        return new StandardValuesCollection(System.Enum.GetNames(typeof(AuthenticationEnum)));
                    }
                    device = (WiPortDevice)instArray.GetValue(0);
                }
                else {
                    device = (WiPortDevice)context.Instance;
                }
                // WEP offers None and Shared authentication; every other mode offers only None,
                // which the Security setter sets on each mode change.
                if (device.m_security == SecurityEnum.WEP) {
                    values = new String[] {
						AuthenticationEnum.None.ToString(),
						AuthenticationEnum.Shared.ToString()
					};
                }
                else {
                    values = new String[] {
						AuthenticationEnum.None.ToString()
					};
                }
                return new StandardValuesCollection(values);	// Be sure to keep this compatible with the WEP stuff.
            }

            /// <summary></summary>
            public override Object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object val) {
                // Parses the chosen text as an AuthenticationEnum name; Enum.Parse is
                // case-sensitive here and throws for text that names no member.
                return System.Enum.Parse(typeof(AuthenticationEnum), (String)val);
            }
        }
        #endregion AuthenticationTypeConverter class

        #region ChannelTypeConverter class
        /// <summary></summary>
        public class ChannelTypeConverter : ReplaceUnderlineEnumTypeConverter {
            /// <summary></summary>
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                WiPortDevice device;
                if (context.Instance is Array) {
                    Array instArray = (Array)context.Instance;
                    if (instArray.Length <= 0) {
                        return new StandardValuesCollection(System.Enum.GetNames(typeof(Channel)));
                    }
                    device = (WiPortDevice)instArray.GetValue(0);
                }
                else {
                    device = (WiPortDevice)context.Instance;
                }
                // The same country ranges the AdHocCountry setter applies when it checks the
                // channel.
                Country country = device.m_adHocCountry;
                int minChan;
                int maxChan;
                switch (country) {
                case Country.United_States:
                    minChan = 1;
                    maxChan = 11;
                    break;

                case Country.France:
                    minChan = 10;
                    maxChan = 13;
                    break;

                case Country.Japan:
                    minChan = 1;
                    maxChan = 14;
                    break;

                default:
                    minChan = 1;
                    maxChan = 13;
                    break;
                }
                // The array length is the count of values in the range, so it relies on Channel
                // defining each of those values once. Example: France gives 13 - 10 + 1 = 4
                // entries, _10 to _13.
                String[] values = new String[maxChan - minChan + 1];
                Type enumType = typeof(Channel);
                int ii = 0;
                foreach (String name in System.Enum.GetNames(enumType)) {
                    int val = (int)System.Enum.Parse(enumType, name);
                    if ((minChan <= val) && (val <= maxChan)) {
                        values[ii++] = name;
                    }
                }
                return new StandardValuesCollection(values);
            }
        }
        #endregion ChannelTypeConverter class

        #region ConfigPinFuncTypeConverter class
        /// <summary></summary>
        public class ConfigPinFuncTypeConverter : ReplaceUnderlineEnumTypeConverter {
            /// <summary></summary>
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                // Removes from the list every function other than GPIO that any pin in the device
                // already uses, so GPIO always stays on offer. A function used by two pins is
                // removed once, because the second BinarySearch no longer finds it.
                String[] tmpList = Enum.GetNames(typeof(ConfigPinFunctionEnum));
                String[] newList;
                int cnt = 0;
                ConfigPinCollection con = ((ConfigurablePin)context.Instance).m_device.m_configPinCollection;
                Array.Sort(tmpList);
                foreach (ConfigurablePin pin in con) {
                    String str = pin.ConfigPinFunction.ToString();
                    if (str != "GPIO") {
                        int index = Array.BinarySearch(tmpList, str);
                        if (index >= 0) {
                            // Cleared entries become null, and Array.Sort puts nulls first, so the
                            // remaining names stay sorted for the next BinarySearch.
                            Array.Clear(tmpList, index, 1);
                            Array.Sort(tmpList);
                            ++cnt;
                        }
                    }
                }
                // Copies the non-null names into a list shortened by the number of removed
                // entries.
                newList = new String[tmpList.Length - cnt];
                {
                    int k = 0;
                    for (int ii = 0; ii < tmpList.Length; ii++) {
                        if (tmpList[ii] != null) {
                            newList[k++] = tmpList[ii];
                        }
                    }
                }
                return new StandardValuesCollection(newList);
            }
        }
        #endregion ConfigPinFuncTypeConverter class

        #region ConfigPinDirectionTypeConverter class
        /// <summary></summary>
        public class ConfigPinDirectionTypeConverter : ReplaceUnderlineEnumTypeConverter {
            /// <summary></summary>
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                // Counts pins whose direction is Trigger_Input; when the third is found,
                // Trigger_Input is removed from the offered directions and the scan stops.
                String[] tmpList = Enum.GetNames(typeof(ConfigPinDirectionEnum));
                String[] newList;
                int cnt = 0;
                int triggerInputCount = 0;
                ConfigPinCollection con = ((ConfigurablePin)context.Instance).m_device.m_configPinCollection;
                Array.Sort(tmpList);
                foreach (ConfigurablePin pin in con) {
                    String str = pin.ConfigPinDirection.ToString();
                    if (str == "Trigger_Input") {
                        ++triggerInputCount;
                        if (triggerInputCount >= 3) {
                            int index = Array.BinarySearch(tmpList, str);
                            if (index < 0)
                                break;
                            Array.Clear(tmpList, index, 1);
                            Array.Sort(tmpList);
                            ++cnt;
                            break;
                        }
                    }
                }
                newList = new String[tmpList.Length - cnt];
                {
                    int k = 0;
                    for (int ii = 0; ii < tmpList.Length; ii++) {
                        if (tmpList[ii] != null) {
                            newList[k++] = tmpList[ii];
                        }
                    }
                }
                return new StandardValuesCollection(newList);
            }
        }
        #endregion ConfigPinDirectionTypeConverter class

        #region EncryptionClass class
        /// <summary></summary>
        [Serializable, System.Runtime.InteropServices.ComVisible(false)]
        public class EncryptionClass {
            #region members
            private String m_encryptionStr;
            private WiPortDevice m_device;
            #endregion members

            #region methods
            /// <summary>
            /// Created by LoadConfiguration9 from the converted key text and bound to its device so
            /// edits can raise the device's flags.
            /// </summary>
            internal EncryptionClass(String encryptionStr, WiPortDevice device) {
                m_encryptionStr = encryptionStr;
                m_device = device;
            }
            /// <summary></summary>
            public override String ToString() {
                // The grid shows this fixed text in place of the key; the key itself is edited
                // through PasswordTextboxEditor on the EncryptionKey property.
                return "(Collection)";
            }
            #endregion methods
            #region properties
            /// <summary></summary>
            public String EncryptionStr {
                get {
                    return m_encryptionStr;
                }
                set {
                    // A key edit queues writes of both WLAN records and marks the device's
                    // collections as modified.
                    m_encryptionStr = value;
                    m_device.m_modified8 = true;
                    m_device.m_modified9 = true;
                    m_device.m_collectionModified = true;
                }
            }
            public WiPortDevice Device {
                get {
                    return m_device;
                }
            }
            #endregion properties
        }
        #endregion EncryptionClass class

        #region methods
        /// <summary></summary>
        public override void GetConfiguration() {
            // Base records are read first. A null stream for either extra record skips its loader
            // and leaves those fields as they were; record 9 is read after record 8 because it
            // appends to the passphrase.
            base.GetConfiguration();
            Stream stream = GetConfigurationRecord(232, false);
            if (stream != null) {
                LoadConfiguration8(stream);
            }
            stream = GetConfigurationRecord(233, false);
            if (stream != null) {
                LoadConfiguration9(stream);
            }
        } // end GetConfiguration

        /// <summary></summary>
        public override int NumModifiedRecords() {
            // Adds one for each pending WLAN record to the base count.
            int cnt = base.NumModifiedRecords();
            if (m_modified8)
                ++cnt;
            if (m_modified9)
                ++cnt;
            return cnt;
        }

        /// <summary></summary>
        public override int SetConfiguration() {
            // Writes at most one record per call and returns 1 when it wrote one, so it must be
            // called again until it returns 0 to flush everything; m_modified is cleared only on
            // that final call.
            int vRtn = base.SetConfiguration();
            if (vRtn > 0) {
                return vRtn;
            }
            // Local records go in order 3, then 8, then 9, and only after the base has none left.
            // Each flag is cleared after its record is handed to SetConfigurationRecord.
            if (m_modified3) {
                Stream stream = new MemoryStream();
                SaveConfiguration3(stream);
                SetConfigurationRecord(195, stream);
                m_modified3 = false;
                return 1;
            }
            else if (m_modified8) {
                Stream stream = new MemoryStream();
                SaveConfiguration8(stream);
                SetConfigurationRecord(200, stream);
                m_modified8 = false;
                return 1;
            }
            else if (m_modified9) {
                Stream stream = new MemoryStream();
                SaveConfiguration9(stream);
                SetConfigurationRecord(201, stream);
                m_modified9 = false;
                return 1;
            }
            m_modified = false;
            return 0;
        } // end SetConfiguration

        /// <summary></summary>
        public override void LoadConfiguration3(Stream stream) {
            // The base part of the record is read first, then 13 kept bytes, then one byte whose
            // bit ii is the auto-increment flag of port ii. Example: 0x02 sets port 1 and clears
            // port 0.
            base.LoadConfiguration3(stream);
            BinaryReader reader = new BinaryReader(stream);
            reader.Read(m_rec3_112_124, 0, 13);
            byte b = reader.ReadByte();
            PortCollection ports = this.Ports;
            if (ports != null) {
                for (int ii = 0; ii < ports.Count; ++ii) {
                    ports[ii].m_autoIncrementSourcePort = (((b >> ii) & 0x01) == 1) ? true : false;
                }
            }
        } // end LoadConfiguration3

        /// <summary></summary>
        public override void SaveConfiguration3(Stream stream) {
            // The base part is written first so the byte order matches LoadConfiguration3.
            base.SaveConfiguration3(stream);
            BinaryWriter writer = new BinaryWriter(stream);
            byte b = 0;
            PortCollection ports = this.Ports;
            if (ports != null) {
                for (int ii = 0; ii < ports.Count; ++ii) {
                    if (ports[ii].m_autoIncrementSourcePort) {
                        b |= (byte)(1 << ii);
                    }
                }
            }
            writer.Write(m_rec3_112_124);
            writer.Write(b);
        } // end SaveConfiguration3

        /// <summary></summary>
        public override void LoadConfiguration7(Stream stream) {
            // One byte per pin in collection order: bit 7 is the active level, the low nibble a
            // function code. Codes 1 and 11 are GPIO output and trigger input, so they collapse to
            // function code 0 with the direction set; code 0 is GPIO input.
            foreach (ConfigurablePin configPin in m_configPinCollection) {
                byte tmpByte = (byte)stream.ReadByte();
                configPin.m_configPinActiveLevel = (ConfigPinActiveLevelEnum)((tmpByte >> 7) & 0x0001);
                int functionCode = tmpByte & 0x0f;
                // Example: 0x8B gives active level 1 and code 11, which means trigger input with
                // function code 0. Other codes are cast to the function directly and leave the
                // direction unchanged.
                if (functionCode == 0) {
                    configPin.m_configPinDirection = ConfigPinDirectionEnum.Input;
                }
                else if (functionCode == 1) {
                    functionCode = 0;
                    configPin.m_configPinDirection = ConfigPinDirectionEnum.Output;
                }
                else if (functionCode == 11) {
                    functionCode = 0;
                    configPin.m_configPinDirection = ConfigPinDirectionEnum.Trigger_Input;
                }
                configPin.m_configPinFunction = (ConfigPinFunctionEnum)functionCode;
            }
            // 114 kept bytes follow the pin bytes, then one user IO byte where only 1 means
            // ActiveHigh.
            stream.Read(m_rec7_11_124, 0, 114);
            byte uioActiveHigh = (byte)stream.ReadByte();
            if (uioActiveHigh == 1) {
                m_userIO = Lormerio.Platforms.CobOS.XPort.UserIO.ActiveHigh;
            }
            else {
                m_userIO = Lormerio.Platforms.CobOS.XPort.UserIO.ActiveLow;
            }
        } // end LoadConfiguration7

        /// <summary></summary>
        public override void SaveConfiguration7(Stream stream) {
            // Inverse of LoadConfiguration7: GPIO pins encode their direction as 0, 1 or 11 and
            // other functions write their enum value; the kept bytes and the user IO byte follow
            // in the same order.
            foreach (ConfigurablePin configPin in m_configPinCollection) {
                byte tmpByte = (byte)((byte)configPin.m_configPinActiveLevel << 7);
                byte functionCode;
                if (configPin.m_configPinFunction == ConfigPinFunctionEnum.GPIO) {
                    if (configPin.m_configPinDirection == ConfigPinDirectionEnum.Input) {
                        functionCode = 0;
                    }
                    else if (configPin.m_configPinDirection == ConfigPinDirectionEnum.Output) {
                        functionCode = 1;
                    }
                    else {
                        functionCode = 11;
                    }
                }
                else {
                    functionCode = (byte)configPin.m_configPinFunction;
                }
                tmpByte |= functionCode;
                stream.WriteByte(tmpByte);
            }
            stream.Write(m_rec7_11_124, 0, 114);
            stream.WriteByte((byte)m_userIO);
        } // end SaveConfiguration7

        /// <summary></summary>
        protected void LoadConfiguration8(Stream stream) {
            byte tmpByte;

            // Byte 1 holds the interface in bit 0, power level in bits 1 to 3, data rate in bits 4
            // to 6 and radio power management in bit 7. Example: 0x95 gives interface 1, power 2,
            // data rate 1 and radio management 1.
            byte b1 = (byte)stream.ReadByte();					// Byte 1
            byte b2 = (byte)stream.ReadByte();					// Byte 2
            byte b3 = (byte)stream.ReadByte();					// Byte 3

            m_curNetInterface = (NetworkInterfaceEnum)(b1 & 0x01);
            tmpByte = (byte)((b1 & 0x0e) >> 1);
            // A power level field of 0 is read as 1.
            if (tmpByte == 0) {
                tmpByte = 1;
            }
            m_powerLevel = (PowerLevelEnum)tmpByte;
            m_dataRate = (DataRateEnum)((b1 & 0x70) >> 4);
            m_radioPowerManagement = (EnableDisable)((b1 & 0x80) >> 7);
            // Byte 2 holds ad hoc creation in bit 0, country in bits 1 to 3 and channel in bits 4
            // to 7, where a channel of 0 is read as 1.
            m_adHocNetworkCreation = (EnableDisable)((b2 & 0x01) >> 0);
            m_adHocCountry = (Country)((b2 & 0x0e) >> 1);
            tmpByte = (byte)((b2 & 0xf0) >> 4);
            if (tmpByte == 0) {
                tmpByte = 1;
            }
            m_adHocNetworkChannel = (Channel)tmpByte;
            // Byte 3 holds security in bits 0 and 1, authentication in bits 2 to 4 and encryption
            // in bits 5 to 7. Encryption is forced to None when security is None, whatever those
            // bits contain.
            m_security = (SecurityEnum)((b3 & 0x03) >> 0);
            m_authentication = (AuthenticationEnum)((b3 & 0x1c) >> 2);
            if (m_security == SecurityEnum.None) {
                m_encryption = EncryptionEnum.None;
            }
            else {
                m_encryption = (EncryptionEnum)((b3 & 0xe0) >> 5);
            }
            // Two 33-character names follow the three bytes, then the first 57 characters of the
            // passphrase; the rest comes from record 9.
            m_networkName = ReadString(stream, 33);
            m_adHocNetworkName = ReadString(stream, 33);
            m_passphrase = ReadString(stream, 57);
        } // end LoadConfiguration8

        /// <summary></summary>
        protected void SaveConfiguration8(Stream stream) {
            byte b1 = 0;								// Byte 1
            byte b2 = 0;								// Byte 2
            byte b3 = 0;								// Byte 3

            // Packs each enum value into the same bit positions LoadConfiguration8 reads, so the
            // two layouts must stay in step.
            b1 = (byte)((byte)m_curNetInterface | ((byte)m_powerLevel << 1) | ((byte)m_dataRate << 4) | ((byte)m_radioPowerManagement << 7));
            b2 = (byte)((byte)m_adHocNetworkCreation | ((byte)m_adHocCountry << 1) | ((byte)m_adHocNetworkChannel << 4));
            b3 = (byte)((byte)m_security | ((byte)m_authentication << 2) | ((byte)m_encryption << 5));

            stream.WriteByte(b1);
            stream.WriteByte(b2);
            stream.WriteByte(b3);

            WriteString(stream, m_networkName, 33);
            WriteString(stream, m_adHocNetworkName, 33);
            // Only the first 57-character part of the passphrase belongs to this record;
            // SaveConfiguration9 writes the remainder.
            WriteString(stream, m_passphrase, 57);
        } // end SaveConfiguration8

        /// <summary></summary>
        protected void LoadConfiguration9(Stream stream) {
            // Appends to the text LoadConfiguration8 placed in m_passphrase, so record 8 must be
            // loaded first.
            m_passphrase += ReadString(stream, 7);

            // The 32-character key text is passed through ConvertStringToHex and wrapped in a new
            // EncryptionClass, replacing any earlier instance.
            m_encryptClass = new EncryptionClass(ConvertStringToHex(ReadString(stream, 32)), this);

            stream.Read(m_rec9_39_125, 0, 87);
        } // end LoadConfiguration9

        /// <summary></summary>
        protected void SaveConfiguration9(Stream stream) {
            // Example: a 60-character passphrase gives tmpLen 3, so characters 57 to 59 go into
            // the 7-character field; 57 characters or fewer write seven zero bytes.
            int tmpLen = m_passphrase.Length - 57;
            if (tmpLen > 0)
                WriteString(stream, m_passphrase.Substring(57, tmpLen), 7);
            else {
                byte[] zeroPadding = new byte[7];		// All zeros
                stream.Write(zeroPadding, 0, 7);
            }

            // ConvertHexToString is the counterpart of the ConvertStringToHex call in
            // LoadConfiguration9, and the 87 kept bytes follow the key.
            WriteString(stream, ConvertHexToString(m_encryptClass.EncryptionStr), 32);

            stream.Write(m_rec9_39_125, 0, 87);
        } // end SaveConfiguration9
        #endregion methods
    }
    #endregion WiPortDevice class
    #endregion WiPortDevice

} // end namespace Lormerio.Platforms.CobOS.XPort
