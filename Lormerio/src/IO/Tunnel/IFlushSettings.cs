using System;
using System.Runtime.InteropServices;

namespace Lormerio.IO.Tunnel
{
	/// <summary>
	/// Each value is a separate bit, so modes combine: OnActiveConnection | AtTimeToDisconnect is
	/// 0x0005.
	/// </summary>
	[ComVisible(false)]
	[Flags]
	public enum FlushMode
	{
		OnActiveConnection = 0x0001,
		OnPassiveConnection = 0x0002,
		AtTimeToDisconnect = 0x0004
	}

	/// <summary>
	/// Defines when the buffers are flushed.
	/// </summary>
	[ComVisible(false)]
	public interface IFlushSettings
	{
		/// <summary>
		/// Gets and sets whether to flush on an active connection.
		/// </summary>
		bool OnActiveConnection
		{
			get;
			set;
		}

		/// <summary>
		/// Gets and sets whether to flush on a passive connection.
		/// </summary>
		bool OnPassiveConnection
		{
			get;
			set;
		}

		/// <summary>
		/// Gets and sets whether to flush at the time of disconnect.
		/// </summary>
		bool AtTimeOfDisconnect
		{
			get;
			set;
		}
	}
}
