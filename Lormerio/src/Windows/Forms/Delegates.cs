using System;

namespace Lormerio.Windows.Forms
{
	/// <summary>
	/// Represents a method that cleans up a device.
	/// </summary>
	public delegate void CleanupDeviceHandler(Lormerio.Platforms.Device device);
	/// <summary>
	/// Represents a method that handles a device.
	/// </summary>
	public delegate void DeviceHandler(Lormerio.Platforms.Device device);
	/// <summary>
	/// Represents a method that is called when a search begins.
	/// </summary>
	public delegate void FindBeginHandler();
	/// <summary>
	/// Represents a method that is called when a search is complete.
	/// </summary>
	public delegate void FindCompleteHandler(Lormerio.Platforms.DeviceFinder devFinder, Lormerio.Platforms.DeviceFinder expFinder);
	/// <summary>
	/// Represents a method that starts a search.
	/// </summary>
	public delegate void SearchHandler(object sender, EventArgs e, bool overrideBusy);
	/// <summary>
	/// Represents a method that updates the root name.
	/// </summary>
	public delegate void UpdateRootName();
	/// <summary>
	/// Represents a method that tells whether the category version is used.
	/// </summary>
	public delegate bool UseCategoryVersionBoolean();
	/// <summary>
	/// Represents a method that is called when a resource parameter changes.
	/// </summary>
	public delegate void XToolResourceParmChange();
}
