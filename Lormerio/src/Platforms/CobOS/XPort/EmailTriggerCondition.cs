/*
 * Lists trigger conditions numbered 1 to 3, with None last at 3.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum EmailTriggerCondition
	{
		Active	= 1, 
		Inactive	= 2, 
		None	= 3
	}
}
