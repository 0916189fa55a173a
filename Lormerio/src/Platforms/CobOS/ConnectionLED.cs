/*
 * Lists LED behaviours, Blink and Off, shown through a localized type converter.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS
{
	[TypeConverter(typeof(LocalizedTypeConverter))]
	[ComVisible(false)]
	public enum ConnectionLED
	{
		Blink,
		Off
	}
}
