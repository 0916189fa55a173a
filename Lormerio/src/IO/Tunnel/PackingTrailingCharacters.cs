/*
 * Lists trailing-character counts; each value equals its count, zero to two.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO.Tunnel
{
	[ComVisible(false)]
	public enum PackingTrailingCharacters
	{
		None	= 0, 
		One	= 1, 
		Two	= 2

	}
}
