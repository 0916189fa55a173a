/*
 * Event data that carries one Device, set by the constructor in a public field.
 */
using System;

namespace Lormerio.Platforms
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DeviceFoundEventArgs : EventArgs
	{
		public Device Device;
		public DeviceFoundEventArgs(Device device)
		{this.Device = device;}
	}
}
