using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lormerio;
using Lormerio.Common;
using Lormerio.Platforms;


namespace Lormerio.Platforms
{
	/// <summary>
	/// Summary description for IpRoute.
	/// </summary>
    public class IpRoute
	{
		#region API Declarations

		/// <summary>
		/// The CreateIpForwardEntry function creates a new route entry in the local computer's IP routing table.
		/// </summary>
		[DllImport("Iphlpapi.dll")]
		[return: MarshalAs(UnmanagedType.U4)]
        public static extern int CreateIpForwardEntry(ref MIB_IPFORWARDROW pRoute); 

		/// <summary>
		/// The CreateIpNetEntry function adds a new entry to the Address Resolution Protocol (ARP) table on the local computer .
		/// </summary>
		[DllImport("Iphlpapi.dll")]
		[return: MarshalAs(UnmanagedType.U4)]
        public static extern int CreateIpNetEntry(ref MIB_IPNETROW pEntry);

		/// <summary>
		/// The DeleteIpForwardEntry function deletes an existing route from the local computer's IP routing table.
		/// </summary>
		[DllImport("Iphlpapi.dll")]
		[return: MarshalAs(UnmanagedType.U4)]
        public static extern int DeleteIpForwardEntry(ref MIB_IPFORWARDROW pRoute); 
		
		/// <summary>
		/// The DeleteIpNetEntry function deletes an entry from the Address Resolution Protocol (ARP) table.
		/// </summary>
		[DllImport("Iphlpapi.dll")]
		[return: MarshalAs(UnmanagedType.U4)]
        public static extern int DeleteIpNetEntry(ref MIB_IPNETROW pEntry); // remove ARP entry : DWORD DeleteIpNetEntry(PMIB_IPNETROW pArpEntry);
        
		/// <summary>
		/// The GetIpForwardTable function retrieves the IP routing table.
		/// </summary>
		[DllImport("Iphlpapi.dll")]
		[return: MarshalAs(UnmanagedType.U4)]
		public static extern int GetIpForwardTable(System.IntPtr bufptr, ref System.UInt32 dwSize, bool bOrder); // DWORD GetIpForwardTable(PMIB_IPFORWARDTABLE pIpForwardTable, PULONG pdwSize, BOOL bOrder); //discover routing table
        
		/// <summary>
		/// The GetIfTable function retrieves the interface table.
		/// </summary>
		[DllImport("Iphlpapi.dll")]
		[return: MarshalAs(UnmanagedType.U4)]
		public static extern int GetIfTable(IntPtr bufptr, ref System.UInt32 dwSize, bool bOrder);
		#endregion
		#region Structure and Class Declarations

