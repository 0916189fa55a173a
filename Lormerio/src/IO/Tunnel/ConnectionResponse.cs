/*
 * Lists connection response settings; None is zero, CharacterResponse is one.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO.Tunnel
{
	/// <summary>
	/// Defines ConnectionResponse.
	/// </summary>
	[ComVisible(false)]
	public enum ConnectionResponse
	{
		None=0, 
		CharacterResponse
	}
}
