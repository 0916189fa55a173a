using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms {
	/// <summary>
	/// Drop-down for a DeviceFinder property: lists the finder's interfaces and maps the picked
	/// text back to a list entry.
	/// </summary>
	[ComVisible(false)]
	public class NetworkInterfaceTypeConverter : ExpandableObjectConverter {
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}

		/// <summary>
		/// Exclusive, so the user can only pick from the list, not type a value.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
			return true;
		}

		/// <summary>
		/// when the user clicks the drop-down box of the property ( context ), then it only prints this list.  
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {

			// context.Instance must be a DeviceFinder; the list is copied afresh on every
			// drop-down.
			return new TypeConverter.StandardValuesCollection(
				((DeviceFinder) context.Instance).m_networkInterfaceList.ToArray() );
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			/// We implemented this method to indicate that this TypeConverter 
			/// can convert a string to Type Container
			if (sourceType == typeof(String)) return true;
			else return true;
		}
		public override object ConvertFrom(ITypeDescriptorContext context,
					System.Globalization.CultureInfo culture, object val) {
			/// As the value is sent as string representation
			/// we need to extract the interface index from the string
			DeviceFinder df = (DeviceFinder) context.Instance;
			// Only the character at position 1 is parsed, so each entry's text must carry its list
			// index there as one digit.
			int i = Int16.Parse( ((String) val).Substring( 1, 1 ) );
			return df.m_networkInterfaceList[i];
		}
	}
}
