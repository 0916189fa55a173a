using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using System.Collections.Generic;

using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

using Lormerio.Common;
using Lormerio.Windows.Forms;
using Lormerio.Net;
using Lormerio.Net.AdaptersLib;
using Lormerio.Net.Tftp;
using Lormerio.Net.Tcp;
using Lormerio.Platforms.Gordian;
using Lormerio.Platforms.Evolution.XPort;

using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	/// <summary>
	/// A DeviceFinder provides utility methods for discovering devices and performing firmware upgrades.
	/// </summary>
	[ComVisible(false)]
	public class DeviceFinder: GlobalizedObject
	{
		/// <summary>
		/// Occurs when status changes during finding devices and firmware upgrades.
		/// </summary>
		public event StatusEventHandler Status;
		
		/// <summary>
		/// Occurs to indicate progress during finding devices.
		/// </summary>
		public event ProgressEventHandler Progress;

		/// <summary>
		/// Occurs when a new device is found.
		/// </summary>
		public event DeviceFoundEventHandler DeviceFoundHandler;
		
		/// <summary>
		/// Seconds to wait for a device's TFTP read request in GordianWaitForReboot.
		/// _ProgressThread turns this into m_gordianTimeout*10 steps of 100 ms, so 60 gives 600
		/// steps.
		/// </summary>
		private int m_gordianTimeout = 60;
		internal NetworkInterface m_networkInterface;	// Local network interface to use for discovery
		internal ArrayList m_networkInterfaceList;		// Array of local network interfaces
		internal string m_documentListPath;				// Full pathname to DocumentList.txt file
		internal EvletixDocumentList m_evletixDocumentList;		// EVLETIX Document List
		/// <summary>
		/// Poll timeout in microseconds for broadcast searches and GetFile, because it is passed
		/// straight to Socket.Poll.
		/// </summary>
		private int m_timeout;
		/// <summary>
		/// Number of polling rounds in each reply-gathering phase of QueryDevices; each round reads
		/// until one Poll passes with nothing to read.
		/// </summary>
		private int m_intervals;
		/// <summary>
		/// Cache of PortClient entries, each holding a socket and its local and remote endpoints.
		/// CreateSocket looks entries up by local address and port, and ReleaseSockets empties the
		/// cache.
		/// </summary>
		private ArrayList m_portClients;
		/// <summary>
		/// When true, QueryDevices also runs the legacy query on ports 43282 and 43283. The wait
		/// methods turn it off for non-Gordian devices and always set it back to true afterwards.
		/// </summary>
		internal bool m_bGordian;
		internal Lormerio.Net.Tftp.Server m_gordianTftpServer;
		/// <summary>
		/// Shared with the thread running _ProgressThread, which ends its loop once this turns
		/// false. GordianWaitForReboot and WaitForNewBoot clear it.
		/// </summary>
		internal bool m_gordianWaitingForDevice;
		/// <summary>
		/// Upgrade step reached: 0 is none, 1 is after GordianAuthenticate, 2 is after
		/// GordianWaitForReboot saw the read request, and 3 is after GordianPutFile or PutFileFTP.
		/// </summary>
		internal int m_gordianPhase;
		internal string m_gordianPassword;
		/// <summary>
		/// A named mutex, so only one QueryDevices runs at a time across the threads of this
		/// process and any process that opens the same name.
		/// </summary>
		private System.Threading.Mutex m_QueryDevicesMutex;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="promptForDuplicates">unused</param>
		public DeviceFinder(bool promptForDuplicates)
		{
			m_bGordian = true;
			m_gordianTftpServer = null;
			m_gordianWaitingForDevice = false;
			m_gordianPhase = 0;
			// 1000000 microseconds is one second of silence, which ends each broadcast read loop.
			m_timeout = 1000000;
			m_intervals = 1;
			m_portClients = new ArrayList();
            // Created without an owner; QueryDevices waits on it for up to five seconds before
            // giving up with a message.
            m_QueryDevicesMutex = new Mutex(false, "QueryDevicesMutex");
			// Both lists are built here, before any search. A failed document load leaves an empty
			// list rather than an exception.
			InitNetworkInterfaceList();
			InitEvletixDocumentList();
		}

		/// <summary>
		/// Repopulates the device information in the EVLETIX Document List for the specified device
		/// </summary>
		/// <param name="device">Device</param>
		public void FindDocumentInfo(Device device)
		{
			// The lookup is by hardware address only. When there is no entry, the device keeps the
			// name, group and comment it already had.
			EvletixDocument document=m_evletixDocumentList.GetEvletixDocumentFromHW(device.HardwareAddress);

			if (document != null)
			{
				device.m_name		= document.Name;
				device.m_group		= document.Group;
				device.m_comment	= document.Comment;
			}
		}

		/// <summary>
		/// Releases the all device finding sockets.
		/// </summary>
		public void ReleaseSockets()
		{
			// Every cached socket is closed, including sockets made for other ports, so the next
			// CreateSocket must bind afresh. Any exception raised here is swallowed.
			try
			{
				IEnumerator enumerator;
				enumerator = m_portClients.GetEnumerator();
				while (enumerator.MoveNext())
				{
					PortClient portClient = (PortClient) enumerator.Current;
					portClient.m_socket.Close();
					portClient.m_socket = null;
				}
				m_portClients.Clear();
			}
			catch{}
		}

		/// <summary>
		/// Returns the list of network interfaces.
		/// </summary>
		[Browsable(false)]
		public NetworkInterface[] InterfaceList
		{
			get
			{
				// Null until InitNetworkInterfaceList has created the list. Otherwise the result
				// is a new array copy, so changing it does not change the finder's list.
				if(m_networkInterfaceList == null)
					return null;

				return (NetworkInterface[]) m_networkInterfaceList.ToArray(typeof(NetworkInterface));
			}
		}	

		/// <summary>
		/// Gets the default network interface from the registry.
		/// </summary>
		/// <returns>true if the value was successfully read from the registry.</returns>
		[Browsable(false)]
		public bool SetNetworkInterfaceFromRegistry()
		{
			bool bRetValue = false;
			try
			{
				// CreateSubKey opens the key or creates it when missing, so this needs write
				// access to HKLM. A denied access throws, and the catch makes the method return
				// false.
				RegistryKey rkLormerio = Registry.LocalMachine.CreateSubKey(@"Software\Lormerio");
				if (rkLormerio != null)
				{
					rkLormerio.Close();
					rkLormerio = Registry.LocalMachine.CreateSubKey(@"Software\Lormerio\DefaultAdapter");
					if (rkLormerio != null)
					{
						// The key's default, unnamed value holds the text that
						// WriteNetworkInterfaceToRegistry saved. It is compared with each
						// interface's ToString, so the saved choice is found again only while that
						// text stays the same.
						string adapterName = (string)rkLormerio.GetValue("");

						if (adapterName != null)
						{
							for (int i = 0 ; i < m_networkInterfaceList.Count ; i++)
							{
								if (m_networkInterfaceList[i].ToString() == adapterName)
								{
									// The first interface whose text matches becomes the selection
									// that CreateSocket and IsAddressWithinSubnet use.
									m_networkInterface = (NetworkInterface)m_networkInterfaceList[i];
									bRetValue = true;
									break;
								}
							}
						}
						rkLormerio.Close();
					}
				}
			}
			catch
			{
				// Can't write, so don't worry about it.
			}
			// False also covers a missing value and an adapter that is no longer listed; in those
			// cases the current selection is left as it was.
			return bRetValue;
		}

		/// <summary>
		/// Writes the network interface to the registry.
		/// </summary>
		/// <returns>true if the value was successfully written to the registry.</returns>
		[Browsable(false)]
		public bool WriteNetworkInterfaceToRegistry()
		{
			bool bRetValue = false;
			try
			{
				RegistryKey rkDefaultAdapter = Registry.LocalMachine.CreateSubKey(@"Software\Lormerio\DefaultAdapter");
				if (rkDefaultAdapter != null)
				{
					// A null selection throws at this point, and the catch turns that into a false
					// result.
					rkDefaultAdapter.SetValue("",m_networkInterface.ToString());
					rkDefaultAdapter.Close();
					bRetValue = true;
				}
			}
			catch
			{
				// Can't write, so don't worry about it.
			}
			return bRetValue;
		}

		/// <summary>
		/// Gets/sets the network interface to use.
		/// </summary>
		[
			Category("Network"),
				Description("The PC network card to use for communicating, where multiple cards are present.")
		]
		[TypeConverter(typeof(NetworkInterfaceTypeConverter))]
		public NetworkInterface NetworkInterface
		{
			get { return m_networkInterface; }
			set { m_networkInterface = value; }
		}

		/// <summary>
		/// Gets/sets the amount of time to wait for device responses during searches.
		/// </summary>
		[Browsable(false)]
		public int Timeout
		{
			get { return m_timeout; }
			set { m_timeout = value; }
		}

		/// <summary>
		/// Gets/sets whether to filter Gordian Knot devices when searching.
		/// </summary>
		[Browsable(false)]
		public bool FilterGordian
		{
			get { return m_bGordian; }
			set { m_bGordian = value; }
		}

		/// <summary>
		/// Updates the EVLETIX Document List with (potentially new) device info
		/// </summary>
		/// <param name="device">device</param>
		/// <param name="field">fieldname to update</param>
		public void UpdateEvletixDocumentList(Device device, string field)
		{              
			// True when the device is new to the list; then one line is appended to the file.
			// Otherwise the whole file is rewritten from the in-memory list.
			bool bAppend=false;

			EvletixDocument document=m_evletixDocumentList.GetEvletixDocumentFromHW(device.HardwareAddress);

			StreamWriter sw=null;

			if (document == null)
			{
				// A new entry takes its values straight from the device, so it needs none of the
				// copying done further down for existing entries.
				document=new EvletixDocument(device.HardwareAddress,device.m_name,device.m_group,device.m_comment);
				m_evletixDocumentList.Add(document);
				bAppend=true;
			}

			try
			{
				// push the updated info to the device, only if updating the name.
				if (field == "Name")
				{
					try
					{
						// The name is pushed to the device for every device type except
						// XPortARDevice. Any failure inside this block is ignored, and the
						// document list is still saved.
						if (!(device is XPortARDevice))
						{
							// The configuration record is read under number 226 and, once edited,
							// written back under number 194 through a cast to CobOS.Device. A
							// device that is not a CobOS.Device makes the cast throw, and the
							// empty catch skips the push.
							Stream stream = device.GetConfigurationRecord(226, false);
							if (stream != null)
							{
								BinaryReader r = new BinaryReader(stream);
								// If the stream holds fewer than 126 bytes, the array is shorter
								// and a later write past its end throws into the empty catch.
								byte[] bytes = r.ReadBytes(126);

								byte[] name = System.Text.Encoding.ASCII.GetBytes(device.m_name);

								// 0x5D is the offset of display name in the WLAN CR
								for (int i=0; i<name.Length;i++)
								{
									// The field runs from 0x5D to 0x7D, which is 33 bytes, so a
									// 40-character name keeps only its first 33 characters.
									// Example: "Lab" fills bytes 93 to 95, and byte 96 receives
									// the zero terminator.
									if (0x5D + i > 0x7D) break; // Stop if past the max name length
									bytes[0x5D+i] = name[i];
								}

								// A name of 33 characters fills the field and has no terminator.
								if (93+name.Length <= 0x7D)
									bytes[93+name.Length]=0; //Make sure string is null-terminated

								((Lormerio.Platforms.CobOS.Device)device).SetConfigurationRecord(194,new MemoryStream(bytes), false);
							}
						}
					}
					catch{}
				} // Done pushing name to device.

				// The path is read from the resource again, so the save goes to whichever file the
				// resource names now.
				m_documentListPath = XToolResource.DocumentList;

				// With bAppend false the file is opened with truncation, so the rewrite below must
				// write out every entry, not only the changed one.
				sw = new StreamWriter(m_documentListPath,bAppend);

				// Each line holds four double-quoted fields separated by commas.
				// InitEvletixDocumentList splits on every comma, so a comma inside a value becomes
				// an extra field when the file is loaded again.
				if (bAppend)
					sw.WriteLine("\"{0}\",\"{1}\",\"{2}\",\"{3}\"",
						document.HardwareAddress,
						document.Name,
						document.Group,
						document.Comment);
				else
				{
					// The existing entry is updated in place before the full list is written out,
					// so the file and the in-memory list agree.
					document.Name	=device.m_name;
					document.Group	=device.m_group;
					document.Comment=device.m_comment;

					IEnumerator     enumerator = m_evletixDocumentList.GetEnumerator();

					while (enumerator.MoveNext())
					{
						document=(EvletixDocument)enumerator.Current;
						sw.WriteLine("\"{0}\",\"{1}\",\"{2}\",\"{3}\"",
							document.HardwareAddress,
							document.Name,
							document.Group,
							document.Comment);
					}
				}
			}
			catch (Exception x)
			{
				// Errors while opening or writing the file are shown to the user instead of being
				// thrown. The writer is still flushed and closed in finally.
				Util.ShowError("Message","Error","Caption","Error",x);
			}
			finally
			{
				if (sw != null)
				{
					sw.Flush();
					sw.Close();
				}
			}
		}

		/// <summary>
		/// Initializes the list of EVLETIX documents.
		/// </summary>
		public void InitEvletixDocumentList()
		{
			try
			{
				// The list is replaced first, so a missing or unreadable file leaves an empty list
				// rather than the previous contents.
				m_evletixDocumentList = new EvletixDocumentList();
				m_documentListPath = XToolResource.DocumentList;
				string str;

				StreamReader sr=new StreamReader(m_documentListPath);
				str = sr.ReadLine();

				while (str != null)
				{
					// Example: "A1","Lab","Rack 1","" splits into four parts, and the quotes are
					// trimmed from both ends of each part. A line with fewer than four parts
					// throws, and the catch stops loading at that line.
					string[] s=str.Split(',');

					for(int i=0;i<s.Length;i++)
						s[i]=s[i].Trim('\"');

					EvletixDocument document=new EvletixDocument(s[0],s[1],s[2],s[3]);

					m_evletixDocumentList.Add(document);
					str = sr.ReadLine();
				}
				sr.Close();
			}
			catch
			{

			}
		}
		/// <summary>
		/// Initializes the list of network interfaces.
		/// </summary>
		public void InitNetworkInterfaceList()
		{
			// Host name lookup sits outside the try, so a failure here propagates to the
			// constructor instead of showing a message box.
			String strHostName = Dns.GetHostName();
			try
			{
				m_networkInterfaceList = new ArrayList();
				AdapterListClass adapterList = new AdapterListClass();
				// The host's own address list supplies each interface's Index, which is the
				// position of its address in AddressList.
				IPHostEntry hostEntryInfo = Dns.GetHostEntry(strHostName);
				int iIfCount = adapterList.InterfaceCount();
				// Next Index for Ethernet adapters that have no listed address. It starts at the
				// adapter count, so with three adapters the first such adapter gets 3 and the next
				// gets 4.
				int index = iIfCount;
				
				for(int i = 0; i < iIfCount; i ++)
				{
					AdapterInfo adapterInfo = adapterList.GetInterface(i);

					// A set adapter address picks that adapter alone, whatever its kind.
					if(XToolResource.AdapterAddress.Length > 0)
					{
						// In this mode the chosen adapter's Index is its position in the list
						// being built, so it gets 0. No other adapter is added, and if none
						// matches, the list stays empty.
						if(adapterInfo != null && adapterInfo.IPAddress == XToolResource.AdapterAddress)
						{
							NetworkInterface chosen = new NetworkInterface(adapterInfo);
							chosen.Index = m_networkInterfaceList.Count;
							m_networkInterfaceList.Add(chosen);
						}
						continue;
					}

					// Adapters without a hardware address, or not operationally Up, are skipped
					// before any address matching.
					if(adapterInfo.HardwareAddress == null || adapterInfo.HardwareAddress.Length == 0)
						continue;					

					if(adapterInfo.getNetworkInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
						continue;

					// Exclude VMWare virtualized network interfaces
					if(adapterInfo.AdapterName.StartsWith("VMware Network Adapter"))
							continue;

					// An interface whose Index is still -1 after the matching below is not added
					// to the list.
					NetworkInterface netInterface = new NetworkInterface(adapterInfo);

					// When IPv6 is allowed, match addresses of any family
					if(XToolResource.AllowIPV6)
					{
						// Any address family counts in this branch, so an IPv6 host address can
						// match the adapter's address.
						for(int j = 0; j < hostEntryInfo.AddressList.Length; j ++)
						{
							if(hostEntryInfo.AddressList[j].Equals(netInterface.Address))
							{
								netInterface.Index = j;
								break;
							}
						}

						// If no IP address is associated, create a fake adapter so that legacy applications
						// can discovery this adapter.
						if(netInterface.Index == -1 && adapterInfo.isEthernet)
						{		
							// Only Ethernet adapters receive a made-up Index here; other adapters
							// without a matching address are dropped.
							netInterface.Index = index;
							index ++;
						}
					}
					else
					{
						//only use IPV4
						for(int j = 0; j < hostEntryInfo.AddressList.Length; j ++)
						{
							// Only IPv4 entries are compared, so an adapter whose Address is IPv6
							// never matches in this branch.
							if(hostEntryInfo.AddressList[j].AddressFamily == AddressFamily.InterNetwork &&
								hostEntryInfo.AddressList[j].Equals(netInterface.Address))
							{
								netInterface.Index = j;
								break;
							}
						}

						// If no IP address is associated, create a fake adapter so that legacy applications
						// can discovery this adapter.
						if(netInterface.Index == -1 && adapterInfo.isEthernet && adapterInfo.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4) == true &&
							adapterInfo.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv6) == false)
						{
							// Here a made-up Index also requires IPv4 support together with no
							// IPv6 support.
							netInterface.Index = index;
							index ++;
						}
					}

					if(netInterface.Index != -1)
						m_networkInterfaceList.Add(netInterface);

				}
	
				// The first listed interface becomes the default; SetNetworkInterfaceFromRegistry
				// can replace it later.
				if(m_networkInterfaceList.Count > 0)
					m_networkInterface = (NetworkInterface)m_networkInterfaceList[0];
			}
			catch(Exception oEx)
			{
				// Errors are shown in a message box and not rethrown, which leaves whatever part
				// of the list had been built.
				MessageBox.Show("Error initializing network interfaces:\n" + oEx.Message);
			}
		}
		
		/// <summary>
		/// Masks IP addresses.
		/// </summary>
		/// <param name="addr"></param>
		/// <param name="mask"></param>
		/// <returns></returns>
		public IPAddress MaskedAddress(System.Net.IPAddress addr, System.Net.IPAddress mask)
		{
			byte[] addressBytes		= addr.GetAddressBytes();
			BitArray addrBits		= new BitArray(addressBytes);
			BitArray maskBits		= new BitArray(mask.GetAddressBytes());
			
			// Only mask when both addresses have the same length.
			if( addrBits.Length == maskBits.Length)
				addrBits.And(maskBits).CopyTo(addressBytes, 0);
			
			// When the two lengths differ, the first address comes back unmasked. Four bytes are
			// rebuilt through IPAddress(long): BitConverter reads them in host byte order, and
			// IPAddress(long) takes the first octet from the low byte, so on little-endian hosts
			// the octets keep their order.
			if(addressBytes.Length == 4)
				return new IPAddress((long)BitConverter.ToUInt32(addressBytes, 0));
			else
				return new IPAddress(addressBytes);
		}

		/// <summary>
		/// Returns an array of the devices available on the local network.
		/// </summary>
		/// <returns>An array of the devices available on the local network.</returns>
		public Device[] FindLocalDevices()
		{
			// A null address means a broadcast search that accepts every reply.
			return QueryDevices(null);
		}

		/// <summary>
		/// Returns a reference to the device with the specified hardware address.
		/// </summary>
		/// <param name="hardwareAddress">The hardware address (MAC) of the device to search for.</param>
		/// <returns>The device with the specified hardware address, or null if the device couldn't be found.</returns>
		public Device FindDevice(string hardwareAddress)
		{
			// Runs a full broadcast search, then compares hardware address strings exactly, so
			// case and separators must match what the device reports.
			Device[] localDevices = FindLocalDevices();
			if (localDevices == null)
				return null;

			for (int i=0; i<localDevices.Length; i++)
			{
				if (localDevices[i].HardwareAddress == hardwareAddress)
					return localDevices[i];
			}
			return null;
		}

		/// <summary>
		/// Returns a reference to the device at the specified IP address.
		/// </summary>
		/// <param name="ipaddr">The IP address of the device to search for</param>
		/// <returns>The device with the specified IP address, or null if the device couldn't be found.</returns>
		public Device FindDevice(IPAddress ipaddr)
		{
			// A unicast query. QueryDevices stops after the first matching reply, and this returns
			// the first array entry or null.
			Device[] foundDevices = QueryDevices(ipaddr);
			if (foundDevices != null && foundDevices.Length >= 1)
				return foundDevices[0];
			else
				return null;
		}

		internal void WaitForReboot(IPAddress ipaddr)
		{
			// Shows a status, then counts 100 steps of 100 ms, about ten seconds, reporting
			// progress from 0 to 9900 out of 10000. Raising Status with null ends the status
			// display.
			if (Status != null)
				Status(this, new StatusEventArgs("Rebooting "+ipaddr.ToString(), 9, true, ProgressBarStyle.Continuous));

			for (int i=0; i < 10000; i+=100)
			{
				System.Threading.Thread.Sleep(100);
				if (Progress != null)
					Progress(this, new ProgressEventArgs(i, 10000));
			}

			if (Status != null)
				Status(this, null);
		}

		/// <summary>
		/// Creates a network socket using the selected network interface.
		/// </summary>
		/// <param name="localPort">The local port to use</param>
		/// <returns></returns>
		internal Socket CreateSocket(int localPort)
		{
			// Both checks come before the cache lookup, so an unselected or unaddressed interface
			// fails with a readable message.
			if(m_networkInterface == null)
				throw new Exception("No network interface is available.  At least one network card is required.");

			if(m_networkInterface.Address == null)
				throw new Exception("Network error.  The selected network interface does not have an IP address assigned.");

			PortClient thisClient = null;
			PortClient client = null;
			IEnumerator enumerator = m_portClients.GetEnumerator();
			// A cached socket bound to the same local address and port is returned as it is, with
			// broadcast enabled again each time.
			while (enumerator.MoveNext() && thisClient==null)
			{
				client = (PortClient)enumerator.Current;
				if (client.m_localEP.Address.Equals(m_networkInterface.Address)
					&& client.m_localEP.Port == localPort)
				{
					thisClient=client;
					try
					{ thisClient.m_socket.EnableBroadcast = true; }
					catch {} 
					return thisClient.m_socket;
				}
			}

			// Up to eight bind attempts. Each SocketException clears thisClient, sleeps 250 ms and
			// counts down, so eight failures take about two seconds and end with null returned.
			int retrys = 8;
			while (retrys > 0)
			{
				try
				{
					if (thisClient == null)
					{
						thisClient = new PortClient();

						if(XToolResource.AllowIPV6)
						{
							thisClient.m_socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);

							// Because of a bug in the Socket.Bind() method, setting IPv6Only to false prevents the Bind() method
							// from assigning the port of the local endpoint.
							thisClient.m_socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);

							// Binding to the interface address ties sends and receives to the
							// selected card; the remote endpoint is the any-address on the same
							// port.
							thisClient.m_localEP = new IPEndPoint(m_networkInterface.Address, localPort);
							thisClient.m_remoteEP=new IPEndPoint(IPAddress.IPv6Any, localPort);
						}
						else
						{
							thisClient.m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

							thisClient.m_localEP = new IPEndPoint(m_networkInterface.Address, localPort);
							thisClient.m_remoteEP=new IPEndPoint(IPAddress.Any, localPort);
						}

						// The client is cached only after Bind succeeds, so a failed attempt
						// leaves nothing behind in m_portClients.
						thisClient.m_socket.Bind(thisClient.m_localEP);
						// m_localEP keeps the requested port rather than the bound one, so a later
						// call with port 0 on this address finds this entry and reuses its socket.
						m_portClients.Add(thisClient);

						try
						{
							// Broadcast must be allowed for queries sent to the broadcast address;
							// failures to set it are ignored.
							thisClient.m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
							thisClient.m_socket.EnableBroadcast = true;
						}
						catch{} 
					}
					retrys = 0;
				}
				catch (SocketException x)
				{
					thisClient = null;
					
					if (retrys > 0)
					{
						System.Threading.Thread.Sleep(250);
						retrys--;
					} 
					else
						throw x;
				}
				catch
				{
					// Other exceptions only count down, without the 250 ms pause.
					retrys--;
				}
			}

			// Callers receive null here; QueryDevices turns it into an exception that names the
			// interface.
			if (thisClient == null)
				return null;

			try
			{thisClient.m_socket.EnableBroadcast = true;}
			catch {};

			return thisClient.m_socket;
		}

		private void WriteDiag(string str)
		{
			// Diagnostic text goes to the FormDiag text box only while that form is visible;
			// otherwise it is dropped.
			FormDiag fd = (FormDiag)Mediator.GetForm("FormDiag");

			if (fd.Visible)
				fd.textBox1.AppendText(str+"\n");
		}

		private Device[] QueryDevices(IPAddress ipaddr)
		{
			Device[] devices = null;

            // Waits up to five seconds for the named mutex. On timeout no search runs, a message
            // is shown, and null is returned.
            if(this.m_QueryDevicesMutex.WaitOne(5000, false))
            {
                try
                {
                    int pollTimeout;
                    bool foundIP = false;
                    ArrayList tmpDevices = new ArrayList();
                    WriteDiag("---------- QueryDevices: Called -----------");
                    bool bUnknownFound = false;
                    // Comma-separated firmware IDs to drop from the results. The entry _UNK also
                    // drops any device whose firmware name starts with Unknown.
                    string[] excludedIDs = null;

                    #region Get the current list of excluded IDs
                    try
                    {
                        excludedIDs = XToolResource.ExcludedIds.Split(',');
                        foreach (string strID in excludedIDs)
                        {
                            if (strID == "_UNK")
                            {
                                bUnknownFound = true;
                                break;
                            }
                        }
                    }
                    catch { }
                    #endregion

                    #region Validate the network interface list
                    // With no interfaces, a message is shown and the query is skipped. The copy
                    // step below still runs, so the result is an empty array.
                    if (m_networkInterfaceList.Count == 0)
                    {
                        this.m_QueryDevicesMutex.ReleaseMutex();
                        MessageBox.Show
                            (
                            Lormerio.Common.EvletixResource.GetString("Message", "NoNetwork"),
                            Lormerio.Common.EvletixResource.GetString("Caption", "NoNetwork")
                            );
                    }
                    #endregion
                    else
                    {
                    try
                    {
                        Socket clientSocket = null;

                        #region Construct a request message
                        // Four-byte query for the config port. Byte 1 is cleared before the second
                        // send, and byte 3 is replaced for the later capability and name queries.
                        byte[] cBufferSend = new byte[4];
                        cBufferSend[0] = 0;
                        cBufferSend[1] = 1;
                        cBufferSend[2] = 0;
                        cBufferSend[3] = 0xF6;
                        #endregion

                        #region Create a client socket
                        // The socket is bound on the selected interface at the port
                        // Util.GetNextPort returns. The main, capability and name replies are all
                        // read from it.
                        int nPort = Util.GetNextPort();
                        clientSocket = this.CreateSocket(nPort);
                        if (clientSocket == null)
                        {
                            throw new Exception(string.Format(Lormerio.Common.EvletixResource.GetString("Exception", "UnableToCreateSocket"), this.NetworkInterface.Description));
                        }
                        #endregion

                        #region Look for target IP, creating EndPointLocal
                        IPAddress target = null;

                        // A given address makes the whole search unicast; otherwise the configured
                        // broadcast address is the target.
                        if (ipaddr != null)
                        {
                            target = ipaddr;
                        }
                        else
                        {
                            target = XToolResource.BroadcastAddress;
                        }

                        if (target == null)
                        {
                            throw new Exception(Lormerio.Common.EvletixResource.GetString("Exception", "NoValidAddress"));
                        }
                        #endregion

                        #region Send a request
                        // Only broadcast searches raise Status; unicast lookups, such as those in
                        // the wait loops, stay silent.
                        if (this.Status != null && ipaddr == null)
                        {
                            this.Status(this, new StatusEventArgs(Lormerio.Common.EvletixResource.GetString("Status", "SearchingAll"), 0, true, ProgressBarStyle.Continuous));
                        }

                        // oEndPoint is also the ref endpoint for ReceiveFrom in the legacy loop,
                        // where each sender overwrites it.
                        EndPoint oEndPoint = new System.Net.IPEndPoint(target, CobOS.Device.ConfigPort);
                        #endregion

                        #region Check socket to see if there is data to read
                        this.WriteDiag("  NetworkInterface.Description: " + this.NetworkInterface.Description);
                        // The legacy query runs unless the product information says to ignore
                        // legacy devices or FilterGordian is off.
                        if (!XToolResource.PibInformation.IgnoreLegacy && m_bGordian)
                        {
                            // Queries go out from port 43282, and replies are read on a separate
                            // socket bound to port 43283.
                            Socket gordianSocket = CreateSocket(43282);
                            EndPoint gordianTarget = new System.Net.IPEndPoint(target, 43282);

                            Socket gordianReplySocket = CreateSocket(43283);

                            byte[] cBufferG = new byte[8];
                            cBufferG[0] = 1;		//0x001; version
                            cBufferG[1] = 1;		//request
                            cBufferG[2] = 0;		//0x0;
                            cBufferG[3] = 0;		//0x0;
                            cBufferG[4] = 0;		//0x0;
                            cBufferG[5] = 0xFF;	//0xFF;
                            cBufferG[6] = 0;		//0x0;
                            cBufferG[7] = 0;		//0x0;

                            try
                            {
                                // Sending twice, 500 ms apart, gives a device a second chance to
                                // answer if one datagram is lost.
                                gordianSocket.SendTo(cBufferG, gordianTarget);
                                System.Threading.Thread.Sleep(500);
                                gordianSocket.SendTo(cBufferG, gordianTarget);

                                int timeout;
                                // Poll takes microseconds: one second of silence ends a broadcast
                                // read, and 0.1 second ends a unicast one.
                                if (ipaddr == null)
                                    timeout = 1000000;
                                else
                                    timeout = 100000;

                                while (gordianReplySocket.Poll(timeout, SelectMode.SelectRead))
                                {
                                    byte[] cBufferReadG = new byte[256];
                                    int cRecv = gordianReplySocket.ReceiveFrom(cBufferReadG, ref oEndPoint);
                                    // Byte 1 is the reply command and byte 4 its status. Only
                                    // command 4 with status 0 creates a device; other replies are
                                    // only logged.
                                    byte cmd = cBufferReadG[1];
                                    byte status = cBufferReadG[4];

                                    WriteDiag("  [QueryDevices]:Gordian cRec = " + cRecv + " REP = " + oEndPoint);

                                    if (cmd == 0x04 && status == 0)		//0x04 gReplyRaw, GL_STATUS_SUCCESS
                                    {
                                        IPAddress RepIpAddress = ((IPEndPoint)oEndPoint).Address;

                                        // In a unicast search, replies from other addresses are
                                        // read and ignored, which keeps the socket drained.
                                        if (ipaddr == null || RepIpAddress.Equals(ipaddr))
                                        {
                                            // Setting foundIP lets a unicast lookup that is
                                            // already answered skip the main read loop.
                                            foundIP = true;

                                            Lormerio.Platforms.Gordian.Device newDevice = new Lormerio.Platforms.Gordian.Device(((IPEndPoint)oEndPoint).Address, cBufferReadG, this);

                                            // A device whose firmware ID is listed, or whose name
                                            // starts with Unknown when _UNK is listed, is skipped
                                            // before it is reported.
                                            if (excludedIDs != null)
                                            {
                                                bool skipDevice = false;

                                                foreach (string strID in excludedIDs)
                                                {
                                                    if (strID == newDevice.FirmwareType.ID)
                                                    {
                                                        skipDevice = true;
                                                        break;
                                                    }
                                                    else
                                                        if (bUnknownFound && newDevice.FirmwareType.Name.StartsWith("Unknown"))
                                                    {
                                                        skipDevice = true;
                                                        break;
                                                    }
                                                }
                                                if (skipDevice)
                                                    continue;
                                            }

                                            if (XToolResource.MarkAsUnreachable)
                                            {
                                                // A device outside the selected interface's subnet
                                                // is still listed, but is marked Unreachable.
                                                if (!IsAddressWithinSubnet(newDevice.Address))
                                                    newDevice.OnlineStatus = OnlineStatus.Unreachable;
                                            }

                                            // Override whatever version is in the out of WLAN header with the product type in PB0 (if any)
                                            try
                                            {
                                                // A non-empty ProductType replaces the firmware
                                                // type's name. A SocketException raised while
                                                // reading it aborts the search; any other error is
                                                // ignored.
                                                if (newDevice.ProductType != string.Empty)
                                                    newDevice.FirmwareType.Name = newDevice.ProductType;
                                            }
                                            catch(SocketException ex)
                                            {
                                                throw ex;
                                            }
                                            catch
                                            {
                                                // Unable to retrieve product type, continue.
                                            }

                                            // Duplicates are detected by hardware address, so a
                                            // device that answers both sends is listed once.
                                            if (!InDeviceList(newDevice, tmpDevices))
                                            {
                                                // Document info is merged and Finder is set before
                                                // the first notification, so handlers already see
                                                // the stored name.
                                                FindDocumentInfo(newDevice);
                                                newDevice.Finder = this;
                                                tmpDevices.Add(newDevice);
                                                NotifyDeviceFound(newDevice);
                                            }
                                        }

                                        // A unicast search stops reading after the first
                                        // successful reply.
                                        if (ipaddr != null)
                                            break;
                                    }
                                    else
                                        this.WriteDiag(string.Format("  In Gordian Loop: cmd {0} status {1}", cmd, status));
                                }
                            }
                            catch (SocketException x)
                            {
                                // Socket errors go to the outer handler; any other error ends only
                                // the legacy phase.
                                throw x;
                            }
                            catch
                            {
   
                            }
                        }

                        EndPoint cobosTarget = new System.Net.IPEndPoint(target, CobOS.Device.ConfigPort);

                        try
                        {
                            // The main query is also sent twice, with byte 1 cleared in the second
                            // copy.
                            clientSocket.SendTo(cBufferSend, cobosTarget);
                            cBufferSend[1] = 0;
                            System.Threading.Thread.Sleep(500);
                            clientSocket.SendTo(cBufferSend, cobosTarget);
                        }
                        catch (SocketException x)
                        {
                            throw x;
                        }
                        catch
                        {
                            this.WriteDiag("  Failed to send to socket for 0x77FE");
                        }

                        // This block, including the capability and name phases, runs for every
                        // broadcast search, and for a unicast search only when the legacy query
                        // found nothing.
                        if (ipaddr == null || (ipaddr != null && foundIP == false))
                        {
                            #region Determine time to poll
                            // A unicast lookup waits 0.2 seconds per Poll, while broadcasts wait
                            // m_timeout.
                            if (ipaddr == null)
                                pollTimeout = this.m_timeout;
                            else
                                pollTimeout = 200000;
                            #endregion

                            #region Search for Lormerio-based Devices
                            for (int c = 0; c < m_intervals; c++)
                            {
                                this.WriteDiag(string.Format("  In Evletix Loop: i {0}", c));
                                try
                                {
                                    // Each round reads until one Poll passes with nothing to read;
                                    // later replies are left for the next round or phase.
                                    while (clientSocket.Poll(pollTimeout, SelectMode.SelectRead))
                                    {
                                        byte[] cBufferRecv = new byte[8192];
                                        EndPoint client = new IPEndPoint(IPAddress.Any, 0);
                                        int cRecv = clientSocket.ReceiveFrom(cBufferRecv, ref client);

                                        this.WriteDiag("  [QueryDevices]:CoBOS cRec = " + cRecv + " REP = " + client);

                                        // Only replies of 30 or 62 bytes are treated as device
                                        // answers; other sizes are logged above and then dropped.
                                        if (cRecv == 30 || cRecv == 62)		//0x77FE
                                        {
                                            Device newDevice = null;
                                            IPAddress RepIpAddress = ((IPEndPoint)client).Address;
                                            if (ipaddr == null || RepIpAddress.Equals(ipaddr))
                                            {
                                                // Returns null when the firmware type is unknown and
                                                // unknowns are ignored; a null device is skipped
                                                // below.
                                                newDevice = CreateEvletixDevice(cBufferRecv, ((IPEndPoint)client).Address);

                                                if (excludedIDs != null && newDevice != null)
                                                {
                                                    bool skipDevice = false;

                                                    foreach (string strID in excludedIDs)
                                                    {
                                                        if (strID == newDevice.FirmwareType.ID)
                                                        {
                                                            skipDevice = true;
                                                            break;
                                                        }
                                                        else
                                                            if (bUnknownFound && newDevice.FirmwareType.Name.StartsWith("Unknown"))
                                                        {
                                                            skipDevice = true;
                                                            break;
                                                        }
                                                    }

                                                    if (skipDevice)
                                                    {
                                                        // continue moves on to the next read, not to the
                                                        // next round.
                                                        continue;
                                                    }
                                                }

                                                if (newDevice != null)
                                                {
                                                    if (XToolResource.MarkAsUnreachable)
                                                    {
                                                        if (!IsAddressWithinSubnet(newDevice.Address))
                                                            newDevice.OnlineStatus = OnlineStatus.Unreachable;
                                                    }

                                                    if (!InDeviceList(newDevice, tmpDevices))
                                                    {
                                                        FindDocumentInfo(newDevice);
                                                        newDevice.Finder = this;
                                                        tmpDevices.Add(newDevice);
                                                        NotifyDeviceFound(newDevice);
                                                    }
                                                }
                                                if (ipaddr != null)
                                                    break;
                                            }
                                        }
                                    }
                                }
                                catch (SocketException x)
                                {
                                    this.WriteDiag(string.Format("  In Evletix Loop: Exception {0}", x));
                                    throw x;
                                }
                                catch (Exception ex)
                                {
                                    this.WriteDiag(string.Format("  In Evletix Loop: Exception {0}", ex));
                                }
                                // A unicast search makes a single round.
                                if (ipaddr != null)
                                    break;
                                if (Progress != null)
                                {
                                    // Progress reports the round number out of 10, and the
                                    // Sleep(0) yield happens only when a handler is attached.
                                    Progress(this, new ProgressEventArgs(c, 10));
                                    System.Threading.Thread.Sleep(0);
                                }
                            }
                            #endregion

                            #region Get the SCR from cobOS devices
                            try
                            {
                                // The capability query is sent only when something was found, and
                                // to the same target. Replies update devices already in
                                // tmpDevices; unmatched senders are ignored.
                                if (tmpDevices.Count > 0)
                                {
                                    // Build new message - "SCR"
                                    cBufferSend[3] = 0xF4;

                                    cobosTarget = new IPEndPoint(target, CobOS.Device.ConfigPort);
                                    clientSocket.SendTo(cBufferSend, cobosTarget);

                                    for (int k = 0; k < m_intervals; k++)
                                    {
                                        while (clientSocket.Poll(pollTimeout, SelectMode.SelectRead))
                                        {
                                        byte[] cBufferRecv = new byte[8192];
                                        EndPoint client = new IPEndPoint(IPAddress.Any, 0);

                                        int cRecv = clientSocket.ReceiveFrom(cBufferRecv, ref client);

                                        if (cRecv > 4)
                                        {
                                            // A capability reply must be longer than 4 bytes and
                                            // start with 0, 0, 0, 0xF5.
                                            if (cBufferRecv[0] == 0 && cBufferRecv[1] == 0 && cBufferRecv[2] == 0 && cBufferRecv[3] == 0xF5)
                                            {
                                                // Flag bytes 6 to 8 are read only when the reply has
                                                // more than 32 bytes and at least one of bytes 6 to
                                                // 11 is non-zero. Otherwise bytes 4 and 5 are tried
                                                // as a product code.
                                                if ((cRecv > 32) && ((cBufferRecv[6] | cBufferRecv[7] | cBufferRecv[8] | cBufferRecv[9] | cBufferRecv[10] | cBufferRecv[11]) != 0))
                                                {
                                                    Device locdev = null;
                                                    for (int j = 0; j < tmpDevices.Count; j++)
                                                    {
                                                        Device rd = (Device)tmpDevices[j];
                                                        string deviceAddress = rd.Address.ToString();
                                                        string[] result = client.ToString().Split(':');

                                                        if (result != null && result.Length > 0 && result[0] == deviceAddress)
                                                        {
                                                            locdev = rd;
                                                            break;
                                                        }
                                                    }

                                                    if (locdev != null)
                                                    {
                                                        // Each flag is a single bit: GetSCRValue(buf, 6, 0)
                                                        // is bit 0 of byte 6, continuing up to bit 7 of byte
                                                        // 8.
                                                        locdev.m_doesAESDataStream = GetSCRValue(cBufferRecv, 6, 0);
                                                        locdev.m_doesAESControlStream = GetSCRValue(cBufferRecv, 6, 1);
                                                        locdev.m_configPinsAvailable = GetSCRValue(cBufferRecv, 6, 2);
                                                        locdev.m_does485 = GetSCRValue(cBufferRecv, 6, 3);
                                                        locdev.m_920BaudAvailable = GetSCRValue(cBufferRecv, 6, 4);
                                                        locdev.m_wiredAvailable = GetSCRValue(cBufferRecv, 6, 5);
                                                        locdev.m_lanBridging = GetSCRValue(cBufferRecv, 6, 6);

                                                        locdev.m_77FESetup = GetSCRValue(cBufferRecv, 7, 0);
                                                        locdev.m_doesSNMP = GetSCRValue(cBufferRecv, 7, 1);
                                                        locdev.m_doesHTTP_Serv = GetSCRValue(cBufferRecv, 7, 2);
                                                        locdev.m_SetupHTTP = GetSCRValue(cBufferRecv, 7, 3);
                                                        locdev.m_doesRFC2217 = GetSCRValue(cBufferRecv, 7, 4);
                                                        locdev.m_230BaudAvailable = GetSCRValue(cBufferRecv, 7, 5);
                                                        locdev.m_emailTriggerAvailable = GetSCRValue(cBufferRecv, 7, 6);
                                                        locdev.m_GPIO_Comm = GetSCRValue(cBufferRecv, 7, 7);

                                                        locdev.m_TCPMode = GetSCRValue(cBufferRecv, 8, 0);
                                                        locdev.m_DGramMode = GetSCRValue(cBufferRecv, 8, 1);
                                                        locdev.m_MDMMode = GetSCRValue(cBufferRecv, 8, 2);
                                                        locdev.m_HostList = GetSCRValue(cBufferRecv, 8, 3);
                                                        locdev.m_SetupTelnet = GetSCRValue(cBufferRecv, 8, 4);
                                                        locdev.m_SetupMon = GetSCRValue(cBufferRecv, 8, 5);
                                                        locdev.m_doesTFTP = GetSCRValue(cBufferRecv, 8, 6);
                                                        locdev.m_DHCPBootp = GetSCRValue(cBufferRecv, 8, 7);

                                                        int len;
                                                        // Bytes 16 to 31 hold a version text that ends at
                                                        // the first zero; if all 16 bytes are non-zero, the
                                                        // string has 16 characters.
                                                        for (len = 0; len < 16; len++)
                                                        {
                                                            if (cBufferRecv[16 + len] == 0)
                                                                break;
                                                        }

                                                        if (len == 0)
                                                            locdev.m_VersionFromSCR = "";
                                                        else
                                                            locdev.m_VersionFromSCR = System.Text.Encoding.ASCII.GetString(cBufferRecv, 16, len);

                                                        // Byte 32 is stored as a plain count; the length
                                                        // check above ensures it was received.
                                                        locdev.m_numWebPages = cBufferRecv[32];

                                                        // Marks that these fields came from a reply, set
                                                        // before handlers are told.
                                                        locdev.m_SCRValid = true;

                                                        NotifyDeviceAfterSCR(locdev);
                                                    }
                                                }
                                                else if ((cBufferRecv[4] | cBufferRecv[5]) != 0)
                                                {
                                                    Device locdev = null;

                                                    // Find the device that matches the ip of the current sending client.
                                                    for (int j = 0; j < tmpDevices.Count; j++)
                                                    {
                                                        Device rd = (Device)tmpDevices[j];
                                                        string deviceAddress = rd.Address.ToString();
                                                        string[] result = client.ToString().Split(':');

                                                        if (result != null && result.Length > 0 && result[0] == deviceAddress)
                                                        {
                                                            locdev = rd;
                                                            break;
                                                        }
                                                    }

                                                    if (locdev != null)
                                                    {
                                                        // Grab the product code and set the subtype from it.
                                                        Int16 productCode = (Int16)((cBufferRecv[5] & 0xFF) << 8 | (cBufferRecv[4] & 0xFF));
                                                        // The product code is little-endian in bytes 4 and
                                                        // 5: 0xA2 followed by 0x21 gives 0x21A2, which sets
                                                        // SubType 2. Only firmware ID E7 gets a SubType;
                                                        // 0x2100 leaves it unchanged, and any other code
                                                        // gives 1.
                                                        if (locdev.FirmwareType.ID == "E7")
                                                        {
                                                            switch (productCode)
                                                            {
                                                                case 0x2100:
                                                                    break;
                                                                case 0x21A2:
                                                                    locdev.SubType = 2;
                                                                    break;
                                                                case 0x21B2:
                                                                    locdev.SubType = 3;
                                                                    break;
                                                                default:
                                                                    locdev.SubType = 1;
                                                                    break;
                                                            }
                                                        }

                                                        // Handlers are told for every matched reply, whether
                                                        // or not SubType changed.
                                                        NotifyDeviceAfterSCR(locdev);
                                                    }
                                                }
                                            }
                                        }
                                        }
                                    }
                                }
                            }
                            catch (SocketException x)
                            {
                                throw x;
                            }
                            catch
                            {
                            }
                            #endregion

                            #region Get name for EDS devices
                            try
                            {
                                // The name query reuses the four-byte buffer with byte 3 changed,
                                // so byte 1 is still cleared from the second main send.
                                if (tmpDevices.Count > 0)
                                {
                                    // Build new message - "Name"
                                    cBufferSend[3] = 0xE2;

                                    cobosTarget = new IPEndPoint(target, CobOS.Device.ConfigPort);
                                    clientSocket.SendTo(cBufferSend, cobosTarget);

                                    for (int k = 0; k < m_intervals; k++)
                                    {
                                        while (clientSocket.Poll(pollTimeout, SelectMode.SelectRead))
                                        {
                                        byte[] cBufferRecv = new byte[8192];
                                        EndPoint client = new IPEndPoint(IPAddress.Any, 0);

                                        int cRecv = clientSocket.ReceiveFrom(cBufferRecv, ref client);

                                        if (cRecv > 4)
                                        {
                                            // Name replies start with 0, 0, 0, 0xd2, and senders
                                            // are matched with IPAddress.Equals rather than by
                                            // endpoint text.
                                            if (cBufferRecv[0] == 0 && cBufferRecv[1] == 0 && cBufferRecv[2] == 0 && cBufferRecv[3] == 0xd2)
                                            {
                                                Device locdev = null;

                                                for (int j = 0; j < tmpDevices.Count; j++)
                                                {
                                                    Device rd = (Device)tmpDevices[j];

                                                    if (((IPEndPoint)client).Address.Equals(rd.Address))
                                                    {
                                                        locdev = rd;
                                                        break;
                                                    }
                                                }
                                                if (locdev != null)
                                                {
                                                    // The name field starts at byte 97. A first byte of
                                                    // 0x00 or 0xFF means there is no name, and the
                                                    // device keeps its current one.
                                                    if (cBufferRecv[97] != 0x00 && cBufferRecv[97] != 0xFF)
                                                    {
                                                        int j;
                                                        // Up to 33 bytes are read, stopping at a zero: "Lab"
                                                        // followed by a zero gives "Lab", and 33 non-zero
                                                        // bytes give all 33 characters.
                                                        for (j = 97; j < 97 + 33; j++)
                                                        {
                                                            if (cBufferRecv[j] == 0) break;
                                                        }
                                                        locdev.m_name = System.Text.Encoding.ASCII.GetString(cBufferRecv, 97, j - 97);
                                                        NotifyDeviceAfterGetName(locdev);
                                                    }
                                                }
                                            }
                                        }
                                        }
                                    }
                                }
                            }
                            catch (SocketException x)
                            {
                                throw x;
                            }
                            catch
                            {
                            }
                            #endregion
                        }
                        #endregion

                        // Raising Status with null ends the search status shown at the start.
                        if (Status != null && ipaddr == null)
                            Status(this, null);
                    }
                    catch (SocketException soex)
                    {
                        // Winsock error 10054, connection reset, is swallowed so the devices found
                        // so far are still returned. Other socket errors are shown in a message
                        // box and rethrown.
                        if (soex.ErrorCode != 10054)
                        {
                            MessageBox.Show("An error occurred while processing a socket:\n" +
                                "Error Code: " + soex.ErrorCode + "\n" +
                                "Message:    " + soex.Message + "\n" +
                                "Stack:      " + soex.StackTrace);
                            throw soex;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any other error clears the status and propagates to the caller.
                        if (Status != null)
                            Status(this, null);

                        throw e;
                    }
                    }
                    #region Copy discovered devices to device array
                    // Devices are copied in discovery order, and each one gets its Complete
                    // notification; a search that finds nothing yields an empty array.
                    devices = new Device[tmpDevices.Count];
                    for (int d = 0; d < tmpDevices.Count; d++)
                    {
                        devices[d] = (Device)tmpDevices[d];
                        NotifyDeviceComplete(devices[d]);
                    }
                    #endregion
                }
                catch (Exception x)
                {
                    throw x;
                }
                finally
                {
                    try
                    {
                        // Releases the mutex on every exit path after a successful wait; a failure
                        // to release is ignored.
                        this.m_QueryDevicesMutex.ReleaseMutex();
                    }
                    catch{}
                }
            }
            else 
            {
                // Reached when another search held the mutex for five seconds; null is returned.
                MessageBox.Show(Lormerio.Common.EvletixResource.GetString("Exception", "QueryDeviceHung"));
            }
			return devices;
		}

		/// <summary>
		/// Each Notify method sets DiscoveryStatus only when a handler is attached, so with no
		/// subscribers the stage is never updated.
		/// </summary>
		private void NotifyDeviceAfterSCR(Device device)
		{
			if (DeviceFoundHandler != null) 
			{
				device.DiscoveryStatus = DiscoveryStatus.AfterSCR;

				DeviceFoundHandler(this, new DeviceFoundEventArgs(device));
			}
		}

		private void NotifyDeviceAfterGetName(Device device)
		{
			if (DeviceFoundHandler != null) 
			{
				device.DiscoveryStatus = DiscoveryStatus.AfterGetName;

				DeviceFoundHandler(this, new DeviceFoundEventArgs(device));
			}
		}

		private void NotifyDeviceComplete(Device device)
		{
			if (DeviceFoundHandler != null) 
			{
				device.DiscoveryStatus = DiscoveryStatus.Complete;

				DeviceFoundHandler(this, new DeviceFoundEventArgs(device));
			}
		}

		private void NotifyDeviceFound(Device device)
		{
			if (DeviceFoundHandler != null) 
			{
				device.DiscoveryStatus = DiscoveryStatus.Found;

				DeviceFoundHandler(this, new DeviceFoundEventArgs(device));
			}
		}

		/// <summary>
		/// Linear search by exact hardware address string; the list holds only Device objects that
		/// QueryDevices added.
		/// </summary>
		private bool InDeviceList(Device device, ArrayList list)
		{
			bool foundIt = false;

			foreach (object obj in list)
			{
				Device dev = obj as Device;
				if (device.HardwareAddress == dev.HardwareAddress)
				{
					foundIt = true;
					break;
				}
			}
			return foundIt;
		}

		/// <summary>
		/// Creates the proper Device object for the specified firmware type.
		/// </summary>
		/// <param name="bufferRecv">Bytes received for the query response.</param>
		/// <param name="IpAddress">IP address of the device to create a device for.</param>
		/// <returns>The Device object for the specified firmware type.</returns>
		public Device CreateEvletixDevice(byte[] bufferRecv, IPAddress IpAddress)
		{
			// The firmware type key is bytes 8 and 9 of the reply, read as two characters; for
			// example, 'E' and '7' give "E7".
			Device thisDevice = null;

			//If we received a reply from an included firmware, we worry, otherwise, we skip the device
			FirmwareType fwType = XToolResource.Products.GetFirmwareType(new string((char)bufferRecv[8],1) + new string((char)bufferRecv[9],1));

			if (fwType != null)
			{
				System.Reflection.ConstructorInfo constructor = null;

				try
				{
					// Looks for the type's public constructor taking IPAddress, byte[] and
					// DeviceFinder. A type without one falls back to the generic CobOS.Device, as
					// does an unknown key, unless IgnoreUnknowns is set; in that case null is
					// returned.
					constructor = fwType.Type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
						System.Reflection.CallingConventions.HasThis,	new Type[] {typeof(IPAddress), typeof(byte[]), typeof(DeviceFinder)}, null);
				}
				catch {}

				if (constructor != null)
				{
					thisDevice = (Device)constructor.Invoke(new object[]{IpAddress, bufferRecv, this});
				}
				else 
				{
					if (!XToolResource.PibInformation.IgnoreUnknowns)
						thisDevice = new Lormerio.Platforms.CobOS.Device(IpAddress, bufferRecv, this);
				}
			}
			else {

				if (!XToolResource.PibInformation.IgnoreUnknowns)
					thisDevice = new Lormerio.Platforms.CobOS.Device(IpAddress, bufferRecv, this);
			}

			return thisDevice;
		}

		internal bool GetSCRValue(byte[] scr,int byteIndex,byte bit)
		{
			// Example: byte 0x05 with bit 2 gives mask 0x04, and 0x05 AND 0x04 equals 0x04, so the
			// result is true; bit 1 gives false.
			byte mask=(byte)(1 << bit);

			if ((scr[byteIndex] & mask) != mask)
				return false;
			else
				return true;
		}

		internal void PutFile(IPAddress ipaddr, string devicePath, Stream filestream)
		{
			Socket clientSocket = null;

			try
			{
				// Up to five consecutive two-second windows without any reply are allowed before
				// the transfer fails.
				int retryCount=5;

				if (Status != null)
					Status(this,new StatusEventArgs("Sending to "+ipaddr.ToString(),4,true,ProgressBarStyle.Continuous));

				bool cont=true;
				// Port 0 lets the system choose the local port; the socket is cached and reused
				// like any other.
				clientSocket=CreateSocket(0);

				EndPoint tftpServer=new IPEndPoint(ipaddr,69);
				// The newline and tab are placeholders: below, each newline becomes 0x00 and the
				// tab becomes 0x02. The packet therefore starts 00 02, a TFTP write request,
				// followed by the zero-terminated path, the octet mode, and the blksize 512,
				// timeout 4 and tsize options.
				string options=string.Format("\n\t{0}\noctet\nblksize\n{1}\ntimeout\n{2}\ntsize\n{3}\n",
					devicePath,
					512,
					4,
					filestream.Length);

				byte[] bufferSend=new ASCIIEncoding().GetBytes(options);

				for(int i=0;i<bufferSend.Length;i++)
				{
					if (bufferSend[i] == 0x0A)
						bufferSend[i]=0x00;
					if (bufferSend[i] == 0x09)
						bufferSend[i]=0x02;
				}

				//Time to send request
				int n=bufferSend.Length-4;

				//Time to send first packet
				clientSocket.SendTo(bufferSend, n+4, SocketFlags.None, tftpServer);

				cont=true;
				// nextBlock 0 means no data has been sent yet, so the first acknowledgement,
				// whatever its number, starts block 1.
				ushort nextBlock = 0;
				ushort blockReceived = 0;
				int retry = 0;

				System.Console.WriteLine("DeviceFinder.PutFile Socket: {0}", clientSocket.GetHashCode());

				while(cont && retry < retryCount)
				{
					bool	firstTime = true;

					//Wait for ack packet
					while (cont && clientSocket.Poll(2000000,SelectMode.SelectRead))
					{
						// firstTime stays true only if a whole two-second window passed with
						// nothing to read.
						firstTime = false;

						// Reset the retry counter since we saw valid traffic
						retry = 0;

						byte[] bufferRecv=new byte[512];
						// ReceiveFrom overwrites tftpServer with the sender, so later data goes to
						// the port the device answered from rather than port 69.
						int cRecv=clientSocket.ReceiveFrom(bufferRecv, ref tftpServer);

						// A TFTP packet carries at least an opcode and a block number or error code
						if (cRecv < 4)
							continue;

						// Datagrams from other hosts are read and ignored.
						if (((IPEndPoint)tftpServer).Address.Equals(ipaddr))
						{
							// Anything other than an acknowledgement, opcode 4, is treated as an
							// error packet; the text after the 4-byte header becomes the exception
							// message.
							if (bufferRecv[1] != 4)
							{
								char[] chars = new char[cRecv-4];
								Encoding.UTF8.GetDecoder().GetChars(bufferRecv, 4, cRecv-4, chars, 0);
								throw new Exception(new string(chars));
							}

							// The first data packet replaces the request buffer with a 516-byte
							// one: 4 header bytes and 512 data bytes.
							if (bufferSend.Length != (512+4))
								bufferSend=new byte[512+4];

							
							//Setup Opcode
							bufferSend[0] = 0x00;
							bufferSend[1] = 0x03;

							// The block number is big-endian in bytes 2 and 3: 0x01 followed by
							// 0x2C gives 300.
							blockReceived = (ushort)( ((bufferRecv[3]) | 
												(bufferRecv[2] << 8)));
			
							// Only an acknowledgement of the block last sent moves forward. Any
							// other number resends the same packet with its length n unchanged.
							if(nextBlock == 0 || nextBlock == blockReceived )
							{
								nextBlock ++;

								// Setup Block High
								bufferSend[2] = (byte)((nextBlock&0xFF00) >> 8 );

								// Setup Block Low
								bufferSend[3] = (byte)(nextBlock & 0xFF );
							
								try
								{
									// A read error counts as end of file with n set to 0, which
									// sends an empty final block.
									n=filestream.Read(bufferSend, 4, 512);
								}
								catch
								{
									n=0;
								}
							}

							if(nextBlock > 0)
								clientSocket.SendTo(bufferSend, n+4, SocketFlags.None, tftpServer);
				
							// The transfer drives progress only up to half the file length; the
							// finally block fills in the rest.
							if (Progress != null)
								Progress(this, new ProgressEventArgs((int)((filestream.Position*.5)),
									(int)filestream.Length));

							// A block shorter than 512 bytes is the last one, so a file of exactly
							// 1024 bytes ends with an empty third block.
							if (n < 512)
								cont=false;
						}
					}
					//If we've missed the window for first data packet (usually on SCr)
					// we should resend the original request
					retry++;
					// A silent window resends whatever bufferSend holds: the request before any
					// data has been sent, and the last data block after that.
					if(firstTime)
					{
						clientSocket.SendTo(bufferSend, n+4, SocketFlags.None, tftpServer);
					}

					// Need to show dialog and progress while waiting for PCR and SCR to complete
					if (filestream.Position == 0 && Progress != null)
						Progress(this, new ProgressEventArgs(retry, retryCount));
				}

				// cont still being true means five silent windows in a row.
				if(cont == true)
				{
					#region Process communications error message
					throw new Exception(EvletixResource.GetString("Exception", "CommError"));
					#endregion
				}

				if (Status != null)
					Status(this,null);
			}
			catch (Exception e)
			{
				System.Console.WriteLine("Exception in DeviceFinder.PutFile:\n" + e.ToString());
				throw e;
			} 
			finally
			{
				#region Release sockets
				if(clientSocket != null)
				{
					// Every cached socket is closed, not only this one.
					ReleaseSockets();

					// Last section of progress updates are emulated
					int fileLength = (int) filestream.Length;
					int progress = (int) (filestream.Position*.5);
					// Example: a length of 10000 at position 10000 gives progress 5000 and delta
					// 500, so eleven one-second steps report 5000, 5500 and so on up to 10000.
					// This adds about eleven seconds, even after an error.
					int delta = (fileLength-progress)/10;
				
					for(int i = 0; i < 11;i ++)
					{
						
						if (Progress != null)
						{
							if (progress>fileLength)
								progress=fileLength;
							
							Progress(this, new ProgressEventArgs(progress, fileLength));
						}

						progress += delta;
						System.Threading.Thread.Sleep(1000);
					}
				}
				#endregion
			}
		}

		internal void GordianAuthenticate(Device device, string localpath)
		{
            IPAddress ipaddr = device.IPAddress;
            
            Gordian.Device gdev = (Gordian.Device)device;
            // The commands go to the device over HTTP on port 80.
            OidClient oidClient = new OidClient(ipaddr, 80);
			// The password is reset to its built-in default and the phase to 0 at each start;
			// SendGetCommand replaces the password when the device rejects it.
			m_gordianPassword="system";
			m_gordianPhase = 0;

			if (Status != null)
				Status(this,new StatusEventArgs("Authenticating "+ipaddr.ToString(),4,true,ProgressBarStyle.Continuous));

			if (Progress != null)
				Progress(this, new ProgressEventArgs(1, 5));

			// Extract filename out of path
			if (localpath != null && localpath.Length > 0)
			{
				// Only the name after the last backslash is sent: "C:\fw\image.bin" gives
				// "image.bin". With no backslash, or a backslash at index 0, the whole string is
				// kept.
				int i = localpath.LastIndexOf("\\");
				i = i <= 0 ? 0 : i + 1;

				// Each step is a separate authenticated request, and each one except the last also
				// fetches /cmd_done.html.
				SendGetCommand(gdev, oidClient, "/now.oid?OidTN4.7=" + localpath.Substring(i), true);

				if (Progress != null)
					Progress(this, new ProgressEventArgs(2, 5));
			}
	
			// The selected interface's address is sent as the value of two OIDs in turn.
			SendGetCommand(gdev, oidClient, "/now.oid?OidTN4.4=" + m_networkInterface.Address, true);

			if (Progress != null)
				Progress(this, new ProgressEventArgs(3, 5));

			SendGetCommand(gdev, oidClient, "/now.oid?OidTN4.5=" + m_networkInterface.Address, true);
			if (Progress != null)
				Progress(this, new ProgressEventArgs(4, 5));

			// The last command skips cmd_done; after it, phase 1 lets GordianWaitForReboot go
			// ahead.
			SendGetCommand(gdev, oidClient, "/now.oid?OidC2.12=on", false);

			m_gordianPhase = 1;

			if (Progress != null)
				Progress(this, new ProgressEventArgs(5, 5));

			if (Status != null)
				Status(this,null);
		}

		private void SendGetCommand( Gordian.Device gDevice,  OidClient oidClient, string strGetOid, bool sendCmdDone )
		{
			string strRes;
			string strCredentials = "";
			string strNonce;
			while(true)
			{
				// A fresh nonce is fetched for every attempt, and everything after "Nonce=" to the
				// end of the response is taken as the nonce.
				strRes = oidClient.HttpGet("/nonce.auth", null);
				int nonceIndex;
				if( (nonceIndex = strRes.IndexOf("Nonce=")) < 0)
				{
					throw new Exception("Unable to retrieve creditials from device.");
				}

				strNonce = strRes.Substring(nonceIndex+6) ;
				// The password is upper-cased before GetCreds, so the case typed in the dialog
				// makes no difference.
				string strGivenPW = m_gordianPassword.ToUpper();
				byte[] credentialBytes=gDevice.GetCreds(null, strGivenPW, strNonce );
				// The first 16 credential bytes become 32 hex digits, lower-cased for the header;
				// for example, 0xAB and 0x01 give "ab01".
				String credentialsHex = "";
				for( int i=0; i < 16; i++)			//16					
					credentialsHex = credentialsHex + credentialBytes[i].ToString("X2");

				strCredentials = "SrvrCreds=" + credentialsHex.ToLower() + "; SrvrNonce=" + strNonce;
				strRes = oidClient.HttpGet( strGetOid, strCredentials);
				// A response containing 403 Forbidden prompts for a new password and loops back
				// for a new nonce; Cancel aborts with an exception.
				if ( strRes.IndexOf("403 Forbidden", 0, strRes.Length) > 0)
				{
                    // PW Failed try again 
					Windows.Forms.InstallPasswordDialogBox dlg = new Windows.Forms.InstallPasswordDialogBox(false);
					dlg.StartPosition = FormStartPosition.CenterParent;

					Form owner = Mediator.GetForm("FormInstallWizard");

					if( dlg.ShowDialog(owner) == DialogResult.Cancel)
						throw new Exception("User cancelled upgrade.");

					m_gordianPassword = dlg.textBoxPassword.Text;
				}
				else
				{
                    break;
				}
			}
			// The cmd_done request sends the same credential string that the accepted command
			// used.
			if( sendCmdDone )
				strRes = oidClient.HttpGet( "/cmd_done.html", strCredentials );
		}

		/// <summary>
		/// Converts one hex digit: '7' gives 7 and 'c' gives 12; only lowercase letters map to 10
		/// through 15.
		/// </summary>
		private byte charToByte(char ch)
		{
			if(ch >= '0' && ch <= '9')
				return (byte)(ch - '0');
			else
				return (byte)(ch - 'a' + 10);
		}
		
		private void _ProgressThread()
		{
			// Runs on its own thread in steps of 100 ms, up to m_gordianTimeout*10 steps, which is
			// 600 for 60 seconds. It stops early when the wait flag clears or no Progress handler
			// is attached.
			for(int i = 0; i < m_gordianTimeout*10 && m_gordianWaitingForDevice; i ++)
			{
				if (Progress == null)
					break;

				Progress(this, new ProgressEventArgs(i, m_gordianTimeout*10));
				System.Threading.Thread.Sleep(100);
			}

			// Clearing the flag on exit marks the wait as over, even when the loop ran out of
			// steps first.
			m_gordianWaitingForDevice = false;
		}
		
		internal void GordianWaitForReboot(Device device)
		{
			// Only phase 1, after GordianAuthenticate, waits; any other phase is reset to 0 and
			// the method returns.
			if (m_gordianPhase == 1)
			{
				IPAddress ipaddr = device.Address;

				if (Status != null)
					Status(this,new StatusEventArgs("Waiting for reboot of "+ipaddr.ToString(),4,true,ProgressBarStyle.Continuous));

				m_gordianTimeout=60;
				m_gordianWaitingForDevice=true;

				// Progress runs on a separate thread because WaitForReadRequest blocks this one.
				Thread prog = new Thread(new ThreadStart(_ProgressThread));
				prog.Start();

				try
				{
					// Create TFTP Server, open a port, and wait for the device
					m_gordianTftpServer = new Server(m_networkInterface.Address,ipaddr);

					// A result of 0 is treated as a timeout and ends the upgrade with an
					// exception.
					int ret = m_gordianTftpServer.WaitForReadRequest(m_gordianTimeout);
				
					if (ret == 0)
						throw new Exception("Timed out waiting for the Device to respond.");
				}
				catch (Exception e)
				{
					throw e;
				}
				finally
				{
					// Clearing the flag stops the progress thread, whether the wait succeeded or
					// failed.
					m_gordianWaitingForDevice = false;
				}

				// The server stays in m_gordianTftpServer so that GordianPutFile can answer the
				// pending read request.
				m_gordianPhase = 2;

				if (Status != null)
					Status(this,null);
			}
			else
				m_gordianPhase = 0;
		}

		internal void GordianPutFile(Device device, Stream filestream)
		{
			IPAddress ipaddr = device.Address;

			// Only phase 2 sends anything; in every case the phase becomes 3.
			if (m_gordianPhase == 2)
			{
				if (Status != null)
					Status(this,new StatusEventArgs("Sending firmware to "+ipaddr.ToString(),4,true,ProgressBarStyle.Continuous));

				Progress(this, new Lormerio.Platforms.ProgressEventArgs(0, 1));

				if (m_gordianTftpServer == null)
					throw new Exception("Device not updated.");

				// The stored server sends the stream in answer to the device's read request, and
				// is then dropped so it is not used a second time.
				m_gordianTftpServer.processReadRequest(filestream, Progress, m_gordianTimeout);
				m_gordianTftpServer = null;

				if (Status != null)
					Status(this,null);
			}

			m_gordianPhase = 3;
		}

		internal void PutFileFTP(Device device, string remoteDirectory, string fileName)
		{
			FTPConnection ftp = new FTPConnection(device);
            ftp.ReadTimeout = XToolResource.FtpReadTimeout;
            ftp.WriteTimeout = XToolResource.FtpWriteTimeout;

			// XPortARDevice transfers run with Force200 off and SkipSendRead on; all other devices
			// run with Force200 on.
			bool force200 = true;
			bool skipSendRead = false;

			if(device.m_finder == null )
				throw new Exception("Unable to get network interface");

			try
			{
				Progress(this, new ProgressEventArgs(1, 30));
				{
					if (device is XPortARDevice)
					{
						force200 = false;
						skipSendRead = true;
					}
					else
						force200 = true;

					// Open is retried after each credentials dialog until it succeeds or the user
					// cancels. Any Open failure, not only a wrong password, brings up the dialog.
					while(true)
					{
						try
						{
							ftp.Open(device.Address.ToString(), device.UserName, device.Password);
							break;
						}
						catch
						{
                            Form owner = Mediator.GetForm("FormInstallWizard");

							// Incorrect password, prompt again
							InstallPasswordDialogBox dlg = new InstallPasswordDialogBox(true, "Enter FTP Username and Password", device);
							dlg.textBoxUsername.Text = device.UserName;
							
							if(dlg.ShowDialog(owner) == DialogResult.Cancel)
							{
								throw new Exception("User cancelled upgrade");
							}
						}
					}

					Progress(this, new ProgressEventArgs(2, 30));
					ftp.Force200 = force200;
					ftp.SkipSendRead = skipSendRead;

					// The remote name is remoteDirectory followed by the local file name, so
					// remoteDirectory must already end with a separator.
					ftp.SendFile(fileName, Progress, remoteDirectory+Path.GetFileName(fileName), FTPFileTransferType.Binary);

					System.Threading.Thread.Sleep(100);
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// The connection is closed without waiting on every path, including after errors.
				ftp.CloseNoWait();
			}

			// Phase 3 is set only when the send did not throw.
			m_gordianPhase = 3;
		}

		internal void PutStreamFTP(Device device, Stream stream, string remoteDirectory, string remoteFileName)
		{
			// Follows the same open and retry steps as PutFileFTP, but uploads a stream under a
			// given name after creating the remote directory, and leaves the phase unchanged.
			FTPConnection ftp = new FTPConnection(device);
            ftp.ReadTimeout = XToolResource.FtpReadTimeout;
            ftp.WriteTimeout = XToolResource.FtpWriteTimeout;
			
			bool force200 = true;
			bool skipSendRead = false;

			if(device.m_finder == null )
				throw new Exception(EvletixResource.GetString("Exception", "NoNetworkInterface"));

			try
			{
				
				Progress(this, new ProgressEventArgs(1, 30));
				{
					
					if (device is XPortARDevice)
					{
						force200 = false;
						skipSendRead = true;
					}
					else
						force200 = true;

					while(true)
					{
						try
						{
							ftp.Open(device.Address.ToString(), device.UserName, device.Password);
							break;
						}
						catch
						{
							Form owner2 = Mediator.GetForm("FormInstallWizard");
							// Incorrect password, prompt again
							InstallPasswordDialogBox dlg = new InstallPasswordDialogBox(true, "Enter FTP Username and Password", device);
							dlg.textBoxUsername.Text = device.UserName;
							
							if(dlg.ShowDialog(owner2) == DialogResult.Cancel)
							{
								throw new Exception("User cancelled upgrade");
							}
						}
					}
				
					Progress(this, new ProgressEventArgs(2, 30));
					ftp.Force200 = force200;
					ftp.SkipSendRead = skipSendRead;

					//Create the temp directory if required. No error if already exists
					CreateDirectory(ftp, remoteDirectory);

					// The directory was created first with errors ignored, so an existing
					// directory causes no failure.
					ftp.SendStream(stream, Progress, remoteDirectory + remoteFileName, FTPFileTransferType.Binary);

					System.Threading.Thread.Sleep(100);
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				ftp.CloseNoWait();
			}
		}

		internal void PutFileListFTP(Device device, string remoteDirectory, string[] fileList)
		{
			// Uploads several files over one connection into one remote directory; the file count
			// drives progress.
			FTPConnection ftp = new FTPConnection(device);
            ftp.ReadTimeout = XToolResource.FtpReadTimeout;
            ftp.WriteTimeout = XToolResource.FtpWriteTimeout;

			bool force200 = true;
			bool skipSendRead = false;

			if(device.m_finder == null )
				throw new Exception(EvletixResource.GetString("Exception", "NoNetworkInterface"));

			try
			{
				{
					if (device is XPortARDevice)
					{
						force200 = false;
						skipSendRead = true;
					}
					else
						force200 = true;

					while(true)
					{
						try
						{
							ftp.Open(device.Address.ToString(), device.UserName, device.Password);
							break;
						}
						catch
						{
							Form owner2 = Mediator.GetForm("FormInstallWizard");
							// Incorrect password, prompt again
							InstallPasswordDialogBox dlg = new InstallPasswordDialogBox(true, "Enter FTP Username and Password", device);
							dlg.textBoxUsername.Text = device.UserName;
							
							if(dlg.ShowDialog(owner2) == DialogResult.Cancel)
							{
								throw new Exception("User cancelled upgrade");
							}
						}
					}
				
					ftp.Force200 = force200;
					ftp.SkipSendRead = skipSendRead;

					//Create the temp directory if required. No error if already exists
					CreateDirectory(ftp, remoteDirectory);

					int n = 0;
					foreach(string filePath in fileList)
					{
						//Not validating the directory, just the file
						int nSlash = filePath.LastIndexOf('\\');
						
						// With no backslash the whole path is used as the name; otherwise the part
						// after the last backslash is used, so "C:\a\b.bin" gives "b.bin".
						if(nSlash == -1)
						{
							nSlash = 0;
						}
						else
						{
							nSlash++;
						}

						// Progress reports files started, n out of the total before each send,
						// then the total out of the total at the end.
						if(Progress != null)
							Progress(this, new ProgressEventArgs(n++, fileList.Length));

						string destination = remoteDirectory + filePath.Substring(nSlash);

						// No per-file progress handler is passed, so only the file count is shown.
						ftp.SendFile(filePath, null, destination, FTPFileTransferType.Binary);

						System.Threading.Thread.Sleep(100);
					}

					if (Progress != null)
						Progress(this, new ProgressEventArgs(fileList.Length, fileList.Length));
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				ftp.CloseNoWait();
			} 
		}

		internal void CreateDirectory(FTPConnection ftp, string directory)
		{
            // This method walks the parent directories and creates ones that don't exist (i.e. CreateDirectory("/usr/foo/bar/baz")

			if (directory != null && directory.Length>0)
			{
				// Example: "/usr/foo/bar" makes /usr, then /usr/foo, then /usr/foo/bar. Empty
				// segments from repeated or leading slashes are skipped, and every path is made
				// absolute.
				string[] segments=directory.Split('/');
				string path="";

				foreach(string segment in segments)
				{
					if (segment.Length>0)
					{
						path+="/" + segment;
						try
						{
							// Errors are ignored so that directories which already exist don't
							// stop the walk.
							ftp.MakeDir(path);
						}
						catch
						{}
					}
				}
			}
		}

		internal void WaitForNewBoot(Device device)
		{
			bool foundIt		= false;
			IPAddress ipaddr	= device.Address;
			Device newDevice	= null;
			int UnicastWaitTime = XToolResource.UnicastWaitTime;
            int BroadcastWaitTime = XToolResource.BroadcastWaitTime;

			// TaskStatus false means the task was stopped. It is checked before each step, so a
			// stop takes effect within one lookup.
			if (device.TaskStatus == false) return;

			if( Status != null)
				Status(this,new StatusEventArgs(string.Format(EvletixResource.GetString("Status", "WaitingForBoot"), ipaddr.ToString()),4,true,ProgressBarStyle.Continuous));

			if (Progress != null)
				Progress(this, new ProgressEventArgs(3, 60));

			// XPortAR devices need extra time after a reboot, so wait it out.
			if (device is XPortARDevice)
			{
				// An XPortARDevice first waits about ten seconds, 99 steps of 100 ms, and then
				// uses 30 for both wait budgets.
				UnicastWaitTime = 30;
				BroadcastWaitTime = 30;

				for (int i = 1; i< 100; i++)
				{
					if (device.TaskStatus == false) return;

					if (Progress != null)
						Progress(this, new ProgressEventArgs(i, 100));
					
					System.Threading.Thread.Sleep(100);
				}
			}
			

			// Unicast phase: up to UnicastWaitTime*5-1 lookups at the old address, so 30 gives 149
			// lookups.
			for (int i=1; i<UnicastWaitTime*5; i++)
			{
				if (device.TaskStatus == false) return;
				if (Progress != null)
					Progress(this, new ProgressEventArgs(i, UnicastWaitTime*5));

				
				// Progress is detached during the nested search so its round reports don't
				// overwrite this loop's progress, and it is restored in finally.
				ProgressEventHandler progress = Progress;
				

				try
				{
					Progress = null;

					// Legacy filtering is turned off for non-Gordian devices, so only the main
					// query runs; it is always set back to true afterwards.
					if (!(device is Gordian.Device))
						device.Finder.FilterGordian = false;
					newDevice=FindDevice(device.Address);
				}
				catch (Exception e)
				{
					throw e;
				}
				finally
				{
					Progress=progress;
					// Sockets are released after each lookup, so the next lookup binds afresh.
					device.Finder.ReleaseSockets();
					device.Finder.FilterGordian = true;
				}

				if (newDevice != null)
				{
					// The found device's address, firmware and SCR version are copied onto the
					// original object, which remains the one callers hold.
					device.Address					= newDevice.Address;
					device.FirmwareType				= newDevice.FirmwareType;
					device.FirmwareVersion			= newDevice.FirmwareVersion;
					device.m_VersionFromSCR			= newDevice.m_VersionFromSCR;
					device.OnlineStatus				= OnlineStatus.Online;

					foundIt=true;

					m_gordianWaitingForDevice=false;

					System.Threading.Thread.Sleep(1000);


					break;
				} 
				else
					System.Threading.Thread.Sleep(100);
			}

			// If the address lookups found nothing, broadcast searches by hardware address follow,
			// which also find a device that came back at a new address.
			if (newDevice==null)
			{
				for (int i=1; i<BroadcastWaitTime*5; i++)
				{
					if (device.TaskStatus == false) return;
					if (Progress != null)
						Progress(this, new ProgressEventArgs(i, BroadcastWaitTime*5));

				
					ProgressEventHandler progress = Progress;
				

					try
					{
						Progress=null;

						if (!(device is Gordian.Device))
							device.Finder.FilterGordian = false;
						// Each attempt here is a full broadcast search, which waits m_timeout per
						// Poll rather than the 0.2 seconds of a unicast lookup.
						newDevice=FindDevice(device.HardwareAddress.ToString()); 
					}
					catch (Exception e)
					{
						throw e;
					}
					finally
					{
						Progress=progress;
						device.Finder.ReleaseSockets();
						device.Finder.FilterGordian = true;
					}

					if (newDevice != null)
					{
						device.Address					= newDevice.Address;
						device.FirmwareType				= newDevice.FirmwareType;
						device.FirmwareVersion			= newDevice.FirmwareVersion;
						device.m_VersionFromSCR			= newDevice.m_VersionFromSCR;
						device.OnlineStatus				= OnlineStatus.Online;

						foundIt=true;

						m_gordianWaitingForDevice=false;

					System.Threading.Thread.Sleep(1000);

						break;
					} 
					else
						System.Threading.Thread.Sleep(100);
				}
			}
				
			// Not finding the device marks the task as failed.
			if (!foundIt)
				device.TaskStatus=false;

			// The phase returns to 0 whether or not the device came back.
			m_gordianPhase=0;
		}

		/// <summary>
		/// Works in the opposite direction to WaitForNewBoot: it succeeds once the device stops
		/// answering at its address.
		/// </summary>
		internal void WaitForProcessing(Device device)
		{
			bool foundIt		= false;
			IPAddress ipaddr	= device.Address;
			Device newDevice	= null;
			int totalTime		= 60;


			if (device.TaskStatus == false) return;

			if( Status != null)
				Status(this,new StatusEventArgs(string.Format(EvletixResource.GetString("Status", "WaitForProcessing"), ipaddr.ToString()),4,true,ProgressBarStyle.Continuous));

			if (Progress != null)
				Progress(this, new ProgressEventArgs(3, totalTime));
			
			// Up to 59 unicast lookups, each followed by a one-second sleep; a device still
			// answering after all of them marks the task as failed.
			for (int i=1; i<totalTime; i++)
			{
				if (device.TaskStatus == false) return;
				if (Progress != null)
					Progress(this, new ProgressEventArgs(i, totalTime));

				
				ProgressEventHandler progress = Progress;
				

				try
				{
					Progress=null;

					if (!(device is Gordian.Device))
						device.Finder.FilterGordian = false;
					newDevice=FindDevice(device.Address);
				}
				catch (Exception e)
				{
					throw e;
				}
				finally
				{
					Progress=progress;
					device.Finder.ReleaseSockets();
					device.Finder.FilterGordian = true;
				}

				// A null result is counted as success.
				if (newDevice == null)
				{
					foundIt=true;

					System.Threading.Thread.Sleep(1000);

					break;
				}
				else
				{
					System.Threading.Thread.Sleep(1000);
				}
			}
			if (!foundIt)
				device.TaskStatus=false;
		}

		internal Stream GetFile(IPAddress ipaddr, string devicePath)
		{
			// Port 0 lets the system pick the local port; the socket stays cached until
			// ReleaseSockets runs.
			Socket clientSocket = CreateSocket(0);
			EndPoint tftpServer=new IPEndPoint(ipaddr,69);
			// Read request layout: a 2-byte opcode 1, the path, a zero, "octet", and a zero. A
			// path of length L needs L+9 bytes, so "a.cfg" takes 14.
			byte[] arrBuf = new byte[devicePath.Length+9];
			arrBuf[0] =0;
			arrBuf[1] =1;
			int i;
			for( i=0; i<devicePath.Length; i++)
				arrBuf[2+i] = (byte)devicePath[i];
			arrBuf[i+2] = 0;
			arrBuf[i+3] = 0x6f;
			arrBuf[i+4] = 0x63;
			arrBuf[i+5] = 0x74;			//octet
			arrBuf[i+6] = 0x65;
			arrBuf[i+7] = 0x74;
			arrBuf[i+8] = 0;

			clientSocket.SendTo(arrBuf, tftpServer);

			Stream retStream = new MemoryStream();
			bool cont=true;
			// Each Poll waits m_timeout microseconds, and one second of silence ends the read with
			// whatever has been received.
			while(cont && clientSocket.Poll(m_timeout, SelectMode.SelectRead))
			{
				byte[] bufRecv=new byte[516];
				// tftpServer takes the sender's endpoint, so acknowledgements go to the port the
				// device answers from.
				int cRecv = clientSocket.ReceiveFrom(bufRecv, ref tftpServer);
				if (cRecv < 4)
					continue;
				BinaryReader br = new BinaryReader(new MemoryStream(bufRecv) );
				br.ReadByte();
				int opcode = br.ReadByte();
				br.ReadUInt16();
				// Opcode 5 is a TFTP error: null is returned and any partial data is dropped. Any
				// opcode other than 3 throws.
				if( opcode == 5)		//error code
					return null;
				if( opcode != 3)		// Data
					throw new Exception("Communications Error");
				if (cRecv > 4)
					retStream.Write(bufRecv, 4, cRecv-4);
				// A packet shorter than 516 bytes, carrying fewer than 512 data bytes, is the last
				// one; it is still acknowledged below.
				if (cRecv < 516)
					cont = false;
				byte[] bufSend = new byte[4];
				bufSend[0] = 0;
				bufSend[1] = 4;
				// The acknowledgement echoes the received block number bytes unchanged.
				bufSend[2] = bufRecv[2];
				bufSend[3] = bufRecv[3];
				clientSocket.SendTo(bufSend, tftpServer);
			}
			// The stream is left positioned at its end, so a reader must seek back to 0 first.
			return retStream;
		}

        /// <summary>
        /// Determines whether the specified address is within the device finders currently selected subnet.
        /// </summary>
        /// <param name="addr">IP Address to check for.</param>
        /// <returns>true if the address is reachable on the selected subnet, false otherwise.</returns>
        /// <remarks>
        /// Performs this by taking the current subnet mask and the address being tested
        /// AND'ing the address being tested against the mask, and AND'ing the current
        /// address being tested against the mask.  Return the comparison of the results.
        /// </remarks>
        public bool IsAddressWithinSubnet(IPAddress addr)
        {
            IPAddress result = MaskedAddress(m_networkInterface.Subnet, m_networkInterface.Address);
            IPAddress testResult = MaskedAddress(m_networkInterface.Subnet, addr);
            return result.Equals(testResult);
        }
    }
}
