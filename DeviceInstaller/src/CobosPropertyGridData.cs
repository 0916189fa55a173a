/*
 * Reads a device's configuration records and shows them decoded, read-only, in a property grid.
 * GetDataFromDevice fills _cobosData with (command, bytes) pairs: records 0xE0 and 0xE2 through
 * 0xE8 from the device, or a single 0xFF marker when status records were asked for.
 * PopulatePropertyGrid and ShowData then work from that list, so GetDataFromDevice must run first.
 * Each buffer copy goes to its ProcessSetupRecordEx method, which reads fixed offsets into a
 * SetupRecordEx object and adds one CustomProperty per field under a "Setup Record N" category.
 * Every add goes through AddToPropertyGrid, and per-record decode errors are gathered and rethrown
 * together once all records are tried.
 */
using Lormerio.Platforms;
using PropertyGridEx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Lormerio.Platforms.CobOS;
using Lormerio.Windows.Forms;
using Device = Lormerio.Platforms.CobOS.Device;

namespace DeviceInstaller
{
    /// <summary>
    /// Holds one device and the raw records last read from it, and exposes them through
    /// IPropertyGridData as a decoded grid view and a raw dialog. Nothing is written back to the
    /// device.
    /// </summary>
    public class CobosPropertyGridData : IPropertyGridData
    {
        /// <summary>
        /// The device passed to the constructor. It is the source of the records, and
        /// ProcessSetupRecordE7 and ProcessSetupRecordE0 also read its FirmwareType and
        /// NumberOfPorts.
        /// </summary>
        public Device _device { get; private set; }
        /// <summary>
        /// Raw records in the order they were read, each a command byte and its bytes.
        /// GetDataFromDevice fills it, PopulatePropertyGrid decodes copies of it, and ShowData
        /// passes it to the raw view. A 0xFF entry has a null byte array.
        /// </summary>
        private List<Tuple<byte, byte[]>> _cobosData = new List<Tuple<byte, byte[]>>();
        /// <summary>
        /// When true, GetDataFromDevice does not contact the device and stores only the 0xFF
        /// marker, which the grid shows as "not supported".
        /// </summary>
        private bool _statusRecords;

        public CobosPropertyGridData(Device device, bool statusRecords)
        {
            _device = device;
            _statusRecords = statusRecords;
        }

        public object GetDevice() { return _device; }

        /// <summary>
        /// The list is cleared first, so repeated calls replace the previous read instead of adding
        /// to it. In status-record mode this always returns true. Otherwise it returns
        /// GetCobosData's result.
        /// </summary>
        public bool GetDataFromDevice()
        {
            _cobosData.Clear();
            if (_statusRecords)
            {
                // Command 255 (0xFF) is the marker that LoadCobosDataToPropertyGrid turns into the
                // "does not support status records" row. Its null buffer survives the copy step
                // because of the ?. in Clone.
                _cobosData.Add(new Tuple<byte, byte[]>(255, null));
                return true;
            }

            return GetCobosData(_device);

        }

        /// <summary>
        /// The grid is emptied and switched to custom properties before the records are loaded. An
        /// exception thrown by LoadCobosDataToPropertyGrid for failed records propagates out, so
        /// true is returned only when every record decoded.
        /// </summary>
        public bool PopulatePropertyGrid(PropertyGridEx.PropertyGridEx propertyGrid)
        {
            propertyGrid.Item.Clear();
            propertyGrid.ShowCustomProperties = true;
            propertyGrid.Refresh();

            LoadCobosDataToPropertyGrid(_cobosData, propertyGrid);

            return true;
        }

        /// <summary>
        /// Opens the raw-data dialog modally over the owner, given the stored list itself rather
        /// than the copies the grid decodes. Decoding therefore never changes what this dialog
        /// shows.
        /// </summary>
        public void ShowData(UserControl owner)
        {
            new CobosViewRawData(_cobosData).ShowDialog(owner);
        }

        /// <summary>
        /// Requests each record in turn. The loop index i maps to command 0xE0 + i, and index 1 is
        /// skipped, so 0xE1 is never requested. A record that throws is logged and left out, and
        /// the remaining records are still read. The method returns false only if something outside
        /// the per-record try fails.
        /// </summary>
        public bool GetCobosData(Device cobDevice)
        {
            bool result = false;
            try
            {
                for (byte i = 0; i < 16; i++)
                {
                    if (i == 1) continue;

                    if (i <= 8)
                    {
                        byte cmd = (byte)(0xe0 + i);
                        // Record 0xE0 is read as 120 bytes and every other record as 126. The
                        // decoders' highest offsets fit these sizes: E0 ends at index 119, and E2
                        // and E5 end at index 125.
                        int len = cmd == 0xe0 ? 120 : 126;

                        try
                        {
                            // A null stream adds no entry for that command, so the grid later
                            // shows no category for it.
                            var stream = cobDevice.GetConfigurationRecord(cmd, true);
                            if (stream != null)
                            {
                                byte[] buf = new byte[len];
                                // The count returned by Read is not used. Any bytes the stream
                                // does not fill stay 0 as allocated, and the decoders then see
                                // them as zero values.
                                stream.Read(buf, 0, buf.Length);
                                _cobosData.Add(new Tuple<byte, byte[]>(cmd, buf));
                            }
                        }
                        catch (Exception e)
                        {
                            XToolResource.WriteToLogFile(string.Format("Exception in GetCobosData, command {0}:\n {1}", cmd, e), false);
                        }
                    }
                }

                result = true;
            }
            catch { result = false; }

            return result;
        }

