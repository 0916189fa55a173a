/*
 * Lists data-rate choices from 0 to 6; values 4 to 6 combine several rates.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum DataRateEnum
	{
		_1_Mbps = 0, 
		_2_Mbps = 1, 
		_5_pnt_5_Mbps = 2, 
		_11_Mbps = 3, 
		_2_and_1_Mbps = 4, 
		_5_pnt_5_and_2_and_1_Mbps = 5, 
		_11_and_5_pnt_5_and_2_and_1_Mbps = 6
	}
}
