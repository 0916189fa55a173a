/*
 * Lists CPU modes; Standard is 0 and High 1, the single bit XPortExDevice stores.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum CPUPerformance
	{
		Standard = 0, 
		High = 1
	}
}
