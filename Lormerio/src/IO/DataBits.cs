/*
 * Serial data bits per character; each value equals its bit count.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO
{
	[ComVisible(false)]
	public enum DataBits
	{
		Seven = 7,
		Eight = 8
	}
}
