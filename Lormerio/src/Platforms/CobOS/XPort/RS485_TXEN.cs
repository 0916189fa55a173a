/*
 * Lists the TXEN line's active level; ActiveLow is zero, ActiveHigh is one.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum RS485_TXEN
	{
		ActiveLow, 
		ActiveHigh
	}
}
