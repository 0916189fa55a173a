using Lormerio.Net;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Specifies the status for device discovery.
	/// </summary>
	public enum DiscoveryStatus
	{
		/// <summary>
		/// Invalid is 0, so an unset discovery status reads as Invalid.
		/// </summary>
		Invalid,
		Found,
		AfterSCR, 
		AfterGetName,
		Complete
	}
}
