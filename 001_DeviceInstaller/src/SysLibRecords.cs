using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace Lormerio.Platforms.Evolution.SysLib
{
	// The config and status XML of an XPortAR device, as XmlSerializer reads it:
	// <configrecord><configgroup name="" instance=""><configitem name="" instance=""><value name="">text</value>...
	// and the same with statusrecord/statusgroup/statusitem.

	public class configrecord
	{
		[XmlElement("configgroup")]
		public List<configgroup> configgroups;
	}

	public class configgroup
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string instance;
		[XmlElement("configitem")]
		public List<configitem> configitems;
	}

	public class configitem
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string instance;
		[XmlElement("value")]
		public itemValues values;
	}

	public class statusrecord
	{
		[XmlElement("statusgroup")]
		public List<statusgroup> statusgroups;
	}

	public class statusgroup
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string instance;
		[XmlElement("statusitem")]
		public List<statusitem> statusitems;
	}

	public class statusitem
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string instance;
		[XmlElement("value")]
		public itemValues values;
	}

	/// <summary>
	/// An item's values; the grid shows them as one line, "name: value, ...".
	/// </summary>
	[TypeConverter(typeof(itemValuesConverter))]
	public class itemValues : List<itemValue>
	{}

	public class itemValuesConverter : TypeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is itemValues)
				return string.Join(", ", (itemValues)value);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	public class itemValue
	{
		[XmlAttribute] public string name;
		[XmlText] public string value;

		public override string ToString()
		{
			return string.IsNullOrEmpty(name) ? value : name + ": " + value;
		}
	}
}
