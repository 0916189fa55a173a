using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Lormerio;
using Lormerio.Common;

namespace Lormerio.Platforms
{
	#region TaskWait class

	/// <summary>
	/// Summary description for TaskWait.
    /// Delays progress of group tasks.
	/// </summary>
	[ComVisible(false)]
	public class TaskWait : Task
	{
		/// <summary>
		/// Wait time in seconds
		/// </summary>
		int m_seconds;
		
        /// <summary>
        /// Progress Event
        /// </summary>
		public override event ProgressEventHandler OnProgress;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="seconds"></param>
		public TaskWait(int seconds)
		{
			m_seconds = seconds;
		}
		
		///<summary>
		///returns name to display 
		///</summary>
		public override string ToString()
        {
            return EvletixResource.GetString("Task","RestartDevice");
		}

		///<summary>
		///returns the index of icon to show
		///</summary>
		public override int IconIndex
		{
			get { return (int)GlobalApp.Icons.Warning; }
		}
		
		///<summary>
		///performs a wait/cancellable sleep for x seconds
		///</summary>
		public override void Run()
		{
			// wait number of seconds, a tenth of a second at a time
			for (int i = 0; i < m_seconds * 10; i++)
			{
				if (m_cancel)
				{
					break;
				}
				Thread.Sleep(100);
				if (OnProgress != null)
				{
					OnProgress(this, new ProgressEventArgs(i, m_seconds * 10));
				}
			}
		}
	}
	#endregion

	#region TaskAdd class

	/// <summary>
	/// Summary description for TaskAdd.
	/// </summary>
	[ComVisible(false)]
	public class TaskAdd : Task
	{
		/// <summary>
		/// The device finder used to look for the device
		/// </summary>
		private Lormerio.Platforms.DeviceFinder m_finder;

		/// <summary>
		/// The ipaddress parameter also for the DeviceFinder.FindDevice method
		/// </summary>
		private IPAddress m_ipaddr;

		/// <summary>
		/// The device object we need to return.
		/// </summary>
		private Device m_foundDevice;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="finder">A instance of DeviceFinder </param>
		/// <param name="ipaddr">the ip address we write to</param>
		public TaskAdd(DeviceFinder finder, IPAddress ipaddr)
		{
			m_finder = finder;
			m_ipaddr = ipaddr;
		}

		/// <summary>
		/// ToString
		///returns name to display
		/// </summary>
		public override string ToString()
		{
			return string.Format(EvletixResource.GetString("Task","AddingIPAddress"), m_ipaddr.ToString());
		}

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="other"></param>
		public override bool Equals(object other)
		{
			// Add tasks are the same when they look for the same IP address.
			TaskAdd task = other as TaskAdd;
			return task != null && task.m_ipaddr.Equals(m_ipaddr);
		}

		/// <summary>
		/// GetHashCode
		/// </summary>
		public override int GetHashCode()
		{
			return m_ipaddr.GetHashCode ();
		}
		
		/// <summary>
		/// method that executes the task
		/// </summary>
		public override void Run()
		{
			m_foundDevice = m_finder.FindDevice(m_ipaddr);
		}
		
		/// <summary>
		/// returns ipaddress to write to
		/// </summary>
		public IPAddress Address
		{
			get { return m_ipaddr; }
		}
	
		/// <summary>
		/// returns the remote object so we know if it was found, and why not if!
		/// </summary>
		public Device SearchResult
		{ get { return m_foundDevice; } }
	}
	#endregion

	#region TaskSearch class

	/// <summary>
	/// Summary description for TaskSearch.
	/// </summary>
	[ComVisible(false)]
	public class TaskSearch : Task
	{
		/// <summary>
		/// the finder we use to do find
		/// </summary>
		private DeviceFinder m_finder;

		/// <summary>
		///the array of objects we get back from the find object
		/// </summary>
		private Device[] m_foundDevices;

		/// <summary>
		/// /// whether we should add to all devices (our list) or just return the array of objects.
		/// </summary>
		private bool m_addnew;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="finder"></param>
		/// <param name="bAddNew"></param>
		/// <param name="device"></param>
		public TaskSearch(DeviceFinder finder,
							bool bAddNew,
							Device device)
		{
			m_finder = finder;
			m_addnew = bAddNew;
			m_device = device;
		}
	
		public TaskSearch(DeviceFinder finder, bool bAddNew)
		{
			m_finder = finder;
			m_addnew = bAddNew;
		}
		
		/// <summary>
		/// returns name to display
		/// </summary>
		public override string ToString()
		{
			return EvletixResource.GetString("Status","SearchingAll");
		}

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="other"></param>
		public override bool Equals(object other) { return true; }   //can only be one search at a time
		
		/// <summary>
		/// returns the index of icon to show
		/// </summary>
		public override int IconIndex
		{
			get { return (int)GlobalApp.Icons.Search; }
		}

		/// <summary>
		/// GetHashCode
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
		
