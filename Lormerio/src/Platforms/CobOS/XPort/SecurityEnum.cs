/*
 * Lists security choices, where None is 0 and WEP is 1.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum SecurityEnum
	{
		None = 0, 
		WEP = 1
	}
}
