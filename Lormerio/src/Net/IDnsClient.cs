/*
 * Declares read-write access to two DNS server addresses, a domain name and a host name.
 */
using System.Net;
using System.Runtime.InteropServices;

namespace Lormerio.Net
{
	[ComVisible(false)]
	public interface IDnsClient
	{
		IPAddress DNS1
		{
			get;
			set;
		}

		IPAddress DNS2
		{
			get;
			set;
		}

		string DomainName
		{
			get;
			set;
		}

		string HostName
		{
			get;
			set;
		}
	}
}
