namespace Lormerio.Platforms
{
	/// <summary>
	/// Values start at 1, so a default-initialised EraseType field (0) matches none of the named
	/// members and must be set explicitly.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum EraseType
	{
        /// <summary>
        /// Not Normally Used
        /// Will Force Device.DownloadImage routine to erase no blocks
        /// in parition before download of firmware.
        /// </summary>
		None=1,
        /// <summary>
        /// Device.DownloadImage will always erase file length in partition.
        /// </summary>
        FileLength=2,
        /// <summary>
        /// Not Normally Used -- will force the device.downloadImage
        /// routine to try to erase every block of partition.
        /// </summary>
        All=3,
        NoErase=4,
        Erase3=5,
        Erase4=6
	}
}
