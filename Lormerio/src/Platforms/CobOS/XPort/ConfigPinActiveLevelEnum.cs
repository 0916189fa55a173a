/*
 * Lists a pin's active level; Low is zero and High is one.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum ConfigPinActiveLevelEnum
	{
		Low, 
		High
	}
}
