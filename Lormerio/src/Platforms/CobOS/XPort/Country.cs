/*
 * Lists four countries, numbered from zero, ending with Other.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum Country
	{
		United_States,
		France,
		Japan,
		Other
	}
}
