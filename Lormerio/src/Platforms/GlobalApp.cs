namespace Lormerio.Platforms
{
	/// <summary>
	/// Application-wide values; Icons are the indexes of the task icons in the program's image list.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class GlobalApp
	{
		public enum Icons
		{
			Spin,
			Warning,
			Search,
			ConfigEdit,
			ConfigSave,
			Ok
		}
	}
}
