namespace Lormerio.Platforms
{
	/// <summary>
	/// Not Normally Used
    /// Will Force the Device.DownLoadImage to use a
    /// specified Tap Technique.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum LoadType: int
	{
		/// <summary>
		/// Default will try and find if it is an Embedded Device first.
		/// If Embedded, it will try and use the LXUSB tab, if not
		/// it will use the default tap(up 1 device) for its connection.
		/// </summary>
		Default=1,
		/// <summary>
		/// Not normally used
		/// Will force the device.downloadImage routine to use the
		/// LXUSB tap for device communications... useful when you
		/// have tons of devices connected to a single hub.
		/// </summary>
		LX=2,
		/// <summary>
		/// Not normally used
		/// Will force the device.donwloadImage routine to use the
		/// extended tap for its connection.. Goes up one device for
		/// its connection.
		/// </summary>
		EX=3,
		Type1=4,
		Type2=5,
		Type4=6
	}
}