		/// <summary>
		/// performs the actual searching of all local devices
		/// </summary>
		public override void Run()
		{
			//debug
			Lormerio.Windows.Forms.XToolResource.WriteToLogFile("TaskSearch", true);
			if (!m_cancel && m_finder != null)
			{
				try
				{
					m_foundDevices = m_finder.FindLocalDevices();
				}
				catch (Exception)
				{
				}
				finally
				{
					// Sockets are released even if the search throws; errors are swallowed and
					// SearchResults stays null.
					m_finder.ReleaseSockets();
				}
			}
		}

		/// <summary>
		/// whether we should add to all devices (our list) or just return the array of objects.
		/// </summary>
		public bool AddNew { get { return m_addnew; } }

		/// <summary>
		/// returns objects that we recived from the finder.
		/// </summary>
		public Device[] SearchResults 
		{ 
			get { return m_foundDevices; }
		}
	}
	#endregion

	#region TaskGetConfig class

	/// <summary>
	/// Summary description for TaskGetConfig.
	/// </summary>
	[ComVisible(false)]
	public class TaskGetConfig : Task
	{
		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="device">the device to get it from</param>
		public TaskGetConfig(Device device)
		{
			m_device = device;
			// Marks the device busy when the task is built, not when it runs.
			device.OnlineStatus = OnlineStatus.Busy;
		}
		
		/// <summary>
		/// name to display
		/// </summary>
		public override string ToString()
		{
			return EvletixResource.GetString("Task","GetConfigs");
		}
	
		/// <summary>
		/// the index of the icon to show
		/// </summary>
		public override int IconIndex
		{
			get { return (int)GlobalApp.Icons.ConfigEdit; }
		}

		/// <summary>
		/// performs the get Config on the device
		/// </summary>
		public override void Run()
		{
			m_device.GetConfiguration();
		}
	}
	#endregion

	#region TaskSetConfig class

	/// <summary>
	/// Summary description for TaskSetConfig.
	/// </summary>
	[ComVisible(false)]
	public class TaskSetConfig : Task
	{
		/// <summary>
		/// Task manager 
		/// </summary>
		private TaskManager m_manager;
		private int m_waitTime;

		/// <summary>
		/// Progress events
		/// </summary>
		public override event ProgressEventHandler OnProgress;
		public override event StatusEventHandler OnStatus;
		public override event CompleteEventHandler OnComplete;
		

        public TaskSetConfig(Device device, TaskManager manager)
		{
			m_manager = manager;
			m_device = device;
			m_device.OnlineStatus = OnlineStatus.Busy;
			m_waitTime = 0;
		}
        public TaskSetConfig(Device device, TaskManager manager, int waitTime)
        {
            m_manager = manager;
            m_device = device;
            m_device.OnlineStatus = OnlineStatus.Busy;
            m_waitTime = waitTime;
        }
        /// <summary>
		/// name to display
		/// </summary>
		public override string ToString()
		{
			return EvletixResource.GetString("Task", "SetConfig");
		}

		/// <summary>
		/// the index of the icon to show
		/// </summary>
		public override int IconIndex
		{
			get { return (int)GlobalApp.Icons.ConfigSave; }
		}

