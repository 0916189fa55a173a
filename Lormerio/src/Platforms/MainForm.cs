using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	/// <summary>
	/// The main window's toolbar as TaskPing addresses it: each button by its position.
	/// </summary>
	[ComVisible(false)]
	public static class MainForm
	{
		public enum ToolbarButton
		{
			Search,
			Upgrade,
			Telnet,
			Manage
		}
	}
}
