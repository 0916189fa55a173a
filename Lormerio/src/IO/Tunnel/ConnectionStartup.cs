/*
 * Lists startup settings whose explicit values run out of declaration order, with 5 unused.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO.Tunnel
{
	[ComVisible(false)]
	public enum ConnectionStartup
	{
		None = 0,
		AutoStart = 4,
		WithAnyCharacter = 1,
		WithCarriageReturn = 2,
		WithActiveDTR = 6,
		ManualConnection = 3, 
	}
}
