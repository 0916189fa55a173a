/*
 * Lists five encryption choices, numbered from zero with None first.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum EncryptionEnum
	{
		None, 
		_64_Bits, 
		_128_Bits, 
		TKIP, 
		CCMP
	}
}
