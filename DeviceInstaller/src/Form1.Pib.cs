using System;
using System.Windows.Forms;
using Lormerio.Windows.Forms;

namespace DeviceInstaller
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		private void ProductInformation_Click(object sender, EventArgs e)
		{
			ShowPibEditor(false);
		}

		/// <summary>
		/// Shows the product table. update is true when the user accepted the startup prompt for
		/// updated product information; nothing here fetches a newer table, so both ways show the
		/// table the program holds.
		/// </summary>
		private void ShowPibEditor(bool update)
		{
			using (FormProductInformation form = new FormProductInformation(XToolResource.Products.FirmwareTypes))
			{
				form.ShowDialog(this);
			}
		}
	}
}
