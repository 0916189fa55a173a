/*
 * Lets a property grid show and edit an IPAddress as text: a string is trimmed and parsed, an
 * IPAddress is written back with its own ToString, and any other source or target type goes to the
 * base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Edits an IPAddress as dotted text.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class IPAddressTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// IPAddress.Parse throws a FormatException for text that is not an address, so a
				// bad entry fails instead of yielding a value.
				return IPAddress.Parse(((string)value).Trim());
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is IPAddress)
			{
				return value.ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
