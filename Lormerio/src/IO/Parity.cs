/*
 * Parity of a serial line; SerialStream always reports None.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO
{
	[ComVisible(false)]
	public enum Parity
	{
		None,
		Odd,
		Even
	}
}
