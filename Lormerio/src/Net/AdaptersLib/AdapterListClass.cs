/*
 * Presents the unicast addresses of all network interfaces as one flat list. The interfaces are
 * read once at construction, and InterfaceCount totals their addresses. GetInterface maps a flat
 * index back to an interface and an address position.
 */
using System;
using System.Net.NetworkInformation;

namespace Lormerio.Net.AdaptersLib
{
	public class AdapterListClass
	{
		private NetworkInterface[] ni;
		
		public AdapterListClass()
		{
			ni = NetworkInterface.GetAllNetworkInterfaces();
		}

		public int InterfaceCount()
		{
			int count = 0;

			// Any exception ends the count early and returns the partial total.
			try
			{
				for (int index = 0; index < ni.Length; index++)
				{
					count += ni[index].GetIPProperties().UnicastAddresses.Count;						
				}
			}
			catch
			{
			}
			return count;
		}

		public AdapterInfo GetInterface(int ndx)
		{	
			AdapterInfo ret = null;

			try
			{
				// With 2 and 3 addresses, index 3 maps to interface 1, address 1. An index at or
				// past the count returns null, as does any exception.
				if (ndx < InterfaceCount())
				{
					Boolean found = false;
					int i = 0;
					int adapterIndex = 0;
					int unicastIndex = 0;
					for (int index = 0; index < ni.Length; index++)
					{
						int unicastCount = ni[index].GetIPProperties().UnicastAddresses.Count;
						for (int j = 0; j < unicastCount; j++)
						{
							if (i == ndx)
							{
								adapterIndex = index;
								unicastIndex = j;
								found = true;
								break;
							}
							i++;
						}

						if (found)
							break;
					}

					ret = new AdapterInfo(ni[adapterIndex], unicastIndex);
				}
			}
			catch
			{
			}
			
			return ret;
		}
	}
}
