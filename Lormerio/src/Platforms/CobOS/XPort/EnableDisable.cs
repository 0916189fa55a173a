/*
 * Lists an on/off switch; Disabled is zero and Enabled is one.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum EnableDisable
	{
		Disabled, 
		Enabled
	}
}
