/*
 * Stop bits per character, valued by count; SerialStream always reports One.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO
{
	[ComVisible(false)]
	public enum StopBits
	{
		One = 1,
		Two = 2
	}
}
