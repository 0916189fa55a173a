/*
 * Lets a property grid show a bool as Yes or No: ConvertTo writes the word, and ConvertFrom checks
 * trimmed, lower-cased text for yes or no and hands anything else, True/False included, to
 * BooleanConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Shows a bool as "Yes" or "No"; reads Yes/No and True/False in any case.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class XToolBoolConverter : BooleanConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string str = value as string;
			if (str != null)
			{
				str = str.Trim().ToLower();
				if (str == "yes")
					return true;
				if (str == "no")
					return false;
			}
			// BooleanConverter reads true and false in any case and fails with an error on any
			// other text.
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is bool)
			{
				return (bool)value ? "Yes" : "No";
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