		/// <summary>
		/// The field order and fixed sizes must match the native MIB_IFROW exactly, since
		/// GetIfIndex walks the rows by Marshal.SizeOf of this type.
		/// </summary>
		[Serializable(),StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
		public struct MIB_IFROW //DWORD for 32-bit unsigned integer
		{
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=256)] 
			public string wszName;
			public UInt32 dwIndex;
			public UInt32 dwType;
			public UInt32 dwMtu;
			public UInt32 dwSpeed;
			public UInt32 dwPhysAddrLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			public byte[] bPhysAddr;
			public UInt32 dwAdminStatus;
			public UInt32 dwOperStatus;
			public UInt32 dwLastChange;
			public UInt32 dwInOctets;
			public UInt32 dwInUcastPkts;
			public UInt32 dwInNUcastPkts;
			public UInt32 dwInDiscards;
			public UInt32 dwInErrors;
			public UInt32 dwInUnknownProtos;
			public UInt32 dwOutOctets;
			public UInt32 dwOutUcastPkts;
			public UInt32 dwOutNUcastPkts;
			public UInt32 dwOutDiscards;
			public UInt32 dwOutErrors;
			public UInt32 dwOutQLen;
			public UInt32 dwDescrLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=256)]
			public byte[] bDescr;
		};

		[Serializable(),StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
		public struct MIB_IFTABLE
		{
			public UInt32 dwNumEntries;
			/// <summary>
			/// Holds only the first row; GetIfIndex reads the rest by pointer offset from the
			/// buffer.
			/// </summary>
			public MIB_IFROW table;
		};

		/// <summary>
		/// Defines an ARP entry.
		/// </summary>
		public struct MIB_IPNETROW //mapping between IP addr and phys add; used in ARP and referenced in MIB_IFROW
		{
			public uint dwIndex;
			public uint dwPhysAddrlen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			public byte[] bPhysAddr;
			public uint dwAddr;
			public uint dwType;
		}
		
		/// <summary>
		/// Defines a routing table IP entry
		/// </summary>
		public struct MIB_IPFORWARDROW
		{
			public uint dwForwardDest; // destination IP address 
			public uint dwForwardMask; // IP address mask 
			public uint dwForwardPolicy;// OPTIONAL multi-path IP Routing Policy 
			public uint dwForwardNextHop;// the IP address of the next hop 
			public uint dwForwardIfIndex; // the local interface through which the next hop of this route should be reached 
			public uint dwForwardType; // route type - MIB_ROUTE1_ 
			public uint dwForwardProto; // protocol through which the route was learned - MIB_IPPROTO_ 
			public uint dwForwardAge; // age of the route (in seconds since the route was added or last updated, or MIB_IPROUTE_METRIC_UNUSED if this is unknown 
			public uint dwForwardNextHopAS; // OPTIONAL autonomous system number of the next hop 
			public uint dwForwardMetric1; // primary routing metric for this route 
			public uint dwForwardMetric2; // alternative routing metric for this route 
			public uint dwForwardMetric3;
			public uint dwForwardMetric4;
			public uint dwForwardMetric5;
		}

		/// <summary>
		/// The IpForwardTable structure contains a table of IP routing entries.
		/// </summary>
		public struct MIB_IPFORWARDTABLE{
			public uint dwNumEntries;
			public MIB_IPFORWARDROW[] table;
		}

        #endregion
		
		/// <summary>
		/// Contructor
		/// </summary>
		public IpRoute()
		{
		}
		
		// router functions

		/// <summary>
		/// Convenience function.
		/// </summary>
		/// <param name="device"></param>
		/// <returns>true if the device is on another subnet and routes were set up</returns>
		public static bool AddRoutes(Device device)
		{
			// Check if a new route/ARP entry is needed
			bool bIpRouteAdded = false;
			if(device != null && device.Finder != null)
			{
				IPAddress cardip = device.Finder.NetworkInterface.Address;
				IPAddress subnet = device.Finder.NetworkInterface.Subnet;
				IPAddress devip;
				// A first octet of zero means the device has no configured IP yet, so the address
				// it was found at is used instead.
				if(device.IPAddress.GetAddressBytes()[0] == 0)
				{
					devip = device.Address;
				}
				else
				{
					devip = device.IPAddress;
				}

				// Compares the network parts of the adapter address and the device address under
				// the adapter's mask; a device whose network part differs needs a host route and a
				// static ARP entry.
				if(Util.MaskIP(cardip, subnet) != Util.MaskIP(devip, subnet))
				{
					// This device isn't on our subnet, but we need to get to it
					// so, add a route and an ARP entry so we can talk to it.

					// If necessary, delete Arp and Route for a previous IP address
					DeleteArpEntry(device);
					DeleteIpRoute(device);
					// Add Arp and Route for a new IP address
					if(AddArpEntry(device))
					{
						AddIpRoute(device);
					}
					// Reports true whenever the device is off-subnet, even if creating the ARP
					// entry or the route failed.
					bIpRouteAdded = true;
				}
			}
			return bIpRouteAdded;
		}
        public static void DeleteRoutes(Device device, bool manualAdd)
        {
            // Entries are only removed when the caller says the device was added by hand; other
            // callers leave the routes in place.
            if (device != null && manualAdd)//manualAdd should be only true if one is manually adding the device
            {
                DeleteArpEntry(device);
                DeleteIpRoute(device);
            }
        }


		/// <summary>
		/// Adds a route to our IP routing table for a device that is not
		/// on this subnet.  The device was found on another subnet because of
		/// a network router change.
		/// 
		/// </summary>
		/// <param name="device"></param>
		public static bool AddIpRoute(Device device) //add routing table entries
		{
			try
			{
				if(device != null)
				{
					MIB_IPFORWARDROW ipRow = new MIB_IPFORWARDROW();
					
					//  Get IP address string in bytes
					byte[] b = device.Address.GetAddressBytes();
					
					// destination of the IP packet to this address
					ipRow.dwForwardDest = ((uint)(b[3] << 24 | b[2] << 16 | b[1] << 8 | b[0]));
					
					// subnet mask
					ipRow.dwForwardMask = 0xFFFFFFFF;

					// next hop (same as dest)
					ipRow.dwForwardNextHop = ipRow.dwForwardDest; // Address is on same Lan so no hop needed
					ipRow.dwForwardIfIndex = GetIfIndex(device);
					
					// 3 = Network management (static)
					ipRow.dwForwardProto = 3;
	
					// Set the metric to a low value, so it has a higher
					// priority over installed routes
					ipRow.dwForwardMetric1 = 20;
					
					// Entry age in seconds
					ipRow.dwForwardAge  = 0xFFFFFFFF;
	
					// route type: direct
					ipRow.dwForwardType= 3;
					ipRow.dwForwardPolicy = 0; //currently not used
					
					if (CreateIpForwardEntry(ref ipRow) == 0) 
					{
						device.RouteAdded = true;
						// Stores the destination in packed form so a later delete can rebuild the
						// same row after the device address has changed.
						device.PrevRoute = ipRow.dwForwardDest;

						return true;
					}
					else
					{
						device.RouteAdded = false;
					}
				}
			}
			catch (Exception )
			{
				// If device is null, the access here throws again out of the catch; only the API
				// path is guarded.
				device.RouteAdded = false;
			}
			return false;
		}
		
		/// <summary>
		/// Adds the ARP entry.
		/// </summary>
		/// <param name="device">The device.</param>
		public static bool AddArpEntry(Device device) //add address resolution table entries
		{
			try
			{
				if(device != null)
				{
					MIB_IPNETROW pArpEntry = new MIB_IPNETROW();
					pArpEntry.bPhysAddr = new byte[8];

					// destination of the IP packet to this address
					//convert address to byte, then set dwAddr to each byte to little-endian type
					byte[] b = device.Address.GetAddressBytes();

					// Same first-octet-lowest packing as the route destination, so PrevArpEntry
					// and PrevRoute hold comparable values.
					pArpEntry.dwAddr = ((uint)(b[3] << 24 | b[2] << 16 | b[1] << 8 | b[0]));
					// Only the first six of the eight bytes are used, for an Ethernet MAC.
					pArpEntry.dwPhysAddrlen = 6; // MAC length 6 Byte
					
					// HardwareAddress must hold at least six hyphen-separated hex pairs, such as
					// 00-11-22-33-44-55; fewer or bad pairs throw and end up as ArpEntryAdded =
					// false.
					string [] macParts = device.HardwareAddress.Split('-');

					for(int i = 0; i < 6; i++)
					{
						pArpEntry.bPhysAddr[i] = Convert.ToByte(macParts[i], 16);
					}

					// Type 4 is the static ARP type, so the entry stays until it is deleted.
					pArpEntry.dwType = 4; // MIB_IPNET_TYPE_STATIC
					// The ARP row and the route both use the interface whose MAC matches the
					// finder's adapter; an index of 0 means none was found.
					pArpEntry.dwIndex = GetIfIndex(device);
				
					if ( CreateIpNetEntry(ref pArpEntry) == 0) 
					{
						device.ArpEntryAdded = true;
						device.PrevArpEntry = pArpEntry.dwAddr;

						return true;
					}
					else
					{
						device.ArpEntryAdded = false;
					}
				}
			}
			catch (Exception )
			{
				device.ArpEntryAdded = false;
			}
			return false;
		}

		/// <summary>
		/// Deletes the IP route.
		/// </summary>
		/// <param name="device">The device.</param>
		public static bool DeleteIpRoute(Device device)
		{
			try
			{
				// Runs only when this tool recorded a route for the device, so routes made by
				// others are never touched here.
				if((device != null) && (device.RouteAdded))
				{
					MIB_IPFORWARDROW pRouteEntry = new MIB_IPFORWARDROW();

					pRouteEntry.dwForwardDest = device.PrevRoute;

                    
					pRouteEntry.dwForwardMask = 0xFFFFFFFF;
					pRouteEntry.dwForwardNextHop = pRouteEntry.dwForwardDest;
					// Row fields not set here stay zero; the delete matches on destination, mask,
					// next hop, interface and protocol.
					pRouteEntry.dwForwardIfIndex = GetIfIndex(device); //same as pArpEntry.dwIndex

					// 3 = Network management (static)
					pRouteEntry.dwForwardProto = 3;
	
					if (DeleteIpForwardEntry(ref pRouteEntry) == 0) 
					{
						device.RouteAdded = false;
						device.PrevRoute = 0;
					
						return true;
					}

				}
			}
			catch (Exception )
			{

			}
			return false;
		}

		/// <summary>
		/// Deletes the ARP entry.
		/// </summary>
		/// <param name="device">The device.</param>
		public static bool DeleteArpEntry(Device device) //removed added ip routing table entries from setting
		{
			try
			{
				if(device != null)
				{
					MIB_IPNETROW pArpEntry = new MIB_IPNETROW();
					pArpEntry.bPhysAddr = new byte[8];

					// The recorded address wins over the current one, since the device may already
					// have moved to a new IP.
					if(device.PrevArpEntry != 0)
					{
						pArpEntry.dwAddr = device.PrevArpEntry;
					}
					else
					{
						// Get the IP address string in bytes
						byte[] b = device.Address.GetAddressBytes();

						pArpEntry.dwAddr = ((uint) (b[3] << 24 | b[2] << 16 | b[1] << 8 | b[0]));
					}

					pArpEntry.dwIndex= GetIfIndex(device);
				
					if (DeleteIpNetEntry(ref pArpEntry) == 0) 
					{
						device.ArpEntryAdded = false;
						device.PrevArpEntry = 0;

						return true;
					}
					else
					{
						// The flag is cleared even when the delete fails, so a failed delete is
						// not retried through ArpEntryAdded.
						device.ArpEntryAdded = false;
					}
				}
			}
			catch (Exception )
			{
				device.ArpEntryAdded = false;
			}
			return false;
		}

		/// <summary>
		/// Gets the IF index.
		/// </summary>
		/// <param name="device">The device.</param>
		public static uint GetIfIndex(Device device)
		{
			IntPtr bufptr = IntPtr.Zero;
			IntPtr bufferBase = IntPtr.Zero;

			uint ifindex = 0;
			try
			{
				UInt32 structsize=(UInt32)(Marshal.SizeOf(typeof(MIB_IFROW)));

				UInt32 buflenght = 0;

				// The first call passes a null buffer with size 0 only to learn the needed size in
				// buflenght.
				int ret = GetIfTable(bufptr, ref buflenght, false); // http://msdn.microsoft.com/library/en-us/iphlp/iphlp/getiftable.asp
				// 122 is ERROR_INSUFFICIENT_BUFFER; the buffer is then allocated at the reported
				// size and the call repeated.
				if (ret == 122) // ERROR_INSUFFICIENT_BUFFER
				{
					Marshal.FreeCoTaskMem(bufptr);
					bufptr=Marshal.AllocCoTaskMem((int)buflenght);
					ret = GetIfTable(bufptr, ref buflenght, false); //retry to get data
				}
				// Keeps the base pointer, because bufptr is moved along the rows and the base is
				// what has to be freed.
				bufferBase = bufptr;

				if (ret == 0)
				{

					MIB_IFTABLE ifTable = new MIB_IFTABLE();
					try
					{
						ifTable = (MIB_IFTABLE) Marshal.PtrToStructure(bufptr, typeof(MIB_IFTABLE));
					}
					catch(Exception)
					{
					}

					// offset from table-base to table
					bufptr = (IntPtr)(((long)bufptr)+Marshal.SizeOf(typeof(UInt32)));

					for (uint i = 0; i < ifTable.dwNumEntries; i++)
					{
						try
						{
							MIB_IFROW row = (MIB_IFROW)Marshal.PtrToStructure(bufptr, typeof(MIB_IFROW));

							// Builds the MAC in the same hyphenated upper-case form as the
							// adapter's HardwareAddress so the two strings compare directly.
							string descMac =  string.Format("{0:X02}-{1:X02}-{2:X02}-{3:X02}-{4:X02}-{5:X02}", 
								row.bPhysAddr[0],row.bPhysAddr[1],row.bPhysAddr[2],row.bPhysAddr[3],
								row.bPhysAddr[4],row.bPhysAddr[5]).ToUpper();

							if(descMac == device.Finder.NetworkInterface.HardwareAddress.ToUpper())
							{
								ifindex = row.dwIndex;
								break;
							}
							else
							{
								// Steps by the managed size of MIB_IFROW, which has to match the
								// native row size for later rows to read correctly.
								bufptr = (IntPtr)(((long) bufptr) + structsize);
							}
						}
						catch (Exception ) 
						{

						}
					}
				}
				else
				{
					// Shows a dialog even though this can run on the task thread.
					MessageBox.Show("GetIfTable failed: " + ret.ToString());
				}
			} 
			catch (Exception )
			{

			}
		    //	Free memory if allocated
			if(bufferBase != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(bufferBase); // Free allocated memory, no longer needed
			}
			return ifindex;
		}
	}
}