		/// <summary>
		/// performs the saving of config on the remote device
		/// </summary>
        public override void Run()
        {
			Lormerio.Windows.Forms.XToolResource.WriteToLogFile("TaskSetConfig", true);
			if (m_cancel)
			{
				return;
			}
			
			// sets config; a nonzero result is the delay in seconds before trying again.
			int backagain = m_device.SetConfiguration();
			Lormerio.Windows.Forms.XToolResource.WriteToLogFile
				(String.Format("backagain = {0}", backagain), false);

			if (m_cancel)
			{
				return;
			}

			// Check status, it worked
			if (backagain == 0)
			{
				if (OnStatus != null)
				{
					OnStatus(this, new StatusEventArgs(
							Lormerio.Common.EvletixResource.GetString("Task", "SetConfigComplete"),
						IconIndex,
						true,
						ProgressBarStyle.Continuous));
				}

				// A 2.5 s pause in 500 ms steps, so a cancel still takes effect while the device
				// starts applying the new settings.
				for (int nPause=0; nPause < 5; nPause++) 
				{

					if (m_cancel)
					{
						return;
					}
					Thread.Sleep(500);
				}
					
				// It worked, so set to new config just set
				m_device.m_modified = false;

				// Declare necessary variables
				IPAddress oldaddr;
				// A zero first octet means the device had no usable IP, so only the MAC-based
				// broadcast search can find it again.
				if(m_device.IPAddress.GetAddressBytes()[0] == 0)
				{
					oldaddr = null;
				}
				else
				{
					oldaddr = m_device.IPAddress;
				}
				Device holder = null;

				// Start waiting for the device to reset, and start running.
				if(OnStatus != null)
				{
					OnStatus(this, new StatusEventArgs(
						EvletixResource.GetString("Task", "WaitForDevice"),
						9, true, ProgressBarStyle.Continuous));
				}

				// Set all 'nPause' counters multiples of 10 since 'nPause'
				// counters are incremented in 100ms chunks; that way, 'nPause'
				// is always in sync with 'UnicastWaitTime' and
				// 'BroadcastWaitTime'

				int nMultiplier = 10;

				if (oldaddr != null && oldaddr.ToString().Length > 0)
				{
					// Poll the device at its old address until it answers.
					for (int nPause=1; nPause<=Lormerio.Windows.Forms.XToolResource.UnicastWaitTime*nMultiplier; nPause++)
					{
						if (m_cancel)
						{
							return;
						}

						Lormerio.Windows.Forms.XToolResource.WriteToLogFile(
							String.Format("Try {0} for Unicast Wait using FindDevice with {1}", nPause, oldaddr.ToString()),
							false);

						if(OnProgress != null)
						{
							OnProgress(this, new
								ProgressEventArgs(nPause,Lormerio.Windows.Forms.XToolResource.UnicastWaitTime*nMultiplier));
						}

						try
						{
							// Non-Gordian devices lift the finder's filter only for this lookup;
							// finally puts it back even after an error.
							if(!(m_device is Lormerio.Platforms.Gordian.Device))
							{
								m_device.Finder.FilterGordian = false;
							}

							if (oldaddr != null)
								holder = m_device.Finder.FindDevice(oldaddr);
						}
						catch
						{
							break;
						}
						finally
						{
							m_device.Finder.FilterGordian = true;
						}

						if(holder != null)
						{
							Lormerio.Windows.Forms.XToolResource.WriteToLogFile(
								String.Format("Found device at {0}", holder.Address),
								false);

							// Takes the address where the device answered, in case it came back at
							// a new one.
							m_device.Address = holder.Address;
							break;
						}
						System.Threading.Thread.Sleep(150);
					}
				}
				else
				{
					// Wait for our 7 cycle count before trying to broadcast.
					for (int i=0; i<7; i++)
					{
						if (m_cancel)
						{
							return;
						}
						System.Threading.Thread.Sleep(500);
					}
				}

				// Broadcast search by MAC runs only if the unicast poll didn't find the device or
				// was skipped.
				if(holder == null)
				{
					// If ip address unavailable, total wait time is 8 seconds
					if (oldaddr == null)
					{
						// Wait an additional 8 seconds before broadcasting.

						for(int nPause=1; nPause<=8*nMultiplier; nPause++)
						{
							if (m_cancel)
							{
								return;
							}
							

							Lormerio.Windows.Forms.XToolResource.WriteToLogFile(
								String.Format("Loop {0} for Additional Wait", nPause),
								false);

							if(OnProgress != null)
							{
								OnProgress(this, new
									ProgressEventArgs(nPause,8*nMultiplier));
							}

							System.Threading.Thread.Sleep(100);
						}
					}

					for(int nPause=1; nPause<=Lormerio.Windows.Forms.XToolResource.BroadcastWaitTime*nMultiplier;
						nPause++)
					{
						if (m_cancel)
						{
							return;
						}

						Lormerio.Windows.Forms.XToolResource.WriteToLogFile(
							String.Format("Try {0} for Broadcast Wait using FindDevice with {1}", nPause, m_device.HardwareAddress.ToString()),
							false);

						if(OnProgress != null)
						{
							OnProgress(this, new
								ProgressEventArgs(nPause,Lormerio.Windows.Forms.XToolResource.BroadcastWaitTime*nMultiplier));
						}

						try 
						{
							if(!(m_device is Lormerio.Platforms.Gordian.Device))
							{
								m_device.Finder.FilterGordian = false;
							}
							holder = m_device.Finder.FindDevice(m_device.HardwareAddress.ToString());
						}
						catch
						{
							break;
						}
						finally
						{
							m_device.Finder.FilterGordian = true;
						}

						if(holder != null)
						{
							Lormerio.Windows.Forms.XToolResource.WriteToLogFile(
								String.Format("Found device at {0}", holder.Address),
								false);

							m_device.Address = holder.Address;
							break;
						}
						System.Threading.Thread.Sleep(100);
					}
				}

				// Remove route and arp if we found the device
				// since it is on a local network
				if(holder != null)
				{
					IpRoute.DeleteArpEntry(holder);
					IpRoute.DeleteIpRoute(holder);
				}

				// Since our setting is complete, we wait before finding the 
				// device incase the user wants to reset or reload the 
				// new config.
				for (int i=0; i < 4; i++) 
				{
					if (m_cancel)
					{
						return;
					}
					Thread.Sleep(2000);
				}

                // Update statusbar, mission accomplished
				if (OnStatus != null)
				{
					OnStatus(this, new StatusEventArgs(
						"Configuration has been set",
						IconIndex,
						false,
						ProgressBarStyle.Continuous));
				}
                // Now fire our complete event, success if we found the device
                // or not.  That's what the old version did anyway.
                if (OnComplete != null)
                {
                    OnComplete(this, new StatusEventArgs(
                        "",
                        (int)GlobalApp.Icons.Ok,
                        true,
                        ProgressBarStyle.Continuous));
                }
            }
            else
            {
                // Time to try again since it failed
                m_manager.AddTask(this, backagain);
            }
		}
	}
	#endregion
}
