using System;
using System.IO;
using System.Collections;
using System.Text;

namespace Lormerio.Platforms.CobOS.XPort
{
    /// <summary>
    /// A respresentation of a trigger to send an email when some condition has arisen.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EmailTrigger : GlobalizedObject
    {
        public XPortDevice m_device;
        internal int m_index;
        internal string m_message;
        /// <summary>
        /// Always three entries, one per input pin. Pin1 to Pin3 and the load/save loops index 0 to
        /// 2 directly.
        /// </summary>
        internal EmailTriggerCondition[] m_conditions;
        internal EmailTriggerPriority m_priority;
        internal UInt16 m_minNotificationInterval;
        internal UInt16 m_renotificationInterval;
        internal byte m_serialState;
        internal byte m_serialCompare1;
        internal byte m_serialCompare2;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">XPortDevice.</param>
        /// <param name="index">Index into the collection.</param>
        public EmailTrigger(XPortDevice device, int index)
        {
            m_device = device;
            m_index = index;
            m_priority = EmailTriggerPriority.Low;
            // A new trigger has every pin disabled and Low priority until a configuration is
            // loaded.
            m_conditions = new EmailTriggerCondition[3] {EmailTriggerCondition.None, EmailTriggerCondition.None, EmailTriggerCondition.None};
        }

        /// <see cref="GlobalizedObject.IsWiPort()"/>
        public override bool IsWiPort()
        {
            return base.IsWiPort();
        }

        /// <see cref="GlobalizedObject.IsPropertyVisible()"/>
        public override bool IsPropertyVisible(System.ComponentModel.PropertyDescriptor pd)
        {
            return base.IsPropertyVisible(pd);
        }

        /// <see cref="GlobalizedObject.IsPropertyEnabled()"/>
        public override bool IsPropertyEnabled(System.ComponentModel.PropertyDescriptor pd)
        {
            return base.IsPropertyEnabled(pd);
        }

        /// <see cref="GlobalizedObject.reorderList()"/>
        public override System.ComponentModel.PropertyDescriptorCollection reorderList(System.ComponentModel.PropertyDescriptorCollection pdc)
        {
            return base.reorderList(pdc);
        }

        /// <summary>
        /// Returns a string based on the message, or the index if message is null or empty.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Falls back to a localized label numbered from 1, so index 0 displays as "...1".
            if ((m_message != null) && (m_message.Length != 0))
            return m_message;
            else
            return Lormerio.Common.EvletixResource.GetString("CollectionForm", "EmailTrigger") + (m_index + 1);
        }

        /// <summary>
        /// Parses the specified stream and updates the email trigger's configuration.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public virtual void LoadConfiguration(Stream stream)
        {
            // The read order must mirror SaveConfiguration exactly: the five mask and serial
            // bytes, then the 24-byte message slot, then priority, then two 16-bit intervals.
            // BinaryReader reads these little-endian.
            BinaryReader reader = new BinaryReader(stream);
            byte enableMask = reader.ReadByte();
            byte activeMask = reader.ReadByte();
            m_serialState = reader.ReadByte();
            m_serialCompare1 = reader.ReadByte();
            m_serialCompare2 = reader.ReadByte();
            m_message = m_device.ReadString(stream, 24);
            byte priority = reader.ReadByte();
            // Only the byte 0x01 means High. Any other value, including unknown ones, loads as
            // Low.
            if (priority == 0x01) m_priority = EmailTriggerPriority.High;
            else m_priority = EmailTriggerPriority.Low;
            m_minNotificationInterval = reader.ReadUInt16();
            m_renotificationInterval = reader.ReadUInt16();
            // Bit i of each mask belongs to pin i + 1. A pin is Active only when both its enable
            // and active bits are set, and Inactive when only the enable bit is set. An active bit
            // without the enable bit is read as None. For example, enable 0x05 with active 0x01
            // gives Pin1 Active, Pin2 None and Pin3 Inactive.
            for (int i = 0; i < 3; i++)
            {
                byte mask = (byte)(1 << i);
                if (((enableMask & mask) != 0) && ((activeMask & mask) != 0)) m_conditions[i] = EmailTriggerCondition.Active;
                else if ((enableMask & mask) != 0) m_conditions[i] = EmailTriggerCondition.Inactive;
                else m_conditions[i] = EmailTriggerCondition.None;
            }
        }

