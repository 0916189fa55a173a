/*
 * Lists FTP transfer types; ASCII is 1, so Binary is 2.
 */
using System.Runtime.InteropServices;

namespace Lormerio
{
	[ComVisible(false)]
	public enum FTPFileTransferType
	{
		ASCII = 0x1,
		Binary,
	}
}
