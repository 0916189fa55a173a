/*
 * Lists pin 2 functions with explicit, non-consecutive values; DCD is 2.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum Pin2Option
	{
		DCD = 2,
		IN2 = 6, 
		OUT2 = 7, 
		RS485_TXEN = 12
	}
}
