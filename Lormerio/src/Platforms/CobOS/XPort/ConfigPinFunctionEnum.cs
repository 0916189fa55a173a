/*
 * Lists pin functions with explicit, gapped values: GPIO is 0, values 1, 9 and 10 name no member,
 * and Reset_To_Defaults is 11.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum ConfigPinFunctionEnum
	{
		GPIO = 0, 
		Modem_Control_Input_0 = 2, 
		Modem_Control_Output_0 = 3, 
		Modem_Control_Input_1 = 4, 
		Modem_Control_Output_1 = 5, 
		Serial_Port_0_Status_LED = 6, 
		Serial_Port_1_Status_LED = 7, 
		Diagnostics_LED = 8, 
		Reset_To_Defaults = 11
	}
}
