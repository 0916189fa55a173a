using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;

namespace DeviceInstaller
{
	public enum EthernetConnector
	{
		RJ45,
		CX
	}

	/// <summary>
	/// The email triggers of setup record 6, shown as numbered expandable rows.
	/// </summary>
	[TypeConverter(typeof(TriggerInfoCollectionConverter))]
	public class TriggerInfoCollection : CollectionBase
	{
		public void Add(TriggerInfo ti)
		{
			List.Add(ti);
		}
	}

	/// <summary>
	/// Expandable row with no text of its own; the base for the converters of the record grid.
	/// </summary>
	public class ChannelParametersConverter : ExpandableObjectConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return "";
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	public class TriggerInfoConverter : ChannelParametersConverter
	{}

	public class ChannelParametersCollectionConverter : ChannelParametersConverter
	{}

	public class StringCollectionConverter : ChannelParametersConverter
	{}

	public class TriggerInfoCollectionConverter : ChannelParametersConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
			IList list = (IList)value;
			for (int idx = 0; idx < list.Count; idx++)
				pdc.Add(new ChannelParametersCollectionPropertyDescriptor(list, idx, "Trigger"));
			return pdc;
		}
	}

	/// <summary>
	/// No editor: keeps the grid from offering the collection editor for these read-only lists.
	/// </summary>
	public class ChannelParametersTypeEditor : UITypeEditor
	{}

	public class StringTypeEditor : UITypeEditor
	{}

	/// <summary>
	/// Read-only grid row for one element of a list, found by its index and labelled
	/// "baseName n" (n from 1).
	/// </summary>
	public class ChannelParametersCollectionPropertyDescriptor : PropertyDescriptor
	{
		private IList collection = null;
		private int index = -1;
		private string _baseName = "";

		public ChannelParametersCollectionPropertyDescriptor(ChannelParametersCollection coll, int idx)
			: this(coll, idx, "Channel")
		{}

		public ChannelParametersCollectionPropertyDescriptor(IList coll, int idx, string baseName)
			: base("#" + idx.ToString(), null)
		{
			collection = coll;
			index = idx;
			_baseName = baseName;
		}

		public override AttributeCollection Attributes
		{
			get { return new AttributeCollection(null); }
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override Type ComponentType
		{
			get { return collection.GetType(); }
		}

		public override string DisplayName
		{
			get { return _baseName + " " + (index + 1); }
		}

		public override string Description
		{
			get { return DisplayName; }
		}

		public override object GetValue(object component)
		{
			return collection[index];
		}

		public override bool IsReadOnly
		{
			get { return true; }
		}

		public override Type PropertyType
		{
			get { return collection[index].GetType(); }
		}

		public override void ResetValue(object component)
		{}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}

		public override void SetValue(object component, object value)
		{}
	}
}