        /// <summary>
        /// Decodes each record, catching exceptions per record so that one bad buffer (for example
        /// an index past the end, or an unexpected firmware ID in E7) does not stop the others. The
        /// read-only banner is added unless the status-record marker was seen. Collected error
        /// messages are then thrown as one exception, one message per line.
        /// </summary>
        private void LoadCobosDataToPropertyGrid(List<Tuple<byte, byte[]>> cobosData, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            bool statusRecords = false;
            List<string> errors = new List<string>();
            SetupRecords setupRecords = new SetupRecords();

            // Decoded from copies, as decoding writes into the buffers that View Raw Data shows.
            foreach (var cobosRecord in cobosData.ConvertAll(r => new Tuple<byte, byte[]>(r.Item1, (byte[])r.Item2?.Clone())))
            {
                // Commands with no case, and 0xE1, add nothing to the grid and leave their
                // SetupRecords slot unset.
                byte cmd = cobosRecord.Item1;
                try
                {
                    switch (cmd)
                    {
                        case 0xe0: setupRecords.E0 = ProcessSetupRecordE0(cobosRecord.Item2, propertyGrid); break;
                        case 0xe2: setupRecords.E2 = ProcessSetupRecordE2(cobosRecord.Item2, propertyGrid); break;
                        case 0xe3: setupRecords.E3 = ProcessSetupRecordE3(cobosRecord.Item2, propertyGrid); break;
                        case 0xe4: setupRecords.E4 = ProcessSetupRecordE4(cobosRecord.Item2, propertyGrid); break;
                        case 0xe5: setupRecords.E5 = ProcessSetupRecordE5(cobosRecord.Item2, propertyGrid); break;
                        case 0xe6: setupRecords.E6 = ProcessSetupRecordE6(cobosRecord.Item2, propertyGrid); break;
                        case 0xe7: setupRecords.E7 = ProcessSetupRecordE7(cobosRecord.Item2, propertyGrid); break;
                        case 0xe8: setupRecords.E8 = ProcessSetupRecordE8(cobosRecord.Item2, propertyGrid); break;
                        case 0xff:
                            AddToPropertyGrid(new CustomProperty("This device does not support status records!", "", true, "Not Supported", "", true), propertyGrid);
                            // Remembers that the marker was seen so that the later read-only
                            // banner is not added beside the "not supported" row.
                            statusRecords = true;
                            break;
                        case 0xe1: break;
                    }
                }
                catch (Exception e)
                {
                    XToolResource.WriteToLogFile("Exception in LoadXmlDocument:\n " + e, false);
                    errors.Add(e.Message);
                }
            }  //foreach 

            try
            {
                if (!statusRecords)
                {
                    // The two-space prefix on the category name is kept as shown. The banner is
                    // added after all record rows, and its own failure is ignored so it cannot
                    // hide the collected record errors.
                    AddToPropertyGrid(new CustomProperty("The information on this tab is not used by DeviceInstaller",
                        "It is for viewing purposes only",
                        true, "  THE DATA ON THIS TAB IS READONLY",
                        "Loading and reloading of the data on this tab will not affect the data seen in other parts of DeviceInstaller. "
                        + "Please reload the device info from the Device Info tab if you wish to refresh the data that DeviceInstaller uses.",
                        true), propertyGrid);
                }
            }
            catch { }

            // Thrown only after the banner has been posted, so the grid still holds every row that
            // decoded before the caller sees the exception.
            if (errors.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var m in errors)
                {
                    sb.AppendLine(m);
                }
                throw new Exception(sb.ToString());
            }
        }

        /// <summary>
        /// When called off the grid's UI thread, the add is posted with BeginInvoke to
        /// OnAddToPropertyGrid, which calls back here on the UI thread, where InvokeRequired is
        /// false, so the item is added directly. BeginInvoke returns at once, so rows can appear
        /// after the Process methods have returned.
        /// </summary>
        private void AddToPropertyGrid(CustomProperty cp, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            if (propertyGrid.InvokeRequired)
                propertyGrid.BeginInvoke((ProcessAddToPropertyGrid)OnAddToPropertyGrid, cp, propertyGrid);
            else
                propertyGrid.Item.Add(cp);
        }

        /// <summary>
        /// Target of the BeginInvoke post. It re-enters AddToPropertyGrid on the UI thread, where
        /// the direct add path is taken.
        /// </summary>
        private void OnAddToPropertyGrid(CustomProperty cp, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            AddToPropertyGrid(cp, propertyGrid);
        }

