using System.Runtime.InteropServices;

namespace Lormerio.IO
{
	/// <summary>
	/// Serial flow control. NoFlowControl and RequestToSend are the names the recovery code uses
	/// for None and Hardware (RTS/CTS).
	/// </summary>
	[ComVisible(false)]
	public enum FlowControl
	{
		None,
		Hardware,
		Software,
		Both,
		NoFlowControl = None,
		RequestToSend = Hardware
	}
}
