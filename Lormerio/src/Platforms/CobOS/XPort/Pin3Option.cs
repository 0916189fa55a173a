/*
 * Lists pin 3 functions with explicit values ranging from 1 to 12.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum Pin3Option
	{
		RTS = 1, 
		DTR = 3, 
		IN3 = 8, 
		OUT3 = 9, 
		LED3 = 11, 
		RS485_TXEN = 12
	}
}
