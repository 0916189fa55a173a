using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace Lormerio.Platforms.Evolution.SysLib
{
	// The config and status XML of an XPortAR device, as XmlSerializer reads it: <configrecord><configgroups>
	// <configgroup name="" instance=""><configitems><configitem name="" instance=""><values><value name="">text</value>
	// ... and the same with statusrecord, statusgroups, statusgroup, statusitems, statusitem.

	public class configrecord
	{
		public List<configgroup> configgroups;
	}

	public class configgroup
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string instance;
		public List<configitem> configitems;
	}

	public class configitem
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string instance;
		[XmlArrayItem("value")]
		public itemValues values;
	}

	public class statusrecord
	{
		public List<statusgroup> statusgroups;
	}

	public class statusgroup
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string instance;
		public List<statusitem> statusitems;
	}

	public class statusitem
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string instance;
		[XmlArrayItem("value")]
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
