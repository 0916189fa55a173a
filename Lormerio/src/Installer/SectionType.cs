/*
 * Lists the kinds of installer section, numbered from zero in declaration order, so inserting a
 * member shifts the values of every later one.
 */
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Installer
{
	[ComVisible(false)]
	public enum SectionType
	{
		None = 0,
		FlashPartition,
		WiPortCobFlashPartition,
		WiPortFwxFlashPartition,
		File,
		XNetMap,
		GordianAuthenticate,
		GordianWaitForReboot,
		GordianUpgradeFirmware,
		WaitForNewBoot,
		UpgradeFirmwareViaFTP,
		PutFileViaFTP,
		PutFileListViaFTP,
		SetConfigurationRecord,
		ResetCobosDevice,
		WaitForProcessing
	}
}
