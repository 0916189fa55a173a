using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Defines the credentials used to log in to a device.
	/// </summary>
	[ComVisible(false)]
	public interface ILogin
	{
		/// <summary>
		/// Gets and sets the user name.
		/// </summary>
		string UserName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets and sets the password.
		/// </summary>
		string Password
		{
			get;
			set;
		}
	}
}
