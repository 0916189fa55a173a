namespace Lormerio.Net
{
	/// <summary>
	/// ICMP echo check of one host.
	/// </summary>
	public class Ping
	{
		/// <summary>
		/// True when host answers an echo request within a second; any failure gives false.
		/// </summary>
		public static bool IsHostReachable(string host)
		{
			try
			{
				using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
				{
					return ping.Send(host, 1000).Status == System.Net.NetworkInformation.IPStatus.Success;
				}
			}
			catch
			{
				return false;
			}
		}
	}
}
