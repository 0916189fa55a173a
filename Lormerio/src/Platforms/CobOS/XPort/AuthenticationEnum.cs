/*
 * Lists five authentication choices, numbered from zero with None first.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum AuthenticationEnum
	{
		None, 
		Shared, 
		TLS, 
		TTLS, 
		PEAP
	}
}
