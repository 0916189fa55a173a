using System.Runtime.InteropServices;

namespace Lormerio.IO
{
	/// <summary>
	/// Line interface of a serial port: RS-232, or RS-485 in 2-wire or 4-wire mode.
	/// </summary>
	[ComVisible(false)]
	public enum SerialProtocol
	{
		Serial,
		RS485_2Wire,
		RS485_4Wire
	}
}
