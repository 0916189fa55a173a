namespace Lormerio.Windows.Forms
{
	/// <summary>
	/// Options of the product information base (the product table and its updates).
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PibInformation
	{
		/// <summary>Shows the menu item that browses the product information base.</summary>
		public bool AllowDiBrowse = true;
		/// <summary>Where an updated product table is fetched from; empty means no update prompt.</summary>
		public string PibDownloadFile = "";
		/// <summary>Skips the older UDP 43282 search.</summary>
		public bool IgnoreLegacy = false;
		/// <summary>Drops replies whose product ID is not in the table.</summary>
		public bool IgnoreUnknowns = false;
	}
}
