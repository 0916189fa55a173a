namespace Lormerio.Platforms
{
	/// <summary>
    /// Not Normally Used -- 
    /// Will force the Device.DownloadImage to use or not use the DirectDownload techinque.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum DownLoadType: int
	{
        /// <summary>
        /// Will force Device.DownloadImage to use Direct Device TAB technique.
        /// </summary>
		Raw=1,
        /// <summary>
        /// Will force Device.DownloadImage to use the Firmware Download Technique.
        /// </summary>
        Binary=2,
        Type1=3
	}
}
