/*
 * Lists pin directions numbered from 1, so zero names no member.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum ConfigPinDirectionEnum
	{
		Input = 1, 
		Trigger_Input = 2, 
		Output = 3
	}
}
