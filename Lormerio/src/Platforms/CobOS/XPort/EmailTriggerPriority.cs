/*
 * Lists two priorities; High is 1 and Low is 3, skipping 2.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum EmailTriggerPriority
	{
		High = 1, 
		Low = 3
	}
}
