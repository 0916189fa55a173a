/*
 * Lists FTP connection modes, with Passive as 1 and Active as 2.
 */
using System.Runtime.InteropServices;

namespace Lormerio
{
	[ComVisible(false)]
	public enum FTPMode
	{
		Passive = 0x1,
		Active	= 0x2
	}
}
