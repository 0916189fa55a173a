/*
 * Reads an AR device's configuration or status XML into an XmlDocument and shows it as read-only
 * rows in a PropertyGridEx, grouped into categories. GetDataFromDevice must fill the document
 * before PopulatePropertyGrid deserializes it into records and adds one row per item. Rows added
 * from a worker thread are posted to the grid's UI thread. The remaining types are plain
 * setup-record holders and two collections that implement ICustomTypeDescriptor so a property grid
 * lists each element as its own row.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using MRG.Controls.UI;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Collections.Generic;

using Lormerio.Platforms.Evolution.XPort;
using Lormerio.Platforms.Evolution.SysLib;
using Lormerio.Windows.Forms;

namespace DeviceInstaller
{
    using PropertyGridEx = global::PropertyGridEx.PropertyGridEx;
    using CustomProperty = global::PropertyGridEx.CustomProperty;

    #region ARDevicePropertyGridData

    /// <summary>
    /// Holds one device, the XML loaded from it and a flag that picks the status or the config
    /// path; the same flag drives both loading and display, so the two always match.
    /// </summary>
    public class ARDevicePropertyGridData : IPropertyGridData
    {
        /// <summary>
        /// Fixed at construction; every read in this class goes through this device.
        /// </summary>
        public XPortARDevice _device { get; private set; }
        /// <summary>
        /// Created empty once and reused; each successful load replaces its content, and
        /// PopulatePropertyGrid and ShowData both read it as it stands.
        /// </summary>
        public XmlDocument _xmlDoc { get; private set; }
        /// <summary>
        /// True selects status records, false selects configuration records, for both
        /// GetDataFromDevice and PopulatePropertyGrid.
        /// </summary>
        public bool _statusRecords { get; private set; }

        public ARDevicePropertyGridData(XPortARDevice device, bool statusRecords)
        {
            _device = device;
            _statusRecords = statusRecords;
            _xmlDoc = new XmlDocument();
        }

        public object GetDevice()
        {
            return _device;
        }

        public bool GetDataFromDevice()
        {
            bool success = false;
            MemoryStream stream = null;
            // Both device calls get true as their argument; the result is a MemoryStream or null.
            if (_statusRecords)
            {
				stream = _device.GetStatusXMLMemoryStream(true);
            }
            else
            {
                stream = _device.GetConfigXMLMemoryStream(true);
            }
            // A null stream leaves the document untouched and the method returns false.
            if(stream != null)
            {
                try
                {
                    // A parse failure is swallowed, so the caller sees only false; the document
                    // may then hold nothing or the earlier content, depending on where Load
                    // stopped.
                    _xmlDoc.Load(stream);
                    success = true;
                }
                catch
                {
                }
            }
            return success;
        }

        /// <summary>
        /// Clears the grid, refills it from _xmlDoc and then appends a notice row; any exception
        /// from the loaders reaches the caller after the notice row has been attempted.
        /// </summary>
        public bool PopulatePropertyGrid(PropertyGridEx propertyGrid)
        {
            // Clearing first means a reload never stacks rows on top of a previous load.
            propertyGrid.Item.Clear();
            propertyGrid.Refresh();
            try
            {
                // The flag chosen at construction decides which record schema the document is
                // parsed against; a status document parsed as config, or the reverse, fails
                // deserialization.
                if (_statusRecords)
                {
                    LoadXmlDocumentToPropertyGridUsingStatus(_xmlDoc, propertyGrid);
                }
                else
                {
                    LoadXmlDocumentToPropertyGrid(_xmlDoc, propertyGrid);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally 
            {
                try
                {
                    // Runs in finally, so the notice row appears even when loading threw. The two
                    // leading spaces in the category name place it ahead of letter-led categories
                    // wherever categories are sorted by ordinal text.
                    AddToPropertyGrid(new CustomProperty("The information on this tab is not used by DeviceInstaller", "It is for viewing purposes only", true, "  THE DATA ON THIS TAB IS READONLY", "Loading and reloading of the data on this tab will not affect the data seen in other parts of DeviceInstaller. Please reload the device info from the Device Info tab if you wish to refresh the data that DeviceInstaller uses.", true), propertyGrid);
                }
                catch
                {
                    //Ignore errors as this is nice to have but never really required!
                }
            }
            // Reaching this line means no exception escaped, so the result is always true.
            return true;
        }

        /// <summary>
        /// Opens a modal viewer over the current document, owned by the given control, whatever the
        /// last load left in it.
        /// </summary>
        public void ShowData(UserControl owner)
        {
            new ARDeviceViewRawData(_xmlDoc).ShowDialog(owner);
        }

        #region Filter Property Grid

        /// <summary>
        /// Property grid filter types
        /// </summary>
        public enum FilterPropertyType
        {
            None,
            FilterXmlSerializer,
            FilterBinaryFormatter,
        }
        #endregion

        #region Populating Property Grid

        /// <summary>
        /// Parses the document's outer XML as a configrecord and adds one grid row per config item,
        /// using the group as the category and the item as the label.
        /// </summary>
        private void LoadXmlDocumentToPropertyGrid(XmlDocument doc, PropertyGridEx propertyGrid)
        {
            try
            {
                configrecord data = null;
                // The explicit root attribute makes the serializer expect an element named
                // configrecord at the top; any other root makes Deserialize throw, which is logged
                // and rethrown below.
                XmlSerializer serializer = new XmlSerializer(typeof(configrecord), new XmlRootAttribute("configrecord"));
                using (StringReader reader = new StringReader(doc.OuterXml))
                {
                    // The as cast yields null if the result is not a configrecord; the loop below
                    // then throws, which the catch logs and rethrows.
                    data = serializer.Deserialize(reader) as configrecord;
                }
                // As in the status path, a record with no groups or a group with no items adds no
                // rows.
                foreach (configgroup group in data.configgroups ?? new List<configgroup>())
                {
                    // The instance, when present, is appended to the group name; for example name
                    // "Channel" and instance "2" give the category "Channel: 2", while an empty
                    // instance gives just "Channel".
                    string category = String.IsNullOrEmpty(group.instance) ? group.name : group.name + ": " + group.instance;
                    foreach (configitem item in group.configitems ?? new List<configitem>())
                    {
                        CustomProperty cp = null;
                        string label = String.IsNullOrEmpty(item.instance) ? item.name : item.name + ": " + item.instance;
                        // Three shapes of item: no value list gives an empty row, exactly one
                        // value gives a plain text row, and any other count, zero included, passes
                        // the whole list as the row value.
                        if (item.values == null)
                        {
                            cp = new CustomProperty(label, "", true, category, "", true);
                            AddToPropertyGrid(cp, propertyGrid);
                        }
                        else if (item.values.Count == 1)
                        {
                            // A null single value is shown as an empty string.
                            string value = item.values[0].value;
                            value = value == null ? "" : value;
                            // Turns literal reference text that is still in the parsed value back
                            // into characters, for example "a&#60;b&#62;" becomes "a<b>"; only
                            // these three sequences are converted.
                            value = value.Replace("&#60;", "<");
                            value = value.Replace("&#62;", ">");
                            value = value.Replace("&#34;", "\"");
                            cp = new CustomProperty(label, value, true, category, "", true);
                            AddToPropertyGrid(cp, propertyGrid);
                        }
                        else
                        {
                            // replace any nulls in the strings to prevent exceptions with property grid
                            foreach (itemValue iv in item.values)
                            {
                                // Null names and values become empty strings and are written back
                                // into the deserialized itemValue objects, so the list handed to
                                // the grid holds no nulls.
                                string name = iv.name == null ? "" : iv.name;
                                string value = iv.value == null ? "" : iv.value;
                                iv.name = name;
                                value = value.Replace("&#60;", "<");
                                value = value.Replace("&#62;", ">");
                                value = value.Replace("&#34;", "\"");
                                iv.value = value;
                            }
                            // The row's value is the deserialized list itself, not a copy, so it
                            // reflects the normalised names and values set above.
                            cp = new CustomProperty(label, item.values, true, category, "", true);
                            AddToPropertyGrid(cp, propertyGrid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with the exception text and then rethrown, so PopulatePropertyGrid's
                // caller still receives the failure.
                XToolResource.WriteToLogFile("Exception in LoadXmlDocumentToPropertyGrid:\n " + ex, false);
                throw ex;
            }
        }

        /// <summary>
        /// Adds a row directly when called on the grid's own thread; otherwise it posts
        /// OnAddToPropertyGrid through BeginInvoke and returns at once, so the row appears later on
        /// the UI thread. Posted calls run in the order they were queued, which keeps the rows in
        /// load order.
        /// </summary>
        void AddToPropertyGrid(CustomProperty cp, PropertyGridEx propertyGrid)
        {
            if (propertyGrid.InvokeRequired)
            {
                propertyGrid.BeginInvoke(new ProcessAddToPropertyGrid(OnAddToPropertyGrid), cp, propertyGrid);
            }
            else
            {
                propertyGrid.Item.Add(cp);
            }
        }
        /// <summary>
        /// Runs on the UI thread through BeginInvoke and calls back into AddToPropertyGrid, where
        /// InvokeRequired is now false and the row is added directly.
        /// </summary>
        void OnAddToPropertyGrid(CustomProperty cp, PropertyGridEx propertyGrid)
        {
            AddToPropertyGrid(cp, propertyGrid);
        }


        /// <summary>
        /// Same layout as the config loader, but for status records; as there, a missing group list
        /// or item list is treated as empty, and values are shown without unescaping.
        /// </summary>
        private void LoadXmlDocumentToPropertyGridUsingStatus(XmlDocument doc, PropertyGridEx propertyGrid)
        {
            try
            {
                statusrecord data = null;
                // Expects a root element named statusrecord; a config document or any other root
                // makes Deserialize throw, which the catch logs and rethrows.
                XmlSerializer serializer = new XmlSerializer(typeof(statusrecord), new XmlRootAttribute("statusrecord"));

                using (StringReader reader = new StringReader(doc.OuterXml))
                {
                    data = serializer.Deserialize(reader) as statusrecord;
                }
                // Stops with no rows added; PopulatePropertyGrid still appends its notice row.
                if (data.statusgroups == null)
                {
                    return;
                }
                foreach (statusgroup group in data.statusgroups)
                {
                    string category = String.IsNullOrEmpty(group.instance) ? group.name : group.name + ": " + group.instance;
                    // A group with no item list still contributes no rows, since its category only
                    // appears through its items.
                    if (group.statusitems != null)
                    {
                        foreach (statusitem item in group.statusitems)
                        {
                            CustomProperty cp = null;
                            string label = String.IsNullOrEmpty(item.instance) ? item.name : item.name + ": " + item.instance;
                            if (item.values == null)
                            {
                                cp = new CustomProperty(label, "", true, category, "", true);
                                AddToPropertyGrid(cp, propertyGrid);
                            }
                            else if (item.values.Count == 1)
                            {
                                // A single value is shown as it was parsed, with no reference text
                                // converted, unlike the config path.
                                string value = item.values[0].value;
                                value = value == null ? "" : value;
                                cp = new CustomProperty(label, value, true, category, "", true);
                                AddToPropertyGrid(cp, propertyGrid);
                            }
                            else
                            {
                                // replace any nulls in the strings to prevent exceptions with property grid
                                foreach (itemValue iv in item.values)
                                {
                                    string name = iv.name == null ? "" : iv.name;
                                    string value = iv.value == null ? "" : iv.value;
                                    // Writes the normalised strings back into the deserialized
                                    // objects so the list handed to the grid holds no nulls.
                                    iv.name = name;
                                    iv.value = value;
                                }
                                cp = new CustomProperty(label, item.values, true, category, "", true);
                                AddToPropertyGrid(cp, propertyGrid);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                XToolResource.WriteToLogFile("Exception in LoadXmlDocumentToPropertyGridUsingStatus:\n " + ex, false);
                throw ex;
            }
        }
        #endregion
    }
    #endregion

    #region SetupRecords

    /// <summary>
    /// Groups one instance each of SetupRecordE0 and SetupRecordE2 through SetupRecordE8, eight in
    /// all, with no E1 slot; all are null until assigned.
    /// </summary>
    public class SetupRecords
    {
        public SetupRecordE0 E0 { get; set; }
        public SetupRecordE2 E2 { get; set; }
        public SetupRecordE3 E3 { get; set; }
        public SetupRecordE4 E4 { get; set; }
        public SetupRecordE5 E5 { get; set; }
        public SetupRecordE6 E6 { get; set; }
        public SetupRecordE7 E7 { get; set; }
        public SetupRecordE8 E8 { get; set; }

        /// <summary>
        /// Sets nothing, so every record property starts as null.
        /// </summary>
        public SetupRecords()
        {
        }
    }

    #region SetupRecordE0

    /// <summary>
    /// The converter attribute controls how a grid shows one channel's settings, and ReadOnly(true)
    /// marks the whole object as not editable there.
    /// </summary>
    [TypeConverter(typeof(ChannelParametersConverter)), ReadOnly(true)]
    public class ChannelParameters
    {
        #region Public Properties

        public string LineMode { get; set; }
        public string LineSpeed { get; set; }
        public string FlowControl { get; set; }
        public string LocalTcpPortByte { get; set; }
        public string RemoteTcpPortByte { get; set; }
        public string RemoteIpAddress { get; set; }
        public string ConnectionAcceptance { get; set; }
        public string ResponseOnSerialToConnect { get; set; }
        public string ActiveConnectionStartup { get; set; }
        public string DataType { get; set; }
        public string ModemMode { get; set; }
        public StringCollection DisconnectConfiguration { get; set; }
        public int DisconnectWithInactivityTimeoutMinutes { get; set; }
        public int DisconnectWithInactivityTimeoutSeconds { get; set; }
        public int SendChar { get; set; }
        public StringCollection FlushMode_InputBuffer_SerialToNework { get; set; }
        public StringCollection FlushMode_OutputBuffer_NetworkToSerial { get; set; }
        public StringCollection PackControlByte { get; set; }
        public string TerminalNameOrPassword {get; set;}
        #endregion
   }
    /// <summary>
    /// Keeps the addresses as strings, as the existing comments note, and one channel-settings
    /// entry per item in ChannelParameters.
    /// </summary>
    public class SetupRecordE0
    {
        #region Public Properties

        public string IpAddress { get; set; }	// IPAddress type does not serialize to string
        public EthernetConnector Connector { get; set; }
        public bool BridgingMode { get; set; }
        public string SubnetMask { get; set; }	// IPAddress type does not serialize to string
        public int TcpKeepAliveValidRange { get; set; }
        public string TelnetConfigPassword { get; set; }
        public string GatewayAddress { get; set; }	// IPAddress type does not serialize to string
        /// <summary>
        /// Its type converter and editor, declared on ChannelParametersCollection, decide how a
        /// grid shows and opens this list.
        /// </summary>
        public ChannelParametersCollection ChannelParameters { get; set; }
        public string TokenRingAdministeredAddress { get; set; }
        public string DhcpNameFirst8Bytes{ get; set; }
        #endregion    
    }

    #endregion
    #region SetupRecordE2

    public class SetupRecordE2
    {
        #region Public Properties

        public string SerialPort1Name { get; set; }
        public string SerialPort2Name { get; set; }
        public string DeviceName { get; set; }
        #endregion
    }

    #endregion
    #region SetupRecordE3

    public class SetupRecordE3
    {
        #region Public Properties

        public int HostlistRetryCounter { get; set; }
        public int HostlistRetryTimeout { get; set; }
        public StringCollection Hostlist { get; set; }
        /// <summary>
        /// Held as single characters, one per channel, unlike the string-valued settings beside
        /// them.
        /// </summary>
        public char StartCharChannel1 { get; set; }
        public char StartCharChannel2 { get; set; }
        public string EthernetSpeedAndDuplex { get; set; }
        public int MtuSize { get; set; }
        public string ServicePortNumber { get; set; }
        public int ArpCacheTimeout { get; set; }    // seconds
        public string DhcpNameLast8Bytes { get; set; } // up to 8 characters
        public int HttpPortNumber { get; set; }
        public int SmtpPortNumber { get; set; }
        public bool HighPerformanceEnabled { get; set; }
        public bool MonitorModeEntryAtBootupDisabled { get; set; }
        public bool LowPerformanceEnabled { get; set; }
        public bool SendInModemModeChannel2Disabled { get; set; }    // channel 2 only
        public bool SendInModemModeChannel1Diabled { get; set; }
        public bool AutoIncSourcePortChannel2Enabled { get; set; }   // channel 2 only
        public bool AutoIncSourcePortChannel1Enabled { get; set; }
        public bool SendIpAddressChannel2Disabled { get; set; }  // channel 2 only
        public bool SendIpAddressChannel1Disabled { get; set; }
        #endregion
    }

    #endregion
    #region SetupRecordE4

    public class SetupRecordE4
    {
        #region Public Properties

        public string OemId { get; set; }
        public string OemMacAddress { get; set; }
        public string CountryCode { get; set; }
        public string LengthOfConfigParams { get; set; }
        public string SetupMenuSplash { get; set; }
        public string SnmpSysDescName { get; set; }
        public string InitialSingleCharacter { get; set; }
        public string DhcpName { get; set; }
      #endregion
    }

    #endregion
    #region SetupRecordE5

    public class SetupRecordE5
    {
        #region Public Properties

        public string MailServerIpAddress { get; set; }	// IPAddress type does not serialize to string
        public string Recipient1 { get; set; }
        public string Recipient2 { get; set; }
        public string UnitName { get; set; }
        #endregion
    }

    #endregion
    #region SetupRecordE6

    [TypeConverter(typeof(TriggerInfoConverter)), ReadOnly(true)]
    public class TriggerInfo
    {
        #region Public Properties

        public string ConfigurationPinMask { get; set; }
        public string ConfigurationPinCompare { get; set; }
        public string SerialState { get; set; }
        public string SerialCompare { get; set; }
        public string Message { get; set; }
        public string Priority { get; set; }
        public int MinimumInterval { get; set; }
        public int MaximumInterval { get; set; }
        #endregion
    }
    /// <summary>
    /// Triggers is a public field while DomainName is a property.
    /// </summary>
    public class SetupRecordE6
    {
        #region Public Variables

        public TriggerInfoCollection Triggers;
        #endregion

        #region Public Properties

        public string DomainName { get; set; }
        #endregion
    }

    #endregion
    #region SetupRecordE7

    public class SetupRecordE7
    {
        #region Public Properties

        public string CP1Option { get; set; }
        public string CP2Option { get; set; }
        public string CP3Option { get; set; }
        public string LinkStatusSignalLevel { get; set; }
        public string RS485TxenSignalLevel { get; set; }
        public string UserIOSignalLevel { get; set; }
        public StringCollection FunctionSelection { get; set; }
        public StringCollection ActiveLevel { get; set; }
        #endregion
    }

    #endregion
    #region SetupRecordE8

    public class SetupRecordE8
    {
        #region Public Properties
        public bool WiFiEnable { get; set; }
        public string TxPowerLevel { get; set; }
        public string TxDataRate { get; set; }
        public string AutoRate { get; set; }
        public bool PowerManagementEnable { get; set; }
        public bool AdHocNetwork { get; set; }
        public int AdHocNetworkCreationChannel { get; set; }

        public string SecuritySuite { get; set; }
        public string AuthenticationMethod { get; set; }
        public string PairwiseEncryptionMethod { get; set; }
        public string SSID { get; set; }
        public string GroupEncryptionMethod { get; set; }
        public int KeyLength { get; set; }
        public string KeyType { get; set; }
        public int TxKeyIndexForWEP { get; set; }
        #endregion
    }
    #endregion

    #region ChannelParametersCollection

    /// <summary>
    /// A typed list of ChannelParameters that, through ICustomTypeDescriptor, presents each element
    /// to a grid as its own property instead of the list's own members such as Count.
    /// </summary>
    [TypeConverter(typeof(ChannelParametersCollectionConverter)), 
    Editor(typeof(ChannelParametersTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class ChannelParametersCollection : System.Collections.CollectionBase, ICustomTypeDescriptor
    {
        #region Public Methods

        /// <summary>
        /// Typed wrapper over the base list, so only ChannelParameters instances are added through
        /// this method.
        /// </summary>
        public void Add(ChannelParameters cp)
        {
            List.Add(cp);
        }
        public void Remove(ChannelParameters cp)
        {
            List.Remove(cp);
        }
        /// <summary>
        /// Read-only indexer; elements are replaced only by Remove followed by Add, which puts the
        /// new one at the end.
        /// </summary>
        public ChannelParameters this [int index] 
        {
            get{ return (ChannelParameters)List[index]; }
        }
        #endregion

        #region Implements ICustomTypeDescriptor

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public string GetClassName() 
        {
            // Each descriptor method here passes true as noCustomTypeDesc, so TypeDescriptor
            // answers from the type's reflected metadata and does not call back into this
            // implementation, which would recurse.
            return TypeDescriptor.GetClassName(this, true);
        }
        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public AttributeCollection GetAttributes() 
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public TypeConverter GetConverter() 
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public EventDescriptor GetDefaultEvent() 
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public PropertyDescriptor GetDefaultProperty() 
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <param name="editorBaseType"></param>
        /// <returns></returns>
        public object GetEditor(Type editorBaseType) 
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public EventDescriptorCollection GetEvents(Attribute[] attributes) 
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public EventDescriptorCollection GetEvents() 
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public object GetPropertyOwner(PropertyDescriptor pd) 
        {
            // Every descriptor produced here reads from this collection, so it is the owner for
            // all of them.
            return this;
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) 
        {
            // The attribute filter is ignored; the same per-element list is returned whatever
            // attributes are asked for.
            return GetProperties();
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public PropertyDescriptorCollection GetProperties()
        {
            // Built again on each call, so the rows match the collection's current contents and
            // count.
            PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);

            for (int idx = 0; idx < List.Count; idx++)
            {
                // Each descriptor holds the collection and a position; for a list of three,
                // positions 0, 1 and 2 give three rows.
                pdc.Add(new ChannelParametersCollectionPropertyDescriptor(this, idx));
            }
            return pdc;
        }
        #endregion
    }

    #endregion

    #region StringCollection

    /// <summary>
    /// A typed list of strings shown in a grid as one numbered row per string, with the numbering
    /// based on the name given at construction.
    /// </summary>
    [TypeConverter(typeof(StringCollectionConverter)), 
    Editor(typeof(StringTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class StringCollection : System.Collections.CollectionBase, ICustomTypeDescriptor
    {
        /// <summary>
        /// Prefix for every row's display name, handed to each element descriptor.
        /// </summary>
        private string _baseName = "";

        /// <summary>
        /// The only constructor, so every instance has a base name; a null argument replaces the
        /// empty default.
        /// </summary>
        public StringCollection(string baseName)
        {
            _baseName = baseName;
        }
        #region Public Methods

        public void Add(string str)
        {
            List.Add(str);
        }
        public void Remove(string str)
        {
            List.Remove(str);
        }
        /// <summary>
        /// Read-only indexer; a cast that fails would throw if a non-string were ever in the list,
        /// but Add only accepts strings.
        /// </summary>
        public string this[int index] 
        {
            get { return (string)List[index]; }
        }
        #endregion

        #region Implements ICustomTypeDescriptor

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public string GetClassName() 
        {
            return TypeDescriptor.GetClassName(this, true);
        }
        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public AttributeCollection GetAttributes() 
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public TypeConverter GetConverter() 
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public EventDescriptor GetDefaultEvent() 
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public PropertyDescriptor GetDefaultProperty() 
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <param name="editorBaseType"></param>
        /// <returns></returns>
        public object GetEditor(Type editorBaseType) 
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public EventDescriptorCollection GetEvents(Attribute[] attributes) 
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public EventDescriptorCollection GetEvents() 
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public object GetPropertyOwner(PropertyDescriptor pd) 
        {
            return this;
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) 
        {
            return GetProperties();
        }

        /// <summary>
        /// See ICustomTypeDescriptor
        /// </summary>
        /// <returns></returns>
        public PropertyDescriptorCollection GetProperties()
        {
            PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);

            for (int idx = 0; idx < List.Count; idx++)
            {
                // Passes the base name on so each row can be labelled from it; descriptors are
                // recreated on each call, so positions stay in step with the current list.
                pdc.Add(new StringCollectionPropertyDescriptor(this, idx, _baseName));
            }
            return pdc;
        }
        #endregion
    }
    /// <summary>
    /// Describes one string of a StringCollection by its position, read-only, as a grid row.
    /// </summary>
    public class StringCollectionPropertyDescriptor: PropertyDescriptor 
    {
        private StringCollection collection = null;  
        private int index = -1; 
        private string _baseName = "";

        /// <summary>
        /// The base descriptor name is "#" plus the zero-based index, for example "#0" for the
        /// first element, matching Name below.
        /// </summary>
        public StringCollectionPropertyDescriptor(StringCollection coll, int idx, string baseName)
            :base("#" + idx.ToString(), null)
        {
            collection = coll;
            index = idx;
            _baseName = baseName;
        }

        public override AttributeCollection Attributes 
        {
            get
            { 
                // No attributes are supplied, so the row gets no category, description or editor
                // from attributes.
                return new AttributeCollection(null);
            }
        }

        public override bool CanResetValue(object component)
        { 
            return true; 
        }

        public override Type ComponentType
        { 
            get
            { 
                return collection.GetType(); 
            }
        }
        public override string DisplayName
        {
            get
            {
                // Numbers from one with at least two digits; base name "Hostlist" and index 0 give
                // "Hostlist 01", index 11 gives "Hostlist 12", and index 99 gives "Hostlist 100".
                return string.Format("{0} {1:D2}", _baseName, index + 1);
            }
        }

        public override string Description
        {
            get
            {
                // The description is the string itself, so a grid's help area repeats the full
                // value, which helps when the row is too narrow.
                return collection[index];
            }
        }

        public override object GetValue(object component)
        { 
            // Ignores the component argument and reads by the stored position, so the descriptor
            // must not outlive a removal that shortens the list past that position.
            return collection[index];
        }

        public override bool IsReadOnly
        {
            get
            {
                // Together with the empty SetValue, this keeps every element unchangeable through
                // the grid.
                return true;
            }
        }

        public override string Name
        { 
            get
            { 
                return "#" + index.ToString();
            }
        }

        public override Type PropertyType 
        { 
            get
            { 
                // Taken from the stored element at call time, which is string for any non-null
                // entry added through Add.
                return collection[index].GetType();
            }
        }

        public override void ResetValue(object component)
        { 
        }

        /// <summary>
        /// Returning true makes the value count as differing from its default.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        { 
            return true;
        }

        /// <summary>
        /// Does nothing, so an edit through this descriptor leaves the collection unchanged.
        /// </summary>
        public override void SetValue(object component, object value)
        { 
        }
    } 
    #endregion

    #endregion
}
