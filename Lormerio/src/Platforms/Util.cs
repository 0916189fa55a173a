using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Small helpers shared by the device classes, the finder and the program.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class Util
	{
		/// <summary>The device the program's ping thread is working on, or null.</summary>
		public static Device m_pingDevice;

		/// <summary>
		/// Shows an error whose message and caption are resource strings, with the exception as
		/// details.
		/// </summary>
		public static void ShowError(string msgPrefix, string msgKey, string capPrefix, string capKey, Exception ex)
		{
			ShowError(EvletixResource.GetString(msgPrefix, msgKey) + "\n" + ex.Message,
				EvletixResource.GetString(capPrefix, capKey), ex.ToString());
		}

		public static void ShowError(Exception ex)
		{
			ShowError("Message", "Error", "Caption", "Error", ex);
		}

		/// <summary>
		/// Shows FormError over the main form; a call from a worker thread is moved to the main
		/// form's thread.
		/// </summary>
		public static void ShowError(string message, string title, string details)
		{
			Form owner = Mediator.GetForm("FormMain");
			if (owner != null && owner.InvokeRequired)
			{
				owner.Invoke((MethodInvoker)delegate { ShowError(message, title, details); });
				return;
			}
			using (FormError form = new FormError(title, message, details))
			{
				form.ShowDialog(owner);
			}
		}

		/// <summary>
		/// The address bytes as they lie in memory, so writing the result with a BinaryWriter puts
		/// them on the wire in network order.
		/// </summary>
		public static uint IPToUInt32(IPAddress address)
		{
			return BitConverter.ToUInt32(address.GetAddressBytes(), 0);
		}

		/// <summary>
		/// value when the enum type defines it, otherwise dflt.
		/// </summary>
		public static int CheckEnum(Type enumType, int value, int dflt)
		{
			return Enum.IsDefined(enumType, Enum.ToObject(enumType, value)) ? value : dflt;
		}

		/// <summary>
		/// A local UDP port that is free at the time of the call.
		/// </summary>
		public static int GetNextPort()
		{
			using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				s.Bind(new IPEndPoint(IPAddress.Any, 0));
				return ((IPEndPoint)s.LocalEndPoint).Port;
			}
		}

		/// <summary>
		/// The network part of address under mask, as IPToUInt32 gives it.
		/// </summary>
		public static uint MaskIP(IPAddress address, IPAddress mask)
		{
			return IPToUInt32(address) & IPToUInt32(mask);
		}
	}
}