        /// <summary>
        /// Wireless settings. Byte 0 packs enable (bit 0), power (bits 1-2), rate (bits 3-5), auto
        /// rate (bit 6) and power management (bit 7). Byte 1 has ad hoc in bit 0 and the channel in
        /// bits 4-7. Byte 2 packs suite (bits 0-1), authentication (bits 2-4) and pairwise
        /// encryption (bits 5-7). The SSID is 33 bytes from offset 3, and the later fields sit at
        /// offsets 69 to 72.
        /// </summary>
        private SetupRecordE8 ProcessSetupRecordE8(byte[] buf, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            SetupRecordE8 s = new SetupRecordE8();
            string category = "Setup Record 8";

            s.WiFiEnable = (buf[0] & 0x01) == 1 ? true : false;
            s.TxPowerLevel = GetTxPowerLevel(buf[0]);
            s.TxDataRate = GetTxDataRate(buf[0]);
            s.AutoRate = (buf[0] & 0x40) == 0x40 ? "Auto Tx Data Rate" : "Fixed Tx Data Rate";
            s.PowerManagementEnable = (buf[0] & 0x80) == 0x80 ? true : false;
            s.AdHocNetwork = (buf[1] & 0x01) == 1 ? true : false;
            // The high nibble shifted down gives the channel, for example 0xB1 gives 11 (ad hoc
            // bit also set).
            s.AdHocNetworkCreationChannel = (buf[1] & 0xf0) >> 4;
            s.SecuritySuite = GetSecuritySuite(buf[2]);
            s.AuthenticationMethod = GetAuthMethod(buf[2]);
            s.PairwiseEncryptionMethod = GetPairwiseEncMethod(buf[2]);
            s.SSID = GetFixedLengthString(buf, 3, 33);
            s.GroupEncryptionMethod = GetGroupEncMethod(buf[69]);
            s.KeyLength = buf[70];
            // Only 0 is read as hexadecimal, and any other value shows as passphrase.
            s.KeyType = buf[71] == 0 ? "Hexidecimal" : "Passphrase";
            s.TxKeyIndexForWEP = buf[72];

            AddToPropertyGrid(new CustomProperty("WiFi Enable", s.WiFiEnable, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Tx Power Level", s.TxPowerLevel, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Tx Data Rate", s.TxDataRate, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Auto Rate", s.AutoRate, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Power Management Enable", s.PowerManagementEnable, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("AdHoc Network", s.AdHocNetwork, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("AdHoc Network Creation Channel", s.AdHocNetworkCreationChannel, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Security Suite", s.SecuritySuite, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Authentication Method", s.AuthenticationMethod, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Pairwise Encryption Method", s.PairwiseEncryptionMethod, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("SSID", s.SSID, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Group Encryption Method", s.GroupEncryptionMethod, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Key Length", s.KeyLength, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Key Type", s.KeyType, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Tx Key Index For WEP", s.TxKeyIndexForWEP, true, category, "", true), propertyGrid);

            return s;
        }

        /// <summary>
        /// Takes the whole byte, not a bit field, so any value above 4 shows as "Reserved".
        /// </summary>
        private string GetGroupEncMethod(byte b)
        {
            string result = "";
            switch (b)
            {
                case 0: result = "Invalid"; break;
                case 1: result = "WEP64/128"; break;
                case 2: result = "Invalid"; break;
                case 3: result = "TKIP"; break;
                case 4: result = "CCMP"; break;
                default: result = "Reserved"; break;
            }
            return result;
        }

        /// <summary>
        /// Bits 5-7 select the method. For example 0x85 gives (0x80 &gt;&gt; 5) = 4, which is CCMP,
        /// and values 5 to 7 show as "Reserved".
        /// </summary>
        private string GetPairwiseEncMethod(byte b)
        {
            string result = "";
            switch ((b & 0xe0) >> 5)
            {
                case 0: result = "None"; break;
                case 1: result = "WEP64"; break;
                case 2: result = "WEP128"; break;
                case 3: result = "TKIP"; break;
                case 4: result = "CCMP"; break;
                default: result = "Reserved"; break;

            }
            return result;
        }

        /// <summary>
        /// Bits 2-4 select the method. Only 0 and 1 have names, and 2 to 7 show as "Reserved". For
        /// example 0x85 gives (0x04 &gt;&gt; 2) = 1, which is Shared/PSK.
        /// </summary>
        private string GetAuthMethod(byte b)
        {
            string result = "";
            switch ((b & 0x1c) >> 2)
            {
                case 0: result = "None"; break;
                case 1: result = "Shared/PSK"; break;
                default: result = "Reserved"; break;
            }
            return result;
        }

        /// <summary>
        /// Uses bits 0-1, so all four possible values have a name.
        /// </summary>
        private string GetSecuritySuite(byte b)
        {
            string result = "";
            switch (b & 3)
            {
                case 0: result = "None"; break;
                case 1: result = "WEP"; break;
                case 2: result = "WPA"; break;
                case 3: result = "802.11i/WPA2"; break;
            }
            return result;
        }


        /// <summary>
        /// Bits 3-5 give eight codes. For example 0x19 gives (0x18 &gt;&gt; 3) = 3, which is 11
        /// Mbps.
        /// </summary>
        private string GetTxDataRate(byte b)
        {
            string result = "";
            switch ((b & 0x38) >> 3)
            {
                case 0: result = "1 Mpbs"; break;
                case 1: result = "2 Mbps"; break;
                case 2: result = "5.5 Mbps"; break;
                case 3: result = "11 Mbps"; break;
                case 4: result = "18 Mbps"; break;
                case 5: result = "24 Mbps"; break;
                case 6: result = "36 Mbps"; break;
                case 7: result = "54 Mbps"; break;
                default: result = "Invalid value";  break;
            }
            return result;
        }

        /// <summary>
        /// Bits 1-2 give four levels in 6 dBm steps. For example 0x05 gives (0x04 &gt;&gt; 1) = 2,
        /// which is 12 dBm.
        /// </summary>
        private string GetTxPowerLevel(byte b)
        {
            string result = "";
            switch ((b & 0x06) >> 1)
            {
                case 0: result = "0 dBm"; break;
                case 1: result = "6 dBm"; break;
                case 2: result = "12 dBm"; break;
                case 3: result = "18 dBm"; break;
            }
            return result;
        }

        /// <summary>
        /// The layout depends on the firmware type ID. X types other than X7 and X8 use three fixed
        /// option bytes at 0-2 plus signal levels at 123-125. X7 and X8 use two pin bytes, and W1,
        /// W3, W4, W6 and WA use ten. W8 uses four. Any other ID returns an empty record and adds
        /// no rows.
        /// </summary>
        private SetupRecordE7 ProcessSetupRecordE7(byte[] buf, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            SetupRecordE7 s = new SetupRecordE7();
            string category = "Setup Record 7";

            // The first test indexes two characters, so an ID shorter than two characters throws
            // here, and LoadCobosDataToPropertyGrid collects that as an error.
            string fwType = _device.FirmwareType.ID;

            if ((fwType[0] == 'X') && ((fwType[1] != '7') && (fwType[1] != '8')))
            {
                s.CP1Option = GetCP1Option(buf[0]);
                s.CP2Option = GetCP2Option(buf[1]);
                s.CP3Option = GetCP3Option(buf[2]);
                // Only the value 1 is read as active high; 0 and every other value show as active
                // low.
                s.LinkStatusSignalLevel = buf[123] == 0x1 ? "Acive High" : "Active Low";
                s.RS485TxenSignalLevel = buf[124] == 0x1 ? "Acive High" : "Active Low";
                s.UserIOSignalLevel = buf[125] == 0x1 ? "Acive High" : "Active Low";

                AddToPropertyGrid(new CustomProperty("CP1 Option", s.CP1Option, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("CP2 Option", s.CP2Option, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("CP3 Option", s.CP3Option, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("Link Status Signal Level", s.LinkStatusSignalLevel, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("RS485 TXEN Signal Level", s.RS485TxenSignalLevel, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("User I/O Signal Level", s.UserIOSignalLevel, true, category, "", true), propertyGrid);
            }
            else if (fwType == "X7" || fwType == "X8")
            {
                s.FunctionSelection = new StringCollection("CP");
                s.ActiveLevel = new StringCollection("CP");

                for (int i = 0; i < 2; i++)
                {
                    // For X7 and X8 only the low two bits choose the function, so codes 0 to 3 are
                    // possible. The same byte still goes whole to GetActiveLevel.
                    s.FunctionSelection.Add(GetFunctionSelection((byte)(buf[i] & 3)));
                    s.ActiveLevel.Add(GetActiveLevel(buf[i]));
                }

                AddToPropertyGrid(new CustomProperty("Function Selection", s.FunctionSelection, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("Active Level", s.ActiveLevel, true, category, "", true), propertyGrid);
            }
            else if (fwType == "W1" || fwType == "W3" || fwType == "W4" || fwType == "W6" || fwType == "WA")
            {
                s.FunctionSelection = new StringCollection("CP");
                s.ActiveLevel = new StringCollection("CP");

                for (int i = 0; i < 10; i++)
                {
                    // Here the whole byte goes to GetFunctionSelection, and the active level is
                    // read from its high nibble by GetActiveLevel.
                    s.FunctionSelection.Add(GetFunctionSelection(buf[i]));
                    s.ActiveLevel.Add(GetActiveLevel(buf[i]));
                }

                AddToPropertyGrid(new CustomProperty("Function Selection", s.FunctionSelection, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("Active Level", s.ActiveLevel, true, category, "", true), propertyGrid);
            }
            else if (fwType == "W8")
            {
                s.FunctionSelection = new StringCollection("CP");
                s.ActiveLevel = new StringCollection("CP");

                for (int i = 0; i < 4; i++)
                {
                    s.FunctionSelection.Add(GetFunctionSelection(buf[i]));
                    s.ActiveLevel.Add(GetActiveLevel(buf[i]));
                }

                AddToPropertyGrid(new CustomProperty("Function Selection", s.FunctionSelection, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("Active Level", s.ActiveLevel, true, category, "", true), propertyGrid);
            }

            return s;
        }

        /// <summary>
        /// Maps a pin function code from 0 to 14 to its name, and anything else to "Unknown
        /// Function Selection".
        /// </summary>
        private string GetFunctionSelection(byte b)
        {
            string result = "";

            switch (b)
            {
                case 0: result = "General Purpose Input"; break;
                case 1: result = "General Purpose Output"; break;
                case 2: result = "Modem Control Input Channel 0"; break;
                case 3: result = "Modem Control Output Channel 0"; break;
                case 4: result = "Modem Control Input Channel 1"; break;
                case 5: result = "Modem Control Output Channel 1"; break;
                case 6: result = "Status LED Channel 0"; break;
                case 7: result = "Status LED Channel 1"; break;
                case 8: result = "Diagnostics LED"; break;
                case 9: result = "RS485 Selection"; break;
                case 10: result = "RS485 2 Wire"; break;
                case 11: result = "General Purpose Input and Trigger Input"; break;
                case 12: result = "Reset to Defaults - Wireless"; break;
                case 13: result = "RS485 4 Wire"; break;
                case 14: result = "Reset to Deafults - Wired Ethernet"; break;
                default: result = "Unknown Function Selection"; break;
            }
            return result;
        }

        /// <summary>
        /// Active high only when all four high bits are set. For example 0xF1 is high and 0x71 is
        /// low.
        /// </summary>
        private string GetActiveLevel(byte b)
        {
            if ((b & 0xf0) == 0xf0)
                return "Active High";

            return "Active Low";
        }

        /// <summary>
        /// The three CP option tables share codes 12 and 13, while the other codes are specific to
        /// each pin. A code that is valid for a different pin, such as 2 here, shows as "Unknown
        /// Option".
        /// </summary>
        private string GetCP1Option(byte b)
        {
            string result = "";

            switch (b)
            {
                case 0: result = "CTS"; break;
                case 4: result = "IN1"; break;
                case 5: result = "OUT1"; break;
                case 10: result = "LED1"; break;
                case 12: result = "RS485_TXEN"; break;
                case 13: result = "LINK_STATUS"; break;
                default: result = "Unknown Option"; break;
            }

            return result;
        }

        private string GetCP2Option(byte b)
        {
            string result = "";

            switch (b)
            {
                case 2: result = "DCD"; break;
                case 6: result = "IN2"; break;
                case 7: result = "OUT2"; break;
                case 12: result = "RS485_TXEN"; break;
                case 13: result = "LINK_STATUS"; break;
                default: result = "Unknown Option"; break;
            }

            return result;
        }

        private string GetCP3Option(byte b)
        {
            string result = "";

            switch (b)
            {
                case 1: result = "RTS"; break;
                case 3: result = "DTR"; break;
                case 8: result = "IN3"; break;
                case 9: result = "OUT3"; break;
                case 11: result = "LED3"; break;
                case 12: result = "RS485_TXEN"; break;
                case 13: result = "LINK_STATUS"; break;
                default: result = "Unknown Option"; break;
            }

            return result;
        }

        /// <summary>
        /// The domain name uses bytes 0-23, followed by three 34-byte trigger blocks at 24, 58 and
        /// 92. The last block ends at index 124, within the 126-byte record.
        /// </summary>
        private SetupRecordE6 ProcessSetupRecordE6(byte[] buf, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            SetupRecordE6 s = new SetupRecordE6();
            string category = "Setup Record 6";

            s.DomainName = GetFixedLengthString(buf, 0, 24);

            s.Triggers = new TriggerInfoCollection();

            s.Triggers.Add(CreateTrigger(1, buf, 24));
            s.Triggers.Add(CreateTrigger(2, buf, 58));
            s.Triggers.Add(CreateTrigger(3, buf, 92));

            AddToPropertyGrid(new CustomProperty("Domain Name", s.DomainName, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Triggers", s.Triggers, true, category, "", true), propertyGrid);
            return s;
        }

        /// <summary>
        /// Reads one trigger block at start. Bytes +0 and +1 are the pin mask and compare, +2 is
        /// the serial state (0 means compare on), +3 and +4 are the compare bytes shown in hex, and
        /// the message starts at +5. The priority is at +28, and the two little-endian intervals
        /// are at +29 and +31.
        /// </summary>
        private TriggerInfo CreateTrigger(int n, byte[] buf, int start)
        {
            return new TriggerInfo()
                {
                    ConfigurationPinMask = GetTriggerMask(buf[start]),
                    ConfigurationPinCompare = GetTriggerCompare(buf[start + 1]),
                    SerialState = buf[start + 2] == 0 ? "Serial Compare is on" : "Serial Compare is off",
                    SerialCompare = string.Format("0x{0:X}, 0x{1:X}", buf[start + 3], buf[start + 4]),
                    Message = GetFixedLengthString(buf, start + 5, 24),
                    Priority = buf[start + 28] == 1 ? "High" : "Normal",
                    MinimumInterval = GetShort(buf, start + 29),
                    MaximumInterval = GetShort(buf, start + 31),
                };
        }

        /// <summary>
        /// Bits 0-2 give CP1 to CP3. For example 5 gives "Trigger on: CP1 active, CP2 inactive, CP3
        /// active".
        /// </summary>
        private string GetTriggerCompare(byte b)
        {
            return 
                ((b & 1) == 1 ? "Trigger on: CP1 active" : "Trigger on: CP1 inactive")
                + ((b & 2) == 2 ? ", CP2 active" : ", CP2 inactive")
                + ((b & 4) == 4 ? ", CP3 active" : ", CP3 inactive");
        }

        /// <summary>
        /// Same bit layout as GetTriggerCompare, but it reports whether each pin takes part in the
        /// condition rather than its level.
        /// </summary>
        private string GetTriggerMask(byte b)
        {
            return 
                ((b & 1) == 1 ? "Trigger condition: CP1 used" : "Trigger condition: CP1 not used")
                + ((b & 2) == 2 ? ", CP2 used" : ", CP2 not used")
                + ((b & 4) == 4 ? ", CP3 used" : ", CP3 not used");
        }

        /// <summary>
        /// Mail settings. The server IP is at bytes 0-3, followed by two 49-byte recipients at 4
        /// and 53.
        /// </summary>
        private SetupRecordE5 ProcessSetupRecordE5(byte[] buf, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            SetupRecordE5 s = new SetupRecordE5();
            string category = "Setup Record 5";

            s.MailServerIpAddress = GetIpAddress(buf, 0);
            s.Recipient1 = GetFixedLengthString(buf, 4, 49);
            s.Recipient2 = GetFixedLengthString(buf, 53, 49);
            // Unit name follows the recipients, 24 bytes at 102.
            s.UnitName = GetFixedLengthString(buf, 102, 24);

            AddToPropertyGrid(new CustomProperty("Mail Server IP Address", s.MailServerIpAddress, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Recipient 1", s.Recipient1, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Recipient 2", s.Recipient2, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Unit Name", s.UnitName, true, category, "", true), propertyGrid);

            return s;
        }

        /// <summary>
        /// Changes every 0xFF in the range to 0 in the caller's buffer, then decodes the bytes as
        /// UTF-8 and trims NULs from both ends. For example 'A','B',0xFF,0xFF gives "AB". Because
        /// it writes into buf, a later read of the same bytes sees 0 where 0xFF was.
        /// </summary>
        private string GetFixedLengthString(byte[] buf, int start, int length)
        {
            for (int i = start; i < (start + length); i++)
            {
                if (buf[i] == 0xff)
                    buf[i] = 0;
            }
            return System.Text.Encoding.UTF8.GetString(buf, start, length).Trim(new char[] { '\0' });
        }

        /// <summary>
        /// OEM data. The ID is at bytes 0-3, the MAC at 4-9, the country code at 10 and a length
        /// byte at 32. The four optional strings start at 33 and are added as rows only when the
        /// length byte is non-zero.
        /// </summary>
        private SetupRecordE4 ProcessSetupRecordE4(byte[] buf, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            SetupRecordE4 s = new SetupRecordE4();
            string category = "Setup Record 4";

            s.OemId = GetFixedLengthString(buf, 0, 4);

            s.OemMacAddress = "";
            // A first MAC byte of 0 is taken to mean no OEM MAC, and the field stays empty. Bytes
            // 5-9 are then not checked.
            if (buf[4] != 0)
            {
                s.OemMacAddress = string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", buf[4], buf[5], buf[6], buf[7], buf[8], buf[9]);
            }

            s.CountryCode = GetCountryCode(buf[10]);

            // Preset to empty so that the rows added when buf[32] > 0 still have a value if
            // GetOemStrings returns early on 0xFF.
            s.SetupMenuSplash = "";
            s.SnmpSysDescName = "";
            s.InitialSingleCharacter = "";
            s.DhcpName = "";

            if (buf[32] == 0)
            {
                s.LengthOfConfigParams = "No Parameters";
            }
            else
            {
                s.LengthOfConfigParams = buf[32].ToString();
                GetOemStrings(buf, 33, s);
            }

            AddToPropertyGrid(new CustomProperty("OEM ID", s.OemId, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("OEM MAC Address", s.OemMacAddress, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Country Code", s.CountryCode, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Length of Configuration Parameters", s.LengthOfConfigParams, true, category, "", true), propertyGrid);

            if (buf[32] > 0)
            {
                AddToPropertyGrid(new CustomProperty("Setup Menu Splash String", s.SetupMenuSplash, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("SNMP System Description name", s.SnmpSysDescName, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("Initial Single Character, Output on Serial Port at Bootup", s.InitialSingleCharacter, true, category, "", true), propertyGrid);
                AddToPropertyGrid(new CustomProperty("DHCP Name", s.DhcpName, true, category, "", true), propertyGrid);
            }
            return s;
        }

        private void GetOemStrings(byte[] buf, int n, SetupRecordE4 E4)
        {
            // A leading 0xFF marks an erased area. All four strings then keep the empty values set
            // by the caller.
            if (buf[n] == 0xff) return;  //there are no oem values

            int ndx = n;

            // The four strings lie back to back from index 33 and all end by the end of the record,
            // so a long first string leaves less room for the rest.
            E4.SetupMenuSplash = GetNextString(buf, ref ndx, buf.Length);
            E4.SnmpSysDescName = GetNextString(buf, ref ndx, buf.Length);
            E4.InitialSingleCharacter = GetNextString(buf, ref ndx, buf.Length);
            E4.DhcpName = GetNextString(buf, ref ndx, buf.Length);
        }

        /// <summary>
        /// Reads single-byte characters up to a 0 terminator or maxNdx, then steps past the
        /// terminator so ndx points at the next string. Each byte is cast straight to char, so it
        /// is not UTF-8 decoded as in GetFixedLengthString.
        /// </summary>
        private string GetNextString(byte[] buf, ref int ndx, int maxNdx)
        {
            // Example: bytes 'A','B',0,'C',0 with ndx = 0 give "AB" and leave ndx = 3. The next
            // call gives "C" and leaves ndx = 5.
            StringBuilder sb = new StringBuilder();
            // ndx < maxNdx is tested before buf[ndx] is read, so maxNdx may be the buffer's length.
            while (ndx < maxNdx && buf[ndx] != 0)
            {
                sb.Append((char)buf[ndx++]);
            }

            // Steps over the 0 terminator only when one was found before maxNdx. A string that
            // runs to the end leaves ndx at maxNdx, so later calls return empty strings.
            if (ndx < maxNdx)
                ndx++;

            return sb.ToString();
        }

        /// <summary>
        /// Codes 0 to 5 have two-letter names, and any other code is shown with its number.
        /// </summary>
        private string GetCountryCode(byte n)
        {
            string result = "";
            switch (n)
            {
                case 0: result = "US"; break;
                case 1: result = "FR"; break;
                case 2: result = "JP"; break;
                case 3: result = "OT(hers)"; break;
                case 4: result = "SP"; break;
                case 5: result = "CA"; break;
                default: result = "Unknown Code: " + n; break;
            }
            return result;
        }

        /// <summary>
        /// Network settings. After the retry counter and timeout come twelve 6-byte host entries
        /// from offset 3 to 74, then start characters, Ethernet mode, MTU, service port, ARP
        /// timeout, DHCP name part two, HTTP and SMTP ports, and two flag bytes at 116 and 117.
        /// </summary>
        private SetupRecordE3 ProcessSetupRecordE3(byte[] buf, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            SetupRecordE3 s = new SetupRecordE3();
            string category = "Setup Record 3";

            s.HostlistRetryCounter = buf[0];
            s.HostlistRetryTimeout = GetShort(buf, 1);

            s.Hostlist = new StringCollection("Host");
            for (int i = 0; i < 12; i++)
            {
                // Each entry is a 4-byte IP followed by a 2-byte little-endian port. For example i
                // = 2 gives start = 15, with the IP in bytes 15-18 and the port in bytes 19-20.
                int start = i * 6 + 3;
                s.Hostlist.Add(GetIpAddress(buf, start) + ":" + GetPort(buf, start + 4));
            }

            s.StartCharChannel1 = (char)buf[75];
            s.StartCharChannel2 = (char)buf[76];
            s.EthernetSpeedAndDuplex = GetEthernet(buf[77]);

            s.MtuSize = GetShort(buf, 78);
            // A stored MTU of 0 is displayed as 1400 rather than 0.
            if (s.MtuSize == 0)
            {
                s.MtuSize = 1400;
            }

            int servicePort = GetShort(buf, 80);
            // A stored 0 is displayed as 0x77FE. Any other value is shown in hex, for example
            // 0x77FF stays "0x77FF".
            s.ServicePortNumber = servicePort == 0 ? "0x77FE" : string.Format("0x{0:X}", servicePort);
            s.ArpCacheTimeout = GetShort(buf, 100);

            int len = 8;
            Convert255To0(buf, 102, len);
            s.DhcpNameLast8Bytes = GetFixedLengthString(buf, 102, len);
            s.HttpPortNumber = GetShort(buf, 110);
            s.SmtpPortNumber = GetShort(buf, 112);

            // Each flag is a single bit tested with != 0, so any other bits in bytes 116 and 117
            // are ignored.
            s.HighPerformanceEnabled = (buf[116] & 0x80) != 0;
            s.MonitorModeEntryAtBootupDisabled = (buf[116] & 0x40) != 0;
            s.LowPerformanceEnabled = (buf[116] & 0x20) != 0;
            s.SendInModemModeChannel2Disabled = (buf[116] & 0x08) != 0;
            s.SendInModemModeChannel1Diabled = (buf[116] & 0x04) != 0;
            s.AutoIncSourcePortChannel2Enabled = (buf[116] & 0x02) != 0;
            s.AutoIncSourcePortChannel1Enabled = (buf[116] & 0x01) != 0;
            s.SendIpAddressChannel2Disabled = (buf[117] & 0x02) != 0;
            s.SendIpAddressChannel1Disabled = (buf[117] & 0x01) != 0;
             
            AddToPropertyGrid(new CustomProperty("Hostlist Retry Counter", s.HostlistRetryCounter, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Hostlist Retry Timeout", s.HostlistRetryTimeout, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Hostlist", s.Hostlist, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Start Character Serial Channel 1", s.StartCharChannel1, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Start Character Serial Channel 2", s.StartCharChannel2, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Ethernet Speed & Duplex", s.EthernetSpeedAndDuplex, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("MTU Size", s.MtuSize, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("0x77FE Service Port Number", s.ServicePortNumber, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("ARP Cache Timeout", s.ArpCacheTimeout, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("DHCP Name (Second 8 bytes)", s.DhcpNameLast8Bytes, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("HTTP Port Number", s.HttpPortNumber, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("SMTP Port Number", s.SmtpPortNumber, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("High Performance Enabled", s.HighPerformanceEnabled, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Monitor Mode Entry @ Bootup Disabled", s.MonitorModeEntryAtBootupDisabled, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Low Performance Enabled", s.LowPerformanceEnabled, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Send +++ in Modem Mode for Channel 2 Disabled", s.SendInModemModeChannel2Disabled, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Send +++ in Modem Mode for Channel 1 Disabled", s.SendInModemModeChannel1Diabled, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Auto Increment Source Port for Channel 2 Enabled", s.AutoIncSourcePortChannel2Enabled, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Auto Increment Source Port for Channel 1 Enabled", s.AutoIncSourcePortChannel1Enabled, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Send IP Address after ring in Modem Mode for Channel 2 Diabled", s.SendIpAddressChannel2Disabled, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Send IP Address after ring in Modem Mode for Channel 1 Diabled", s.SendIpAddressChannel1Disabled, true, category, "", true), propertyGrid);

            return s;
        }

        /// <summary>
        /// Little-endian 16-bit read: buf[n] is the low byte. For example 0x10, 0x27 gives 0x2710 =
        /// 10000. The result is never negative.
        /// </summary>
        private int GetShort(byte[] buf, int n)
        {
            return buf[n + 1] << 8 | buf[n];
        }

        /// <summary>
        /// Code 1 has no name, so it shows as "Invalid Value: 1", the same as codes above 5.
        /// </summary>
        private string GetEthernet(byte n)
        {
            string result = "";
            switch (n)
            {
                case 0: result = "Auto-negotiation (default)"; break;
                case 2: result = "10 Mbps half-duplex"; break;
                case 3: result = "10 Mbps full-duplex"; break;
                case 4: result = "100 Mbps half-duplex"; break;
                case 5: result = "100 Mbps full-duplex"; break;
                default: result = "Invalid Value: " + n; break;
            }
            return result;
        }

        /// <summary>
        /// Names record. The whole 126-byte buffer has its 0xFF bytes changed to 0 first, then
        /// three 33-byte names are read at 27, 60 and 93, the last ending at index 125.
        /// </summary>
        private SetupRecordE2 ProcessSetupRecordE2(byte[] buf, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            SetupRecordE2 s = new SetupRecordE2();
            string category = "Setup Record 2";

            Convert255To0(buf, 0, 126);

            s.SerialPort1Name = GetFixedLengthString(buf, 27, 33);
            s.SerialPort2Name = GetFixedLengthString(buf, 60, 33);
            s.DeviceName = GetFixedLengthString(buf, 93, 33);

            AddToPropertyGrid(new CustomProperty("Serial Port 1 Name", s.SerialPort1Name, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Serial Port 2 Name", s.SerialPort2Name, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Device Name", s.DeviceName, true, category, "", true), propertyGrid);

            return s;
        }

        /// <summary>
        /// Sets every 0xFF in the length bytes from start to 0.
        /// </summary>
        private void Convert255To0(byte[] buf, int start, int length)
        {
            for (int i = start; i < start + length; i++)
            {
                if (buf[i] == 0xff)
                    buf[i] = 0;
            }
        }

        /// <summary>
        /// Base settings, 120 bytes. The device IP is at 0-3, flags at byte 5, subnet host bits at
        /// byte 6, keep-alive at 7, a 4-byte password at 8 and the gateway at 12. One or two
        /// 48-byte channel blocks follow from 16, and the bytes from 112 to 119 end the record.
        /// </summary>
        private SetupRecordE0 ProcessSetupRecordE0(byte[] buf, PropertyGridEx.PropertyGridEx propertyGrid)
        {
            SetupRecordE0 s = new SetupRecordE0();
            string category = "Setup Record 0";

            // Passes deviceAddress so that byte 2 equal to 4 yields the DHCP/BOOTP text instead of
            // an address. GetSubNetMask recognises that text.
            s.IpAddress = GetIpAddress(buf, 0, true);
            // Bit 6 of byte 5 selects the connector and bit 2 selects bridging mode.
            s.Connector = (buf[5] & 0x40) == 0 ? EthernetConnector.RJ45 : EthernetConnector.CX;
            s.BridgingMode = (buf[5] & 4) == 0 ? false : true;
            s.SubnetMask = GetSubNetMask(s.IpAddress, buf[6]);
            s.TcpKeepAliveValidRange = buf[7];
            s.TelnetConfigPassword = GetFixedLengthString(buf, 8, 4);
            s.GatewayAddress = GetIpAddress(buf, 12);

            s.ChannelParameters = new ChannelParametersCollection();
            s.ChannelParameters.Add(new ChannelParameters());
            // A second channel block is decoded only for devices reporting more than one port.
            // Block 1 covers 16-63 and block 2 covers 64-111, so two blocks stop exactly at the
            // shared 112 field.
            if (_device.NumberOfPorts > 1)
            {
                s.ChannelParameters.Add(new ChannelParameters());
            }

            int cpStart = 16;

            foreach (ChannelParameters cp in s.ChannelParameters)
            {
                ProcessChannelParameters(cp, buf, cpStart);
                cpStart += 48;
            }

            // The token ring address and the DHCP name share offset 112; GetFixedLengthString already sets
            // 0xFF bytes to 0 in the first 6 bytes before the DHCP name is read.
            s.TokenRingAdministeredAddress = GetFixedLengthString(buf, 112, 6);

            Convert255To0(buf, 112, 8);
            s.DhcpNameFirst8Bytes = GetFixedLengthString(buf, 112, 8);

            AddToPropertyGrid(new CustomProperty("IP Address", s.IpAddress, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Ethernet Connector", s.Connector, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Is Bridging Mode", s.BridgingMode, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Subnet Mask", s.SubnetMask, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("TCP KeepAlive Valid Range", s.TcpKeepAliveValidRange, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Telnet Config Password", s.TelnetConfigPassword, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Gateway Address", s.GatewayAddress, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Channel Parameters", s.ChannelParameters, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("Token Ring Administered Address", s.TokenRingAdministeredAddress, true, category, "", true), propertyGrid);
            AddToPropertyGrid(new CustomProperty("DHCP Name (First 8 bytes)", s.DhcpNameFirst8Bytes, true, category, "", true), propertyGrid);

            return s;
        }

        /// <summary>
        /// Decodes one 48-byte channel block relative to start. Byte 12 is read by five decoders,
        /// each using its own bits, and byte 18 by both flush-mode decoders. The terminal name or
        /// password is the last 16 bytes, from +32.
        /// </summary>
        private void ProcessChannelParameters(ChannelParameters cp, byte[] buf, int start)
        {
            cp.LineMode = CreateLineMode(buf, start);
            cp.LineSpeed = GetLineSpeed(buf[start + 1]);
            cp.FlowControl = GetFlowControl(buf[start + 2]);
            cp.LocalTcpPortByte = ToDecAndHex(GetShort(buf, start + 4));
            cp.RemoteTcpPortByte = ToDecAndHex(GetShort(buf, start + 6));
            cp.RemoteIpAddress = GetIpAddress(buf, start + 8);
            cp.ConnectionAcceptance = GetConnectionAcceptance(buf[start + 12]);
            cp.ResponseOnSerialToConnect = GetResponseOnConnect(buf[start + 12]);
            cp.ActiveConnectionStartup = GetActiveConnectionStartup(buf[start + 12]);
            cp.DataType = GetDatagramType(buf[start + 12]);
            cp.ModemMode = GetModemMode(buf[start + 12]);
            cp.DisconnectConfiguration = GetDisconnectConfiguration(buf[start + 13]);
            cp.DisconnectWithInactivityTimeoutMinutes = buf[start + 14];
            cp.DisconnectWithInactivityTimeoutSeconds = buf[start + 15];
            // Unlike GetShort this pair is big-endian: +16 is the high byte. For example 0x0D,
            // 0x0A gives 0x0D0A.
            cp.SendChar = buf[start + 16] << 8 | buf[start + 17];
            cp.FlushMode_InputBuffer_SerialToNework = GetFlushModeInput(buf[start + 18]);
            cp.FlushMode_OutputBuffer_NetworkToSerial = GetFlushModeOutput(buf[start + 18]);
            cp.PackControlByte = GetPackControlByte(buf[start + 19]);
            cp.TerminalNameOrPassword = GetFixedLengthString(buf, start + 32, 16);
        }

        /// <summary>
        /// Example: 10001 gives "10001 (0x2711)".
        /// </summary>
        private string ToDecAndHex(int v)
        {
            return string.Format("{0} (0x{1:X})", v, v);
        }

        /// <summary>
        /// Bits 0-1 give the idle time, bits 2-3 the trailing character count (a value of 3 adds no
        /// line), bit 4 the 2-byte sendchar and bit 5 the immediate send. For example 0x21 gives
        /// the 52 ms line and "No trailing chars", plus "Send immediate after Sendchar".
        /// </summary>
        private StringCollection GetPackControlByte(byte b)
        {
            StringCollection result = new StringCollection("Byte");
            if ((b & 3) == 0) { result.Add("Idle time to force transmit: 12 ms (avg)"); }
            else if ((b & 3) == 1) { result.Add("Idle time to force transmit: 52 ms (avg)"); }
            else if ((b & 3) == 2) { result.Add("Idle time to force transmit: 250 ms (avg)"); }
            else if ((b & 3) == 3) { result.Add("Idle time to force transmit: 5 s"); }
            
            if ((b & 12) == 0) { result.Add("No trailing chars after sendchar(s)"); }
            else if (((b & 12) >> 2) == 1) { result.Add("One trailing char after sendchar(s)"); }
            else if (((b & 12) >> 2) == 2) { result.Add("Two trailing chars after sendchar(s)"); }

            if ((b & 16) == 0x10) { result.Add("Sendchar define 2-byte sequence"); }

            if ((b & 32) == 0x20) { result.Add("Send immediate after Sendchar"); }

            return result;
        }

        /// <summary>
        /// Reads bits 4-6 of the flush byte, while GetFlushModeOutput reads bits 0-2 and 7 of the
        /// same byte. With none of these bits set the collection is empty.
        /// </summary>
        private StringCollection GetFlushModeInput(byte b)
        {
            StringCollection result = new StringCollection("Mode");

            if ((b & 0x10) == 0x10) result.Add("Clear with active connect (through serial)");
            if ((b & 0x20) == 0x20) result.Add("Clear with passive connect (from network)");
            if ((b & 0x40) == 0x40) result.Add("Clear at time of disconnect");

            return result;
        }

        private StringCollection GetFlushModeOutput(byte b)
        {
            StringCollection result = new StringCollection("Mode");

            if ((b & 0x01) == 0x01) result.Add("Clear with active connect");
            if ((b & 0x02) == 0x02) result.Add("Clear with passive connect through network");
            if ((b & 0x04) == 0x04) result.Add("Clear at time of disconnect");
            if ((b & 0x80) == 0x80) result.Add("Alternate Packing Algorithm");

            return result;
        }

        /// <summary>
        /// Bit 7 always yields one of two DTR lines, and bit 3 always yields one of two hard
        /// disconnect lines. The bit 6 / bit 4 pair adds a line only when exactly one of the two is
        /// set. Bits 5 and 0 add lines only when set.
        /// </summary>
        private StringCollection GetDisconnectConfiguration(byte b)
        {
            StringCollection result = new StringCollection("Config");

            if ((b & 0x80) == 0x80) { result.Add("Disconnect with DTR drop"); }
            else if ((b & 0x80) == 0) { result.Add("Ignore DTR"); }

            if ((b & 0x40) == 0x40 && (b & 0x10) == 0) { result.Add("Terminal type of telnet set/queried"); }
            else if ((b & 0x40) == 0 && (b & 0x10) == 0x10) { result.Add("Disconnect with DTR drop"); }

            if ((b & 0x8) == 0) { result.Add("Hard disconnect"); }
            else if ((b & 0x08) == 0x08) { result.Add("Disable hard disconnect"); }

            if ((b & 0x20) == 0x20) { result.Add("State LED off with connection"); }
            if ((b & 0x01) == 0x01) { result.Add("Check for CTRL-D to disconnect"); }

            return result;
        }

        /// <summary>
        /// The tests are tried in order and the first match wins. For example 0x16 has bit 4 and
        /// bits 1-2 set and gives "With Echo", while 0x06 gives "Without Echo".
        /// </summary>
        private string GetModemMode(byte b)
        {
            if ((b & 0x10) == 0x10 && (b & 0x06) == 0x06) return "With Echo";
            else if ((b & 0x10) == 0x00 && (b & 0x06) == 0x06) return "Without Echo";
            else if ((b & 0x0e) == 0x0e) return "Modem result codes";
            else if ((b & 0x06) == 0x06) return "Textual modem result codes";
            else if ((b & 0x07) == 0x07) return "Numeric modem result code";
            return "Unknown";
        }

        /// <summary>
        /// Only bits 2-3 both set are named. Otherwise the masked value, which can be 0, 4 or 8, is
        /// appended to "Unknown: ".
        /// </summary>
        private string GetDatagramType(byte b)
        {
            if ((b & 0x0c) == 0x0c) { return "Directed UDP"; }
            return "Unknown: " + (b & 0x0c);
        }

        private string GetActiveConnectionStartup(byte b)
        {
            string result = "";
            if ((b & 0xf0) == 2) { return "Hostlist"; }

            // The low nibble selects the start-up mode. Values 6 to 15 fall to the default, whose
            // text shows the byte shifted right by five.
            switch (b & 0x0f)
            {
                case 0: result = "No Active connection start-up"; break;
                case 1: result = "Start connection with any character on serial line"; break;
                case 2: result = "Start connection with active-going DTR line"; break;
                case 3: result = "Start connection with a specific character on serial line"; break;
                case 4: result = "Manual connection start-up ('C' + address)"; break;
                case 5: result = "Autostart outbound connection"; break;
                default: result = "unknown: " + (b >> 5); break;
            }

            return result;
        }

        /// <summary>
        /// Bit 4 alone decides between a character response and silence.
        /// </summary>
        private string GetResponseOnConnect(byte b)
        {
            if ((b & 0x10) != 0) { return "Character response (C=connect,D=disconnect,N=not available/unreachable)"; }
            return "Nothing (quiet)";
        }

        /// <summary>
        /// The top three bits select the mode. For example 0xC0 gives (0xC0 &gt;&gt; 5) &amp; 7 =
        /// 6, which is "Accept". Values 3, 4, 5 and 7 show as unknown with that same number.
        /// </summary>
        private string GetConnectionAcceptance(byte b)
        {
            string result = "";

            switch ((b >> 5) & 7)
            {
                case 0: result = "Never accept incoming"; break;
                case 1: result = "Use hostlist"; break;
                case 2: result = "Accept incoming with active DTR only"; break;
                case 6: result = "Accept"; break;
                default: result = "unknown: " + (b >> 5); break;
            }
            return result;
        }

        /// <summary>
        /// The whole byte is the code. Only 0, 1, 2 and 5 are named, and anything else is shown
        /// with its number.
        /// </summary>
        private string GetFlowControl(byte b)
        {
            string result = "";
            switch (b)
            {
                case 0: result = "No flow control"; break;
                case 1: result = "XON/XOFF flow control in both directions"; break;
                case 2: result = "Hardware handshake with RTS/CTS lines"; break;
                case 5: result = "XON/XOFF, pass characters to host"; break;
                default: result = "unknown: " + b; break;
            }

            return result;
        }

        /// <summary>
        /// Codes are not in speed order: 0 to 7 go down from 38400 to 300, then 8 to 12 are the
        /// higher rates. For example 8 is 115200 and 12 is 921600.
        /// </summary>
        private string GetLineSpeed(byte b)
        {
            string result = "";

            switch (b)
            {
                case 0: result = "38400"; break;
                case 1: result = "19200"; break;
                case 2: result = "9600"; break;
                case 3: result = "4800"; break;
                case 4: result = "2400"; break;
                case 5: result = "1200"; break;
                case 6: result = "600"; break;
                case 7: result = "300"; break;
                case 8: result = "115200"; break;
                case 9: result = "57600"; break;
                case 10: result = "230400"; break;
                case 11: result = "460800"; break;
                case 12: result = "921600"; break;
                default: result = "unknown: " + b; break;
            }

            return result;
        }

        /// <summary>
        /// Builds a "interface: data,parity,stop" text from one byte. For example 0x4C gives bits
        /// 0-1 = 0, bits 2-3 = 3, bits 4-5 = 0 and bits 6-7 = 1, which is "RS-232C: 8,N,1". Bit
        /// patterns the comments list as reserved or leave out produce "err" in their place.
        /// </summary>
        private string CreateLineMode(byte[] buf, int start)
        {
            byte b = buf[start];
            StringBuilder sb = new StringBuilder();

            // Lowest 2 bits = Low level interface 00=RS232C, 01=RS422/RS485, 11=RS-485 2-wire
            sb.Append(((b & 3) == 3) ? "RS-485 2-wire: " : ((b & 3) == 1) ? "RS-422/485: " : ((b & 3) == 0) ? "RS-232C: " : "err");

            // Bits 2-3 = Data mode 01=reserved, 10=7 bits, 11=8 bits
            sb.Append((((b & 12) >> 2) == 3) ? "8" : (((b & 12) >> 2) == 2) ? "7" : "err");

            // Bits 4-5 = Parity 00=none, 01=even, 11=odd
            sb.Append((((b & 48) >> 4) == 3) ? ",O" : (((b & 48) >> 4) == 1) ? ",E" : (((b & 48) >> 4) == 0) ? ",N" : ",err");

            // Bits 6-7 = Stop Bits 01=1 stop bit, 11=2 stop bits
            sb.Append((((b & 192) >> 6) == 3) ? ",2" : (((b & 192) >> 6) == 1) ? ",1" : ",err");

            return sb.ToString();
        }

        /// <summary>
        /// When the device address is the DHCP/BOOTP text (which starts with "Conf"), there is no
        /// address to parse, so null is passed with the host bits. Otherwise the displayed address
        /// string is parsed back and passed in.
        /// </summary>
        private string GetSubNetMask(string ipAddrStr, int subnetHostBits)
        {
            if (ipAddrStr.StartsWith("Conf"))
            {
                if (subnetHostBits == 0) return "Need to fix this";

                return Lormerio.Platforms.SubnetConverter.GetSubnetAddress(null, subnetHostBits).ToString();
            }
            return Lormerio.Platforms.SubnetConverter.GetSubnetAddress(System.Net.IPAddress.Parse(ipAddrStr), subnetHostBits).ToString();
        }

        private string GetIpAddress(byte[] buf, int n, bool deviceAddress = false)
        {
            // Only the device's own address in record 0 can come from DHCP or BOOTP, shown when its
            // byte 2 is 4; every other address shows its own bytes.
            if (deviceAddress && buf[2] == 4) { return "Configured via DHCP or BOOTP"; }

            try
            {
                uint val = (uint)(buf[n + 3] << 24 | buf[n + 2] << 16 | buf[n + 1] << 8 | buf[n]);
                return new System.Net.IPAddress(val).ToString();
            }
            catch { }

            // Reached only if building the address throws, for example when n + 3 lies past the
            // end of the buffer. The empty string then becomes the field's value.
            return "";
        }

        /// <summary>
        /// Ports are shown in decimal from a little-endian pair. For example 0x50, 0x00 gives "80".
        /// </summary>
        private string GetPort(byte[] buf, int n)
        {
            return GetShort(buf, n).ToString();
        }

    }
}
