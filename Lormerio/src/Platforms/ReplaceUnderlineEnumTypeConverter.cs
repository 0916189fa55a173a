/*
 * StringPair and StringPairList hold each enum member's display text beside its name, and
 * ReplaceUnderlineEnumTypeConverter builds that list once per enum type and uses it both ways:
 * standard values and ConvertTo give display texts, and ConvertFrom maps a display text or member
 * name back to the member. The two subclasses only override GetDisplayName:
 * ExpandEnumTypeConverter splits words and LocalizedTypeConverter looks up a resource text, and
 * both then pass through the underscore replacement. The list is cached in the converter instance
 * and rebuilt when another enum type is asked for.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using Lormerio.Common;

namespace Lormerio.Platforms
{
	/// <summary>
	/// A display text and the enum member name it stands for.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class StringPair
	{
		public string m_display;
		public string m_enumName;

		public StringPair(string display, string enumName)
		{
			m_display = display;
			m_enumName = enumName;
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class StringPairList : CollectionBase
	{
		public StringPair this[int index]
		{
			get { return (StringPair)InnerList[index]; }
		}

		public int Add(StringPair pair)
		{
			return InnerList.Add(pair);
		}

		/// <summary>
		/// The display texts, in list order.
		/// </summary>
		public string[] GetNewStrList()
		{
			string[] list = new string[Count];
			for (int i = 0; i < Count; i++)
			{
				list[i] = this[i].m_display;
			}
			return list;
		}
	}

	/// <summary>
	/// Shows the members of the property's enum with underscores as spaces ("RS485_2Wire" reads
	/// "RS485 2Wire") and reads either form back. Members sharing a value are shown once, under
	/// the first name declared.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ReplaceUnderlineEnumTypeConverter : TypeConverter
	{
		internal StringPairList m_stringPairList = new StringPairList();
		private Type m_enumType;
		private Type m_listType;

		public ReplaceUnderlineEnumTypeConverter()
		{
		}

		public ReplaceUnderlineEnumTypeConverter(Type enumType)
		{
			m_enumType = enumType;
		}

		/// <summary>
		/// The property's own enum type comes first, then the type of an enum value, then the type
		/// given to the constructor; null when none applies, which sends the callers to the base
		/// converter.
		/// </summary>
		internal Type GetEnumType(ITypeDescriptorContext context, object value)
		{
			if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType.IsEnum)
				return context.PropertyDescriptor.PropertyType;
			if (value != null && value.GetType().IsEnum)
				return value.GetType();
			return m_enumType;
		}

		internal string replaceUnderlines(string str, string oldStr, string newStr)
		{
			return str.Replace(oldStr, newStr);
		}

		/// <summary>
		/// The display text of one member name.
		/// </summary>
		internal virtual string GetDisplayName(Type enumType, string name)
		{
			return replaceUnderlines(name, "_", " ").Trim();
		}

		/// <summary>
		/// Fills m_stringPairList once and returns the display texts.
		/// </summary>
		internal virtual string[] populateStringPairList(ITypeDescriptorContext context)
		{
			// m_listType, set by GetPairs, wins over the context, so the list is built for the
			// type GetPairs has just switched to.
			Type type = m_listType != null ? m_listType : GetEnumType(context, null);
			if (m_stringPairList.Count == 0)
			{
				// seen holds boxed member values, which compare by value, so an alias such as B =
				// A gets no second entry; only the first field returned with that value is listed.
				ArrayList seen = new ArrayList();
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					object value = field.GetValue(null);
					if (!seen.Contains(value))
					{
						seen.Add(value);
						m_stringPairList.Add(new StringPair(GetDisplayName(type, field.Name), field.Name));
					}
				}
			}
			return m_stringPairList.GetNewStrList();
		}

		private StringPairList GetPairs(Type type, ITypeDescriptorContext context)
		{
			// Changing the enum type clears the cache, so one converter instance serving
			// properties of two enum types rebuilds the list instead of mixing their members.
			if (type != m_listType)
			{
				m_stringPairList.Clear();
				m_listType = type;
			}
			populateStringPairList(context);
			return m_stringPairList;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			Type type = GetEnumType(context, null);
			if (type == null)
			{
				return base.GetStandardValues(context);
			}
			return new StandardValuesCollection(GetPairs(type, context).GetNewStrList());
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			Type type = GetEnumType(context, null) ?? m_listType;
			string str = value as string;
			if (str == null || type == null)
			{
				return base.ConvertFrom(context, culture, value);
			}
			str = str.Trim();
			foreach (StringPair pair in GetPairs(type, context))
			{
				if (pair.m_display == str || pair.m_enumName == str)
				{
					return Enum.Parse(type, pair.m_enumName);
				}
			}
			// For "RS485 2Wire" the display text matches above; here spaces become underscores and
			// case is ignored, so "rs485 2wire" still reads as RS485_2Wire; text matching no
			// member makes Enum.Parse throw.
			return Enum.Parse(type, str.Replace(' ', '_'), true);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			Type type = GetEnumType(context, value);
			if (destinationType != typeof(string) || value == null || type == null)
			{
				return base.ConvertTo(context, culture, value, destinationType);
			}
			foreach (StringPair pair in GetPairs(type, context))
			{
				// The value may already be a string (a name or display text) or the enum value
				// itself; for the latter each name is parsed back and compared, so an alias value
				// finds the entry of the name that was listed.
				if (value is string ? (pair.m_enumName == (string)value || pair.m_display == (string)value)
					: Enum.Parse(type, pair.m_enumName).Equals(value))
				{
					return pair.m_display;
				}
			}
			// Reached for a value without a pair, such as an undefined number, whose ToString is
			// shown with underscores as spaces.
			return GetDisplayName(type, value.ToString());
		}
	}

	/// <summary>
	/// Shows enum members as words: "WithActiveDTR" reads "With Active DTR".
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ExpandEnumTypeConverter : ReplaceUnderlineEnumTypeConverter
	{
		internal override string GetDisplayName(Type enumType, string name)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				// A space goes before a capital that follows a lower-case letter, or before the
				// last capital of a run when a lower-case letter follows: "DTRMode" gives "DTR
				// Mode"; "RS485_2Wire" gains none, since digits count as neither case.
				if (i > 0 && char.IsUpper(name[i]) && (char.IsLower(name[i - 1]) ||
					(char.IsUpper(name[i - 1]) && i + 1 < name.Length && char.IsLower(name[i + 1]))))
				{
					sb.Append(' ');
				}
				sb.Append(name[i]);
			}
			return base.GetDisplayName(enumType, sb.ToString());
		}
	}

	/// <summary>
	/// Shows enum members by their resource text ("&lt;EnumType&gt;.&lt;Member&gt;"), or by the
	/// member name with underscores as spaces when there is none.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class LocalizedTypeConverter : ReplaceUnderlineEnumTypeConverter
	{
		public LocalizedTypeConverter()
		{
		}

		public LocalizedTypeConverter(Type enumType) : base(enumType)
		{
		}

		internal override string GetDisplayName(Type enumType, string name)
		{
			return base.GetDisplayName(enumType, EvletixResource.GetString(enumType.Name, name));
		}
	}
}
