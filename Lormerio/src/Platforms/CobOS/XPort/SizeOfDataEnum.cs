/*
 * Lists data sizes whose values equal their byte counts, one or two.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum SizeOfDataEnum
	{
		One_Byte = 1, 
		Two_Bytes = 2
	}
}
