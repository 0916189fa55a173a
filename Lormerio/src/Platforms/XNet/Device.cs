using System;
using System.Net;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.XNet
{
	/// <summary>
	/// An XPort.NET / XPress.NET device; its firmware is written as raw flash pages (TaskWriteRawFlash).
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class Device : CobOS.Device
	{
		public Device(IPAddress ipaddr, byte[] initdata, DeviceFinder finder) : base(ipaddr, initdata, finder)
		{
		}
	}
}
