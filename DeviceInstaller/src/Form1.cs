/*
 * Runs the main form's startup and its per-device ping logic. When the form is first shown, it
 * picks a network adapter, warns about link-local addressing and about OS or serial-port
 * conditions, copies saved settings into the shared XToolResource, and starts a search. PingThread
 * takes the device waiting in m_pingDevice and pings it until it answers, the search is cancelled
 * or the tries run out; it then re-reads the device through its finder and refreshes the tree
 * node. A background worker animates the status-strip progress bar for as long as the inProgress
 * flag stays true, and the marquee start and stop methods set that flag.
 */
using System;
using System.Data;
using System.Windows.Forms;
using DeviceInstaller;
using Lormerio;
using Lormerio.Common;
using Lormerio.Windows.Forms;
using Lormerio.Platforms;
using Lormerio.Net;
using System.Threading;
using System.Reflection;
using System.Net;

namespace DeviceInstaller
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        #region Members

        /// <summary>
        /// Pairs a reflected property with the object it belongs to, so the value can be read or
        /// written later. GetType is called on target, so target must not be null. Property is null
        /// when target has no public property of that name.
        /// </summary>
        internal struct PropObject
		{
			public PropertyInfo Property;
			public object Target;
			public PropObject(string propertyName, object target)
			{
				Property = target.GetType().GetProperty(propertyName);
				Target = target;
			}
		}

		static string m_unableToRetrieve = "Unable to retrieve from device";

        #endregion

        #region Base Methods

		/// <summary>
		/// Order matters here: the adapter is chosen and the finder released first, settings are
		/// loaded and copied before any warnings, and Search runs last so it sees the final
		/// settings.
		/// </summary>
		private void Form1_Shown(object sender, EventArgs e)
		{
			m_finder = new DeviceFinder(false);
			if (m_finder == null || m_finder.InterfaceList == null)
			{
				MessageBox.Show(this, EvletixResource.GetString("Message", "NoNetworkInterface"));
			}
			else
			{
				try
				{
					bool linkLocalAddress = false;

					// Put prompt here, as we need the search criteria to be there to see it
					if (m_finder.InterfaceList.Length > 1)
					{
						// The adapter prompt appears only when no adapter is stored yet. Yes opens
						// the options dialog; No stores the first interface.
						if (m_NetworkIfaceList.Count == 0)
						{
							if (MessageBox.Show(this, EvletixResource.GetString("Message", "MultiAdapters"), EvletixResource.GetString("Caption", "MultiAdapters"), MessageBoxButtons.YesNo) == DialogResult.Yes)
							{
								Options_Click(null, null);
							}
							else
							{
								m_NetworkIfaceList.Add(m_finder.InterfaceList[0].Description);
							}
						}
					}
					else if(m_NetworkIfaceList.Count == 0 && m_finder.InterfaceList.Length == 1)
					{
						m_NetworkIfaceList.Add(m_finder.InterfaceList[0].Description);
					}

					if(m_NetworkIfaceList.Count > 0 && m_finder.InterfaceList.Length > 0)
					{
						int adapterIndex;

						// en-US interface and description is removed.  
						string storedAdapterName = ((string)m_NetworkIfaceList[0]);
						// Only the text before the first '(' is compared, trimmed, so "Adapter X
						// (2)" and "Adapter X" count as the same adapter.
						string[] parts = storedAdapterName.Split('(');
						if (parts.Length > 0)
						{
							storedAdapterName = parts[0].Trim();
						}

						// I don't use the network interface here because FindInterface uses the network interface based on the setting of the radio button.
						// If account and app are at different start level, it's possible that is not set yet.
						for (adapterIndex = 0; adapterIndex < m_finder.InterfaceList.Length; adapterIndex++)
						{
							string adapterName = m_finder.InterfaceList[adapterIndex].Description;
							string[] parts2 = adapterName.Split('(');
							if (parts2.Length > 0)
							{
								adapterName = parts2[0].Trim();
							}
							if (storedAdapterName == adapterName)
							{
								// A first octet of 169, as in the 169.254 link-local range, sets
								// the flag for the auto-IP prompt below. The loop stops at the
								// first matching name either way.
								if (m_finder.InterfaceList[adapterIndex].Address.GetAddressBytes()[0] != 169)
								{
									break;
								}
								else
								{
									linkLocalAddress = true;
									break;
								}
							}
						}
						// An index equal to the length means no current adapter matched the stored
						// name. The stored list is then replaced with the first interface, which
						// is checked for link-local as well.
						if (adapterIndex == m_finder.InterfaceList.Length)
						{
							m_NetworkIfaceList.Clear();
							m_NetworkIfaceList.Add(m_finder.InterfaceList[0].Description);
							if (m_finder.InterfaceList[0].Address.GetAddressBytes()[0] == 169)
							{
								linkLocalAddress = true;
							}
						}
					}

					// The prompt appears only for a link-local adapter with a known finder
					// address. Without help support a plain message is shown; otherwise Yes, which
					// is not the default, opens the tutorial page of the help file through hh.exe.
					if (m_finder.NetworkInterface != null && m_finder.NetworkInterface.Address != null && linkLocalAddress)
					{
						if (!XToolResource.HelpSupported)
						{
							MessageBox.Show(this, EvletixResource.GetString("Message", "Auto-IP-NoHelp"), EvletixResource.GetString("Caption", "Auto-IP"));
						}
						else if (MessageBox.Show(this, EvletixResource.GetString("Message", "Auto-IP"), EvletixResource.GetString("Caption", "Auto-IP"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
						{
							string applicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
							try
							{
								System.Diagnostics.Process.Start("hh.exe ", applicationBase + "DeviceInstaller_Help.chm::/" + "Tutorial.htm");
							}
							catch
							{
								MessageBox.Show(this, EvletixResource.GetString("Message", "HelpFileNotFound"), EvletixResource.GetString("Caption", "HelpFileNotFound"));
							}
						}
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					// Whether or not an exception occurred, the finder's sockets are released and
					// the field is cleared, so m_finder is null once this block ends.
					m_finder.ReleaseSockets();
					m_finder = null;
				}
			}

			this.Text = GetAppName() + " " + GetVersion();
			Products.GetIcon(this, XToolResource.PibInformation);
			m_cancelAllPings = false;

			/* Set the mediator so we may access the application form */
			Lormerio.Windows.Forms.Mediator.Add("FormMain", this);

			// Because the mutex is named, any code that opens "PingThreadMutex" shares it; this
			// form does not take ownership when creating it.
			m_pingThreadMutex = new Mutex(false, "PingThreadMutex");

			if (XToolResource.PibInformation.AllowDiBrowse)
			{
				productInformationBaseToolStripMenuItem.Visible = true;
			}
			else
			{
				productInformationBaseToolStripMenuItem.Visible = false;
			}


			// GetAppValues loads the stored settings into the form's members, so it must run
			// before they are copied into XToolResource below.
			GetAppValues();
			XToolResource.LogFile = LogFile;
			XToolResource.DocumentList = DocumentList;
			XToolResource.MaxLogFileSize = MaxLogFileSize;
			XToolResource.LogUpgrade = LogUpgrade;
			XToolResource.ShowDevicesImmediately = ShowDevicesImmediately;
			XToolResource.LogSearch = LogSearch;
			XToolResource.MarkAsUnreachable = MarkAsUnreachable;
			XToolResource.Persist = Persist;

			UpdateResetMenu(AllowReset);

			deviceTreeView.UseCategoryVersion = UseCategoryVersion;

			try
			{
				//	Show this only on Vista without SP1
				//	Environment.OSVersion.Version.Build: 
				//	1) 6001: Vista	
				//	2) 7600: Windows 7
				bool bFirewall = false;
				bool bComPorts = false;

				Version v = Environment.OSVersion.Version;
				if (PromptFirewall)
				{
					// Only Windows NT 6.0 with one of the two listed build numbers raises the
					// firewall warning, and only while PromptFirewall is set.
					if (Environment.OSVersion.Platform == PlatformID.Win32NT && v.Major == 6 && v.Minor == 0)
					{

						if (v.Build == 6001 || v.Build == 3959)
						{
							bFirewall = true;
						}
					} 
				}

				// FormRecover is created here partly because its hasSerialPorts value decides the
				// serial-port warning just below.
				m_frmRecover = new FormRecover(XToolResource.Products.FirmwareTypes, Persist);

				// For Server 2008
				if (PromptNoComports && !m_frmRecover.hasSerialPorts)
				{
					bComPorts = true;
				}

				// A single dialog covers either warning. Its do-not-show choices clear the
				// matching Prompt flags.
				if(bFirewall | bComPorts)
				{
					FormStartupWarnings warnings = new FormStartupWarnings(bFirewall, bComPorts);
					warnings.ShowDialog();
					PromptFirewall = !warnings.DoNotShowFirewallWarning;
					PromptNoComports = !warnings.DoNotShowSerialPortsWarning;
				}

				// The PIB editor opens only when a download file is set and CheckPrompt returns
				// OK. CheckPrompt receives the prompt flag and date by ref, and SaveAppValues then
				// stores them.
				if (XToolResource.PibInformation.PibDownloadFile.Length > 0 && Products.CheckPrompt(ref PromptPIB, ref PromptDate, PromptDays ) == DialogResult.OK)
				{
					ShowPibEditor(true);
					SaveAppValues();
				}
				Search(null, null, true);
			}

			catch (Exception ex)
			{
				// A startup error is reported in a dialog and the form stays open.
				Util.ShowError("Message", "Error", "Caption", "Error", ex);
			}

		}

		private void Exclude_Click(object sender, EventArgs e)
		{
			// The exclusion dialog is ignored while a search is busy.
			if (m_busy)
			{
				return;
			}
			FormExcludeDevices form = new FormExcludeDevices(ExcludedIds);
			// Only OK writes the new list to the form and the shared resource and then saves the
			// settings.
			if (form.ShowDialog() == DialogResult.OK)
			{
				ExcludedIds = form.ExcludedIds;
				XToolResource.ExcludedIds = ExcludedIds;
				SaveAppValues();
			}
		}


        #endregion

        #region Ping

		async private void PingThread()
		{
			// The device is copied into a local, so later changes to m_pingDevice do not affect
			// this run. Without a device there is nothing to ping.
			Device pingDevice = m_pingDevice;
			string pingAddress;
			int pingCountMax;
			IPAddress ip;

			if (pingDevice == null)
			{				
				return;
			}

			m_threadStarted = true;
			XToolResource.SetThreadCulture();
			pingAddress = "";


			pingCountMax = 25;

			try
			{
				ip = null;

				if (pingDevice.IPAddress.ToString() == "0.0.0.0" && pingDevice.Address.ToString() == "0.0.0.0" ||
					(pingDevice.IPAddress.ToString() != "0.0.0.0" && pingDevice.DynamicIP && !pingDevice.IPAddress.Equals(pingDevice.Address) || !pingDevice.CanAssign)
					)
				{
					// skip the ping if the device is n the process of determinating its IP address via DHCP or our ip addresses are bogus (should never be).
					pingDevice.m_pingCount = 0;
					XToolResource.WriteToLogFile("Ping Thread: Not performing Ping... returning.", false);
					return;
				}

				// The current Address is used when m_useActualAddress is set or the assigned IP
				// starts with 0. If Address also starts with 0, there is no target and the thread
				// ends.
				if (m_useActualAddress || pingDevice.IPAddress.GetAddressBytes()[0] == 0)
				{
					if (pingDevice.Address.GetAddressBytes()[0] == 0)
					{
						// if both cases are missing, it's pointless to continue
						pingDevice.m_pingCount = 0;
						m_threadStarted = true;
						return;
					}
					ip = pingDevice.Address;

				}
				else
				{
					ip = pingDevice.IPAddress;
				}

				pingAddress = ip.ToString();
				// When the assigned IP is usable, it is copied into Address, so the device records
				// the address being pinged.
				if (pingDevice.IPAddress.GetAddressBytes()[0] != 0)
				{
					pingDevice.Address = pingDevice.IPAddress;
				}

				OnStatus(this, new StatusEventArgs(string.Format(EvletixResource.GetString("Status", "SearchingDevice"), pingAddress), 0, true, ProgressBarStyle.Continuous));

				// The post-increment compares before adding. From a count of 0 the loop pings at
				// most 25 times, and running out leaves the count at 26, which the not-found check
				// below relies on.
				while (pingDevice.m_pingCount++ < pingCountMax)
				{

					if (m_cancelAllPings)
					{
						OnStatus(this, new StatusEventArgs(EvletixResource.GetString("Status", "CancellingSearch"), 12, false, ProgressBarStyle.Continuous));
						XToolResource.WriteToLogFile("Ping Thread: Search has been cancelled.", false);
						break;
					}

					XToolResource.WriteToLogFile(string.Format("Ping Thread: Pinging {0}", pingAddress), false);
					bool isReachable = Ping.IsHostReachable(pingAddress);
					XToolResource.WriteToLogFile(string.Format("Ping Thread: Pinging {0} returned: {1}", pingAddress, isReachable), false);


					// Cancel is checked again because the ping blocks, so a cancel made during it
					// is not reported as a found device.
					if (m_cancelAllPings)	// make sure search has really been cancelled here
					{
						OnStatus(this, new StatusEventArgs(EvletixResource.GetString("Status", "CancellingSearch"), 12, false, ProgressBarStyle.Continuous));
						XToolResource.WriteToLogFile("Ping Thread: Search has been cancelled.", false);
						break;
					}

					if (isReachable)
					{
						Device foundDevice = null;
						try
						{
							XToolResource.WriteToLogFile(string.Format("Ping Thread: Ping Successful, calling FindDevice for {0}", ip), false);
							// FindDevice re-reads the device's details from the answering address.
							// The finally releases the finder's sockets whether or not this
							// succeeds.
							foundDevice = pingDevice.Finder.FindDevice(ip);
						}
						catch (Exception ex)
						{
							throw ex;
						}
						finally
						{
							pingDevice.Finder.ReleaseSockets();

						}
						pingDevice.OnlineStatus = OnlineStatus.Online;

						// changed from NetworkInterface finder to Device finder; some device values were not being set if NetworkInterface was used
						if (foundDevice != null)
						{
							foundDevice.Gateway = pingDevice.Gateway;		// must manually set as DeviceFinder does not supply this
							foundDevice.Subnet = pingDevice.Subnet;		// must manually set as DeviceFinder does not supply this
							// The web and telnet panels are attached to the old device object and
							// are moved to the new one. If the web panel does not keep
							// foundDevice, it is pointed back at pingDevice.
							WebConfig wc = (WebConfig)(pingDevice.WebConfig);
							if (wc != null)
							{
								wc.Dock = DockStyle.Fill;
								wc.Device = foundDevice;
								if (wc.Device != foundDevice)
								{
									wc.Device = pingDevice;
								}
								foundDevice.WebConfig = wc;
							}
							TelnetConfig tc = (TelnetConfig)(pingDevice.TelnetConfig);
							if (tc != null)
							{
								tc.Device = foundDevice;
								foundDevice.TelnetConfig = tc;
							}
							// From here on, pingDevice is the freshly found object. The change
							// handler is attached only if it is not already set.
							pingDevice = foundDevice;
							if (!pingDevice.IsPropertyChangedSet)
							{
								pingDevice.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(DeviceChanged);
							}
							pingDevice.OnlineStatus = OnlineStatus.Online;
						}
						OnStatus(this, new StatusEventArgs(string.Format(EvletixResource.GetString("Status", "DeviceFound"), pingAddress), 12, false, ProgressBarStyle.Continuous));
						XToolResource.WriteToLogFile(string.Format("Ping Thread" + EvletixResource.GetString("Status", "DeviceFound"), pingAddress), false);
						UpdateToolAndMenu(pingDevice, true, true);
						UpdateDevice(pingDevice, false);

						DeviceTreeNode node = deviceTreeView.FindDeviceTreeNodeByHwAddress(deviceTreeView.DeviceTree.Nodes, pingDevice.HardwareAddress.ToString());
						if (node != null && node.IsSelected)
						{
							XToolResource.WriteToLogFile("Ping Thread: Ping Thread calling processNodeSelect", false);
							node.Device = pingDevice;
							// Off the UI thread, node selection is marshalled with BeginInvoke; on
							// it, the selection is awaited directly.
							if (InvokeRequired)
							{
								BeginInvoke(new ProcessNodeDelegate(OnProcessNodeSelect), new Object[] { node });
							}
							else
							{
								await processNodeSelectAsync(node);
							}
						}
						break;	// device has been found on this ip, there is no need to continue pinging
					}

					// wait between each ping
					Thread.Sleep(1000);

				}
				// Reached only when all pings ran out; a break on cancel or on success leaves the
				// count at most at the limit.
				if (pingDevice.m_pingCount > pingCountMax)
				{
					OnStatus(this, new StatusEventArgs(string.Format(EvletixResource.GetString("Status", "DeviceNotFound"), pingAddress), 11, false, ProgressBarStyle.Continuous));
					XToolResource.WriteToLogFile(string.Format("Ping Thread" + EvletixResource.GetString("Status", "DeviceNotFound"), pingAddress), false);
					pingDevice.OnlineStatus = OnlineStatus.Offline;
				}
			}
#pragma warning disable RECS0022
			catch
			{
				// Any failure clears the status display, and the cleanup below still runs.
				OnStatus(this, null);
			}
#pragma warning restore RECS0022
			// clean up
			m_pingDevice = null;
			// Clearing m_pingDevice lets another ping run start. The count is reset on whichever
			// object pingDevice now refers to.
			pingDevice.m_pingCount = 0;
			return;
		}

		#endregion

		private void statusStrip1_Resize(object sender, EventArgs e)
		{
			tsProgress.Alignment = ToolStripItemAlignment.Right;
			// The status text takes all the strip width left over beside the right-aligned
			// progress bar.
			tsStatusText.Width = statusStrip1.Width - tsProgress.Width;
		}

		private void StartProgressMarquee(StatusEventArgs seas)
		{
			// Waits at most 100 × 10 ms for the previous worker to see inProgress false and exit,
			// pumping messages so its completion can clear IsBusy; after that the worker is started
			// only if it has stopped.
			int cnt = 100;
			// The bar's range is set to 0..100 to match the values the worker reports.
			tsProgress.ProgressBar.Minimum = 0;
			tsProgress.ProgressBar.Maximum = 100;
			tsProgress.ProgressBar.Value = 0;
			OnStatus(this, seas);

			// wait to give background worker time to finish 
			while (bgwProgress.IsBusy)
			{
				// Clearing the flag inside the wait loop asks the running worker loop to end at
				// its next check.
				inProgress = false;
				Application.DoEvents();
				Thread.Sleep(10);
				if ((cnt -=1) <= 0)
				{
					break;
				}
			}

			if (!bgwProgress.IsBusy)
			{
				inProgress = true;
				bgwProgress.RunWorkerAsync();
			}
		}
		/// <summary>
		/// Clearing inProgress ends the worker loop after its current sleep; the bar is hidden and
		/// the status is cleared.
		/// </summary>
		private void StopProgressMarquee()
		{
			// make sure last loop has finished execution
			inProgress = false;
			tsProgress.Visible = false;
			OnStatus(this, null);
		}

		/// <summary>
		/// Every 30 ms the value rises by 2: 2, 4 and so on to 100, then a 750 ms pause, and the
		/// next step past 100 wraps to 2. It runs until inProgress is cleared.
		/// </summary>
		private void bgwProgress_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			int i = 0;
			while (inProgress)
			{
				System.Threading.Thread.Sleep(30);
				i += 2;
				if (i > 100)
				{
					i = 2;
				}
				bgwProgress.ReportProgress(i);
				if (i == 100)
				{
					Thread.Sleep(750);	// pause at the end of the progress
				}
			}
		}

		private void bgwProgress_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			// The value is clamped because setting a ProgressBar Value outside Minimum..Maximum
			// throws. The refreshes repaint the bar at once.
			int i = e.ProgressPercentage;
			if (i < tsProgress.ProgressBar.Minimum)
			{
				i = tsProgress.ProgressBar.Minimum;
			}
			if (i > tsProgress.ProgressBar.Maximum)
			{
				i = tsProgress.ProgressBar.Maximum;
			}
			tsProgress.ProgressBar.Value = i;
			tsProgress.ProgressBar.Refresh();
			statusStrip1.Refresh();
		}

    }


}
