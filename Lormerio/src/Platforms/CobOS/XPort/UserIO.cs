/*
 * Lists an I/O active level; ActiveLow is zero, ActiveHigh is one.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum UserIO
	{
		ActiveLow, 
		ActiveHigh
	}
}
