/*
 * Lists pin 1 functions; RS485_TXEN is 12, as in every pin list.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum Pin1Option
	{
		CTS = 0, 
		IN1 = 4, 
		OUT1 = 5, 
		LED1 = 10, 
		RS485_TXEN = 12
	}
}
