/*
 * Lists power levels numbered 1 to 6, highest dBm first.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum PowerLevelEnum
	{
		_20_dBm	= 1, 
		_17_dBm	= 2, 
		_15_dBm	= 3,
		_14_dBm	= 4,
		_11_dBm	= 5,
		_8_dBm	= 6
	}
}