        /// <summary>
        /// Writes the current email trigger's configuration to the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public virtual void SaveConfiguration(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            // Both masks start at zero, so the clearing cases below leave bits unchanged. Bits 3
            // to 7 are always written as zero.
            byte enableMask = 0;
            byte activeMask = 0;
            for (int i = 0; i < 3; i++)
            {
                byte mask = (byte)(1 << i);
                switch (m_conditions[i])
                {
                    case EmailTriggerCondition.Active:
                        enableMask |= mask;
                        activeMask |= mask;
                        break;
                    case EmailTriggerCondition.Inactive:
                        enableMask |= mask;
                        activeMask &= (byte)~mask;
                        break;
                    case EmailTriggerCondition.None:
                        enableMask &= (byte)~mask;
                        activeMask &= (byte)~mask;
                        break;
                }
            }
            writer.Write(enableMask);
            writer.Write(activeMask);
            writer.Write(m_serialState);
            writer.Write(m_serialCompare1);
            writer.Write(m_serialCompare2);
            // Field order here must stay identical to LoadConfiguration, or the following fields
            // shift.
            m_device.WriteString(stream, m_message, 24);
            // Writes the enum's numeric value. On reload, only 0x01 is read back as High.
            writer.Write((byte)m_priority);
            // BinaryWriter writes each UInt16 as two bytes, little-endian, matching ReadUInt16 on
            // load.
            writer.Write(m_minNotificationInterval);
            writer.Write(m_renotificationInterval);
        }

        /// <summary>
        /// a condition that triggers email to be sent.
        /// </summary>
        [System.ComponentModel.Category("Conditions"),
        System.ComponentModel.DefaultValue(EmailTriggerCondition.None),
        System.ComponentModel.TypeConverter(typeof(ReplaceUnderlineEnumTypeConverter)),
        System.ComponentModel.Description("A condition that triggers email to be sent.")]
        public EmailTriggerCondition Pin1
        {
            get
            {
                return m_conditions[0];
            }
            set
            {
                m_conditions[0] = value;
                // Every setter raises both device flags so the trigger section and the collection
                // are both treated as changed.
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        ///a condition that triggers email to be sent.
        /// </summary>
        [System.ComponentModel.Category("Conditions"),
        System.ComponentModel.DefaultValue(EmailTriggerCondition.None),
        System.ComponentModel.TypeConverter(typeof(ReplaceUnderlineEnumTypeConverter)),
        System.ComponentModel.Description("A condition that triggers email to be sent.")]
        public EmailTriggerCondition Pin2
        {
            get
            {
                return m_conditions[1];
            }
            set
            {
                m_conditions[1] = value;
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        /// a condition that triggers email to be sent.
        /// </summary>
        [System.ComponentModel.Category("Conditions"),
        System.ComponentModel.DefaultValue(EmailTriggerCondition.None),
        System.ComponentModel.TypeConverter(typeof(ReplaceUnderlineEnumTypeConverter)),
        System.ComponentModel.Description("A condition that triggers email to be sent.")]
        public EmailTriggerCondition Pin3
        {
            get
            {
                return m_conditions[2];
            }
            set
            {
                m_conditions[2] = value;
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        /// This method is called whenever the serial comparison bytes are changed.
        /// </summary>
        private void UpdateSerialState()
        {
            // When both compare bytes are zero, the state becomes 0x03; any nonzero byte resets it
            // to 0. This depends on the setter storing the new byte before calling here.
            if ((m_serialCompare1 == 0) && (m_serialCompare2 == 0)) m_serialState = 0x01 + 0x02;
            else
            {
                m_serialState = 0;
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        /// the first byte of a two-byte sequence monitored on the serial port, in hexadecimal format.
        /// </summary>
        [System.ComponentModel.Category("Conditions"),
        System.ComponentModel.DefaultValue("00"),
        System.ComponentModel.Description("The first byte of a two-byte sequence monitored on the serial port, in hexadecimal format.")]
        public string SerialCompare1
        {
            get
            {
            return m_serialCompare1.ToString("X2");
            }
            set
            {
                // Accepts hex without a prefix, such as "1B". Non-hex text throws FormatException
                // and values above FF throw OverflowException; in both cases the stored byte is
                // left unchanged.
                m_serialCompare1 = byte.Parse(value, System.Globalization.NumberStyles.HexNumber);
                UpdateSerialState();
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        /// the second byte of a two-byte sequence monitored on the serial port, in hexadecimal format.
        /// </summary>
        [System.ComponentModel.Category("Conditions"),
        System.ComponentModel.DefaultValue("00"),
        System.ComponentModel.Description("The second byte of a two-byte sequence monitored on the serial port, in hexadecimal format.")]
        public string SerialCompare2
        {
            get
            {
                return m_serialCompare2.ToString("X2");
            }
            set
            {
                // Same parsing rules as SerialCompare1; the state update then reads both bytes, so
                // their order of assignment does not matter.
                m_serialCompare2 = byte.Parse(value, System.Globalization.NumberStyles.HexNumber);
                UpdateSerialState();
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        /// The message contained in the body of the email.
        /// </summary>
        [System.ComponentModel.Category("Email Trigger"),
        System.ComponentModel.Description("The message contained in the body of the email.")]
        public string Message
        {
            get
            {
                return m_message;
            }
            set
            {
                // The length check runs before the field is assigned, and 24 matches the slot size
                // used by Read/WriteString in the configuration stream.
                this.m_device.ValidateStringLength(value, 24);
                m_message = value;
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        /// The priority level of the email.
        /// </summary>
        [System.ComponentModel.Category("Email Trigger"), 
        System.ComponentModel.TypeConverter(typeof(ReplaceUnderlineEnumTypeConverter)),
        System.ComponentModel.Description("The priority level of the email.")]
        public EmailTriggerPriority Priority
        {
            get
            {
                return m_priority;
            }
            set
            {
                m_priority = value;
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        /// The minimal notification interval, in seconds.
        /// </summary>
        [System.ComponentModel.Category("Email Trigger"),
        System.ComponentModel.Description("The minimal notification interval, in seconds.")]
        public UInt16 MinimumNotificationInterval
        {
            get
            {
                return m_minNotificationInterval;
            }
            set
            {
                // The full UInt16 range is allowed here, 0 to 65535 seconds, with no further limit
                // applied.
                m_minNotificationInterval = value;
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }

        /// <summary>
        /// The re-notification interval, in seconds.
        /// </summary>
        [System.ComponentModel.Category("Email Trigger"),
        System.ComponentModel.Description("The re-notification interval, in seconds.")]
        public UInt16 RenotificationInterval
        {
            get
            {
                return m_renotificationInterval;
            }
            set
            {
                m_renotificationInterval = value;
                m_device.m_modified6 = true;
                m_device.m_collectionModified = true;
            }
        }
    }

    /// <summary>
    /// A list of email triggers.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EmailTriggerCollection : System.Collections.ReadOnlyCollectionBase
    {
        /// <summary>
        /// Gets an indexer of an <see cref="EmailTrigger"/> in this collection.
        /// </summary>
        /// <value>The <see cref="EmailTrigger"/>.</value>
        /// <remarks>The index ranges from zero to <see cref="System.Collections.CollectionBase.Count"/> minus one.</remarks>
        public EmailTrigger this[int index]
        {
            get { return (EmailTrigger)InnerList[index]; }
        }

        /// <summary>
        /// Adds a <see cref="EmailTrigger"/> to this collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(EmailTrigger item)
        {
            // The collection is read-only to outside callers except through Add; duplicates and
            // nulls are not rejected.
            InnerList.Add(item);
        }
    }
}
