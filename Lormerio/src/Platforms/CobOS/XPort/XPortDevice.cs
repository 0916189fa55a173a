/*
 * XPortDevice adds three configuration records to Device. Record 5 holds the mail server address,
 * the recipients and the unit name; record 6 holds the domain name and the triggers; record 7 is a
 * block of configurable pins. Each record has Load/Save methods over a fixed binary layout.
 * GetConfiguration fills the records after the base records load, and the property setters mark
 * the matching record dirty so that NumModifiedRecords and SetConfiguration can send them back,
 * one record per call. PinEnumTypeConverter supplies the property grid with each pin's allowed
 * choices, and drops RS485_TXEN unless the device is an XPort485Device and no other pin already
 * holds it. WiPortIAPDevice instead reads one setup record, keeps its raw bytes, and rebuilds that
 * record around the edited IP, subnet and gateway when saving.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.ComponentModel;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Timers;

using Timer = System.Threading.Timer;

using Lormerio.Platforms;
using Lormerio.Common;
using Lormerio.Network;

namespace Lormerio.Platforms.CobOS.XPort
{
	#region XPortDevice
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class XPortDevice : Device, ICustomTypeDescriptor
	{
		//enums
		public class PinEnumTypeConverter : TypeConverter
		{
			public override bool IsValid(ITypeDescriptorContext context, object value)
			{
				return base.IsValid (context, value);
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}
			
			/// <summary>
			/// With both supported and exclusive returning true, the grid offers only the names
			/// from GetStandardValues and accepts no free text.
			/// </summary>
			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return true;
			}
		
			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{			
				// The list starts as every name of the property's own enum. For a multi-selection
				// the instance is an array, and the first selected device decides what is removed;
				// an empty selection gets the full list unchanged.
				string[] values = Enum.GetNames(context.PropertyDescriptor.PropertyType);
				XPortDevice device;
				if (context.Instance is Array)
				{
					Array array = (Array)context.Instance;
					if (array.Length == 0)
					{
						return new StandardValuesCollection(Enum.GetNames(context.PropertyDescriptor.PropertyType));
					}
					device = (XPortDevice)array.GetValue(0);
				}
				else
				{
					device = (XPortDevice)context.Instance;
				}
				
				// Example: on an XPort485Device with Pin2 set to RS485_TXEN, the Pin1 and Pin3
				// lists both lose RS485_TXEN, so the grid lets at most one pin take it. On any
				// type other than exactly XPort485Device, it is removed from all three lists.
				if (context.PropertyDescriptor.PropertyType == typeof(Pin1Option))
				{
					if (device.GetType() != typeof(XPort485Device) ||
						device.m_pin2 == Pin2Option.RS485_TXEN ||
						device.m_pin3 == Pin3Option.RS485_TXEN)
					{
						values = RemoveFromStringArray(values, Enum.GetName(context.PropertyDescriptor.PropertyType, Pin1Option.RS485_TXEN));
					}
				}
				else if (context.PropertyDescriptor.PropertyType == typeof(Pin2Option))
				{
					if (device.GetType() != typeof(XPort485Device) ||
						device.m_pin1 == Pin1Option.RS485_TXEN ||
						device.m_pin3 == Pin3Option.RS485_TXEN)
					{
						values = RemoveFromStringArray(values, Enum.GetName(context.PropertyDescriptor.PropertyType, Pin2Option.RS485_TXEN));
					}
				}
				else if (context.PropertyDescriptor.PropertyType == typeof(Pin3Option))
				{
					if (device.GetType() != typeof(XPort485Device) ||
						device.m_pin1 == Pin1Option.RS485_TXEN ||
						device.m_pin2 == Pin2Option.RS485_TXEN)
					{
						values = RemoveFromStringArray(values, Enum.GetName(context.PropertyDescriptor.PropertyType, Pin3Option.RS485_TXEN));
					}
				}
				
				return new StandardValuesCollection(values);
			}
			
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				return base.CanConvertTo (context, destinationType);
			}
			
			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				return (string)base.ConvertTo (context, culture, value, destinationType);
			}
			
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				if (sourceType == typeof(string))
				{
					return true;
				}
				else
				{
					return false;
				}			
			}
			
			/// <summary>
			/// Only strings are accepted (see CanConvertFrom), and the value is parsed as a name of
			/// the property's enum type, so a name that is not in that enum makes Enum.Parse throw.
			/// </summary>
			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object val)
			{
				return Enum.Parse(context.PropertyDescriptor.PropertyType, (string)val);
			}
		}

		//2-byte
		private Pin1Option m_pin1;
		private Pin2Option m_pin2;
		private Pin3Option m_pin3;
		
		//1-bit
		internal UserIO m_userIO;
		internal RS485_TXEN m_rs485_txen;
		
		//other flags
		private bool m_cts;
		/// <summary>
		/// These per-signal flags, with m_cts above, are the bytes that follow the pin selections
		/// in record 7. UpdatePinStates derives them from the pins, while LoadConfiguration7 sets
		/// them directly from the stream.
		/// </summary>
		private bool m_rts;
		private bool m_dcd;
		private bool m_dtr;
		private bool m_in1;
		private bool m_out1;
		private bool m_in2;
		private bool m_out2;
		private bool m_in3;
		private bool m_out3;
		private bool m_led1;
		private bool m_led3;
		private bool m_rs485_txen_bool;
		
		/// <summary>
		/// Holds 108 bytes, bytes 16 through 123 of record 7, exactly as read, so that
		/// SaveConfiguration7 writes back what LoadConfiguration7 read.
		/// </summary>
		private byte[] m_rec7_16_123;
		
		//record 5...email notification 1/2
		private IPAddress m_mailServer;
		private string m_unitName;

		//record 6...email notification 2/2
		private string m_domainName;

		//record 5 and 6
		private EmailRecipientCollection m_recipientCollection;
		internal EmailTriggerCollection m_triggerCollection;

		/// <summary>
		/// Dirty flags for records 5, 6 and 7. Property setters raise them, and SetConfiguration
		/// clears each one once that record has been sent.
		/// </summary>
		public bool m_modified5;
		public bool m_modified6;
		public bool m_modified7;		

		public XPortDevice(IPAddress ipaddr, byte[] initdata, DeviceFinder finder) : base()
		{
			//initialize record fields here in the constructor
			//because the .Net CF is really unpredictable when to initialize these fields.
			Init(ipaddr, initdata, finder);

			// Init runs first; after it the pins default to IN1, IN2 and IN3. UpdatePinStates is
			// not called here, so every pin flag stays false until a pin setter or
			// LoadConfiguration7 changes it.
			m_pin1 = Pin1Option.IN1;
			m_pin2 = Pin2Option.IN2;
			m_pin3 = Pin3Option.IN3;

			m_rec7_16_123 = new byte[108];
			
			m_mailServer = new IPAddress(0);
		
			
			// Two recipients and three triggers are created because records 5 and 6 are loaded and
			// saved by indexing positions 0-1 and 0-2 directly. These counts must stay in step
			// with those methods.
			m_recipientCollection = new EmailRecipientCollection();
			m_recipientCollection.Add(new EmailRecipient(this));
			m_recipientCollection.Add(new EmailRecipient(this));

			m_triggerCollection = new EmailTriggerCollection();
			m_triggerCollection.Add(new EmailTrigger(this, 0));
			m_triggerCollection.Add(new EmailTrigger(this, 1));
			m_triggerCollection.Add(new EmailTrigger(this, 2));

			m_230BaudAvailable = true;
			
			m_modified5 = false;;
			m_modified6 = false;;
			m_modified7 = false;
		}

		public override bool IsPropertyVisible(PropertyDescriptor pd)
		{
			if (pd.Name == "ConfigurablePins")
			{
				if (!m_configPinsAvailable)
					return false;
			}

			//hiding customizable email notification fields
			if (pd.Name == "MailServer" || pd.Name == "Recipients" || pd.Name == "Triggers" || pd.Name == "DomainName" || pd.Name == "UnitName")
			{
				if (!m_emailTriggerAvailable)
					return false;
			}

			//hiding RS485
			if (pd.Name == "RS485_TXEN")
			{
				// RS485_TXEN is hidden unconditionally, before the base visibility check is
				// reached.
				return false;
			}

			return base.IsPropertyVisible(pd);
		}

		//removes item from an array of strings while preserving the original array
		public static string[] RemoveFromStringArray(string[] strArray, string str)
		{
			// The copy is one element shorter and is returned only when the loop reaches the last
			// element. If str is absent, the copy fills before the last element, the loop breaks,
			// and the input is returned. Example: removing "OUT1" from {"IN1","OUT1","LED1"} gives
			// {"IN1","LED1"}; removing "CTS" from {"IN1","LED1"} returns the input array itself.
			if (strArray.Length != 0)
			{
				string[] newArray = new string[strArray.Length - 1];
				int newArrayCount = 0;
				int count;
				for (count = 0; count < strArray.Length; count++)
				{
					if (strArray[count] != str)
					{
						if (newArrayCount == strArray.Length - 1)
						{
							break;
						}
						newArray[newArrayCount++] = strArray[count];
					}
					if (count == strArray.Length - 1)
					{
						return newArray;
					}
				}
			}
			return strArray;		
		}

		//updates pin states based on pin selections
		//this function exists so that the user does not enable pin states manually
		private void UpdatePinStates()
		{
			// All flags are cleared first so that a function chosen earlier does not stay set
			// after its pin changes. Each pin then sets at most one flag, and any of the three
			// pins can set the shared RS485 flag.
			m_cts = false;
			m_rts = false;
			m_dcd = false;
			m_dtr = false;
			m_in1 = false;
			m_out1 = false;
			m_in2 = false;
			m_out2 = false;
			m_in3 = false;
			m_out3 = false;
			m_led1 = false;
			m_led3 = false;
			m_rs485_txen_bool = false;

			switch (m_pin1)
			{
				case (Pin1Option.CTS):
					m_cts = true;
					break;
				case (Pin1Option.IN1):
					m_in1 = true;
					break;
				case (Pin1Option.LED1):
					m_led1 = true;
					break;
				case (Pin1Option.OUT1):
					m_out1 = true;
					break;
				case (Pin1Option.RS485_TXEN):
					m_rs485_txen_bool = true;
					break;
			}

			switch (m_pin2)
			{
				case (Pin2Option.DCD):
					m_dcd = true;
					break;
				case (Pin2Option.IN2):
					m_in2 = true;
					break;
				case (Pin2Option.OUT2):
					m_out2 = true;
					break;
				case (Pin2Option.RS485_TXEN):
					m_rs485_txen_bool = true;
					break;
			}

			switch (m_pin3)
			{
				case (Pin3Option.DTR):
					m_dtr = true;
					break;
				case (Pin3Option.IN3):
					m_in3 = true;
					break;
				case (Pin3Option.LED3):
					m_led3 = true;
					break;
				case (Pin3Option.OUT3):
					m_out3 = true;
					break;
				case (Pin3Option.RTS):
					m_rts = true;
					break;
				case (Pin3Option.RS485_TXEN):
					m_rs485_txen_bool = true;
					break;
			}
		}

		//Optional Device Methods
		public override void LoadConfiguration3(Stream stream)
		{
			base.LoadConfiguration3(stream);
		}

		public override void SaveConfiguration3(Stream stream)
		{
			base.SaveConfiguration3(stream);
		}
		
		/// <summary>
		/// Record 5 is a 4-byte mail server address, then the two recipient addresses in collection
		/// order at width 49, then the unit name at width 24. SaveConfiguration5 writes the same
		/// sequence.
		/// </summary>
		public virtual void LoadConfiguration5(Stream stream)
		{			
			BinaryReader reader = new BinaryReader(stream);
			
			m_mailServer = new IPAddress(reader.ReadUInt32());

			m_recipientCollection[0].m_emailAddress = ReadString(stream, 49);
			m_recipientCollection[1].m_emailAddress = ReadString(stream, 49);
			
			m_unitName = ReadString(stream, 24);
		}
		
		public virtual void SaveConfiguration5(Stream stream)
		{				
			BinaryWriter writer = new BinaryWriter(stream);				
			
			writer.Write(Util.IPToUInt32(m_mailServer));

			WriteString(stream, m_recipientCollection[0].m_emailAddress, 49);
			WriteString(stream, m_recipientCollection[1].m_emailAddress, 49);
			
			WriteString(stream, m_unitName, 24);
		}
		
		protected void LoadConfiguration6(Stream stream)
		{			
			// Record 6 is a width-24 domain name followed by each trigger's own section, in the
			// order 0, 1, 2.
			m_domainName = ReadString(stream, 24);

			for (int i=0;i<3;i++)
			{
				m_triggerCollection[i].LoadConfiguration(stream);
			}			
		}
		
		protected void SaveConfiguration6(Stream stream)
		{				
			WriteString(stream, m_domainName, 24);

			for (int i=0;i<3;i++)
			{
				m_triggerCollection[i].SaveConfiguration(stream);
			}
		}
		
		public virtual void LoadConfiguration7(Stream stream)
		{
			// Record 7 is three pin bytes, then thirteen flag bytes where only 0x80 counts as
			// true, then the 108 pass-through bytes, then the RS485 and user I/O polarity bytes,
			// where only 0x01 means ActiveHigh.
			m_pin1 = (Pin1Option)Util.CheckEnum(typeof(Pin1Option), stream.ReadByte(), 0);
			m_pin2 = (Pin2Option)Util.CheckEnum(typeof(Pin2Option), stream.ReadByte(), 2);
			m_pin3 = (Pin3Option)Util.CheckEnum(typeof(Pin3Option), stream.ReadByte(), 1);

			m_cts = stream.ReadByte() == 0x80;
			m_rts = stream.ReadByte() == 0x80;
			m_dcd = stream.ReadByte() == 0x80;
			m_dtr = stream.ReadByte() == 0x80;
			m_in1 = stream.ReadByte() == 0x80;
			m_out1 = stream.ReadByte() == 0x80;
			m_in2 = stream.ReadByte() == 0x80;
			m_out2 = stream.ReadByte() == 0x80;
			m_in3 = stream.ReadByte() == 0x80;
			m_out3 = stream.ReadByte() == 0x80;
			m_led1 = stream.ReadByte() == 0x80;
			m_led3 = stream.ReadByte() == 0x80;
			m_rs485_txen_bool = stream.ReadByte() == 0x80;

			stream.Read(m_rec7_16_123, 0, 108);
			
			// At end of stream ReadByte returns -1, which casts to 0xFF and so gives ActiveLow.
			// The same -1 also makes any flag read above come out false.
			if ((byte)stream.ReadByte() == 0x01)
			{
				m_rs485_txen = RS485_TXEN.ActiveHigh;
			}
			else
			{
				m_rs485_txen = RS485_TXEN.ActiveLow;
			}

			if ((byte)stream.ReadByte() == 0x01)
			{
				m_userIO = UserIO.ActiveHigh;
			}
			else
			{
				m_userIO = UserIO.ActiveLow;
			}
		}
		
		public virtual void SaveConfiguration7(Stream stream)
		{
			// Writes the layout that LoadConfiguration7 reads: flags as 0x80 or 0x00, and
			// polarities as their enum values.
			stream.WriteByte((byte)m_pin1);
			stream.WriteByte((byte)m_pin2);
			stream.WriteByte((byte)m_pin3);

			stream.WriteByte((byte)(m_cts ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_rts ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_dcd ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_dtr ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_in1 ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_out1 ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_in2 ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_out2 ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_in3 ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_out3 ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_led1 ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_led3 ? 0x80 : 0x00));
			stream.WriteByte((byte)(m_rs485_txen_bool ? 0x80 : 0x00));
			
			stream.Write(m_rec7_16_123, 0, 108);
				
			stream.WriteByte((byte)m_rs485_txen);
			stream.WriteByte((byte)m_userIO);
		}

		public override void GetConfiguration()
		{
			// ConfigValid is false while the records load and is set true only at the end, so an
			// exception from the base or from any loader leaves it false.
			ConfigValid = false;
			StatusValid = true;

			base.GetConfiguration();

			Stream stream;
			// The extra records are read with ids 0xE5 to 0xE7 but written with 0xC5 to 0xC7. A
			// null stream skips that loader, and its fields keep their current values.
			stream = GetConfigurationRecord(0xE5, false);
			if (stream != null)
			{
				LoadConfiguration5(stream);
			}
			
			stream = GetConfigurationRecord(0xE6, false);
			if (stream != null)
			{
				LoadConfiguration6(stream);
			}			
			
			stream = GetConfigurationRecord(0xE7, false);
			if (stream != null)
			{
				LoadConfiguration7(stream);
			}
			
			ConfigValid = true;
		}

		public override int NumModifiedRecords()
		{
			// Adds one for each dirty extra record to the base count. Example: a base count of 1
			// with records 5 and 7 dirty gives 3.
			int numChanged = base.NumModifiedRecords();

			if (m_modified5)
			{
				numChanged++;
			}

			if (m_modified6)
			{
				numChanged++;
			}

			if (m_modified7)
			{
				numChanged++;
			}

			return numChanged;
		}

		public override int SetConfiguration()
		{
			// Sends at most one record per call: any base record first, then records 5, 6 and 7 in
			// that order. Example: with only records 5 and 7 dirty, three calls return 1, 1 and
			// then 0, and only the final call clears m_modified.
			int writeRecord = base.SetConfiguration();
			if (writeRecord > 0)
			{
				return writeRecord;
			}
			else if (m_modified5)
			{
				Stream stream = new MemoryStream();
				SaveConfiguration5(stream);
				SetConfigurationRecord(0xC5, stream);

				m_modified5 = false;
				return 1;
			}
			else if (m_modified6)
			{
				Stream stream = new MemoryStream();
				SaveConfiguration6(stream);
				SetConfigurationRecord(0xC6, stream);

				m_modified6 = false;
				return 1;
			}
			else if (m_modified7)
			{
				Stream stream = new MemoryStream();
				SaveConfiguration7(stream);
				SetConfigurationRecord(0xC7, stream);

				m_modified7 = false;
				return 1;
			}
			else
			{
				m_modified = false;
				return 0;
			}
		}

		[Category("4. OEM Configurable Pins"), Description("The OEM-selectable function of configurable pin #1."), TypeConverter(typeof(PinEnumTypeConverter))]
		public Pin1Option Pin1
		{
			get { return m_pin1; }
			// Each pin setter recomputes the derived flags before marking record 7 dirty, so the
			// flags that SaveConfiguration7 writes match the new selection.
			set { m_pin1 = value; UpdatePinStates(); m_modified7 = true; }
		}

		[Category("4. OEM Configurable Pins"), Description("The OEM-selectable function of configurable pin #2."), TypeConverter(typeof(PinEnumTypeConverter))]
		public Pin2Option Pin2
		{
			get { return m_pin2; }
			set { m_pin2 = value; UpdatePinStates(); m_modified7 = true; }
		}

		[Category("4. OEM Configurable Pins"), Description("The OEM-selectable function of configurable pin #3."), TypeConverter(typeof(PinEnumTypeConverter))]
		public Pin3Option Pin3
		{
			get { return m_pin3; }
			set { m_pin3 = value; UpdatePinStates(); m_modified7 = true; }
		}

		[Category("4. OEM Configurable Pins"), Description("For I/O pins, whether the active state is indicated as low or high."), DefaultValue(UserIO.ActiveLow)]
		public UserIO UserIO
		{
			get { return m_userIO; }
			// Both polarity settings are stored in record 7, so changing either one dirties the
			// same record as the pins.
			set { m_userIO = value; m_modified7 = true; }
		}

		[Category("4. OEM Configurable Pins"), Description("For RS485_TXEN signal level, whether the active state is indicated as low or high."), DefaultValue(RS485_TXEN.ActiveLow)]
		public RS485_TXEN RS485_TXEN
		{
			get { return m_rs485_txen; }
			set { m_rs485_txen = value; m_modified7 = true; }
		}

		[Category("2. Email Notification"), Description("IP address of the SMTP email server."), TypeConverter(typeof(IPAddressTypeConverter))]
		public IPAddress MailServer
		{
			get { return m_mailServer; }
			set { m_mailServer = value; m_modified5=true;}
		}

		[Category("2. Email Notification"), Description("The unit name, used for when sending the email.  Up to 24 characters.")]
		public string UnitName
		{
			get { return m_unitName; }
			// The 24-character limit matches the width of UnitName in record 5. The check runs
			// before the assignment, so if it throws, neither the field nor the dirty flag
			// changes.
			set { ValidateStringLength(value, 24); m_unitName = value; m_modified5 = true; }
		}

		[Category("2. Email Notification"), Description("The domain name, used for when sending the email.  Up to 24 characters.")]
		public string DomainName
		{
			get { return m_domainName; }
			// Same rule as UnitName, but the domain name is stored in record 6 and marks that
			// record dirty.
			set { ValidateStringLength(value, 24); m_domainName = value; m_modified6 = true; }
		}

		[Category("2. Email Notification"), Description("Recipients to which email is to be sent."), Editor(typeof(EnhancedCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)), MergableProperty(false)]
		public EmailRecipientCollection Recipients
		{
			get { return m_recipientCollection; }
		}

		[Category("2. Email Notification"), Description("Trigger conditions that cause email to be sent."), Editor(typeof(EnhancedCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)), MergableProperty(false)]
		public EmailTriggerCollection Triggers
		{
			get { return m_triggerCollection; }
		}
		
		public override bool IsPropertyEnabled(PropertyDescriptor pd)
		{
			if (pd.Name == "UserIO")
			{
				// UserIO matters only when some pin is a plain input or output. Example: with the
				// pins set to CTS, DCD and RTS, it is disabled.
				if (Pin1 == Pin1Option.IN1 || Pin1 == Pin1Option.OUT1 ||
					Pin2 == Pin2Option.IN2 || Pin2 == Pin2Option.OUT2 ||
					Pin3 == Pin3Option.IN3 || Pin3 == Pin3Option.OUT3)
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			return base.IsPropertyEnabled(pd);
		}
	}
		#endregion XPortDevice
	
		#region WiPortIAPDevice
	/// <summary>
	/// Wireless variant whose configuration is one setup record. Its GetConfiguration and
	/// SetConfiguration replace the inherited versions without calling them, so records 5 to 7 are
	/// neither read nor written here.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class WiPortIAPDevice : XPortDevice, ICustomTypeDescriptor
	{
		/// <summary>
		/// Raw bytes of the record last read by GetConfiguration, used as the template for writes.
		/// It is null until that call, so SetConfiguration depends on GetConfiguration having run
		/// first.
		/// </summary>
		private byte[] setupRecord;

		public WiPortIAPDevice(IPAddress ipaddr, byte[] initdata, DeviceFinder finder) : base(ipaddr, initdata, finder)
		{
			setupRecord = null;

			m_isWireless = true;
		}

		public override void GetConfiguration()
		{
			Stream stream;

			stream = GetConfigurationRecord(0xF8, false);
			// A missing record marks the device offline and throws, instead of leaving setupRecord
			// unset.
			if (stream == null)
			{
				OnlineStatus = OnlineStatus.Offline;
				throw new Exception(EvletixResource.GetString("Exception", "ConfigNotReceived"));
			}

			LoadConfiguration0(stream);

			// Rewinds so that the copy covers the record from its first byte, however far
			// LoadConfiguration0 read.
			stream.Seek(0, SeekOrigin.Begin);
			BinaryReader reader = new BinaryReader(stream);
			setupRecord = reader.ReadBytes((int)stream.Length);
		}
		
		public override int SetConfiguration()
		{
			if (m_modified0) 
			{
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream);

				// The rebuilt record is bytes 0-3 IP address, 4-5 copied, byte 6 host-bit count,
				// 7-11 copied, 12-15 gateway, and 16 onward copied, so it keeps the length that
				// was read.
				writer.Write(Util.IPToUInt32(m_ipAddressConfig));
				writer.Write(setupRecord, 4, 2);
				
				// When no subnet was ever set, one is derived from the IP address before the
				// host-bit count is computed from the pair.
				if (m_subnet == null)
				{
					//gets the correct subnet when subnet converter was not a part
					//of the user experience
					m_subnet = SubnetConverter.GetSubnetAddress(m_ipAddressConfig, 0);
				}

				byte hostbits = SubnetConverter.GetHostBits(m_ipAddressConfig, m_subnet);
				writer.Write(hostbits);
				
				writer.Write(setupRecord, 7, 5);

				if (m_gateway == null)
				{
					// A missing gateway is written as four zero bytes so that the copied tail
					// still starts at offset 16.
					uint value = 0;
					writer.Write(value);
				}
				else
				{
					writer.Write(Util.IPToUInt32(m_gateway));
				}

				writer.Write(setupRecord, 16, setupRecord.Length-16);

				// Written under id 0xFD after being read as 0xF8. Returning 1 reports the single
				// record sent; m_modified itself is not cleared here.
				SetConfigurationRecord(0xFD, stream);

				m_modified0 = false;
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}
		#endregion WiPortIAPDevice
}
