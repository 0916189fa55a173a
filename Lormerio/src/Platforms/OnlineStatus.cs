using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public enum OnlineStatus
	{
		/// <summary>
		/// Unknown is 0, so an unset status reads as Unknown.
		/// </summary>
		Unknown, 
		/// <summary>
		/// The device is currently online.
		/// </summary>
		Online, 
		Offline, 
		NoAccess, 
		Busy, 
		Unreachable,
		Reachable,
		Working,
		Telnet
	}
}
