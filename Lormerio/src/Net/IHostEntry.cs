using System;
using System.Runtime.InteropServices;

namespace Lormerio.Net
{
	/// <summary>
	/// Defines how the Host Name, Port, and Protocol Type should be handled when the unit is a client.
	/// </summary>
	[ComVisible(false)]
	public interface IHostEntry
	{
		/// <summary>
		/// Gets and sets the IP address of the network host.
		/// </summary>
		string Host
		{
			// Kept as a string, so it is not parsed or checked as an address here.
			get;
			set;
		}
		/// <summary>
		/// Gets and sets the network port to be used for communication.
		/// </summary>
		ushort Port
		{
			// A ushort keeps the port within 0 to 65535.
			get;
			set;
		}
		/// <summary>
		/// Gets and sets the protocol type that will be used for communication.
		/// </summary>
		TransportType ConnectionType
		{
			get;
			set;
		}
	}
}
