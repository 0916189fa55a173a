using System;
using System.Drawing;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.Platforms;

namespace Lormerio.Windows.Forms
{
	/// <summary>
	/// The product table (XToolResource.Products), and the program's product-information prompts.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Products
	{
		private FirmwareTypeList m_firmwareTypes = new FirmwareTypeList();

		public Products()
		{
			new EmbededInfoBase().AddFirmwareTypes(m_firmwareTypes);
		}

		public FirmwareTypeList FirmwareTypes
		{
			get { return m_firmwareTypes; }
		}

		/// <summary>
		/// The table entry for a two-character product ID, or null when the ID is unknown.
		/// </summary>
		public FirmwareType GetFirmwareType(string id)
		{
			if (id == null)
			{
				return null;
			}
			return m_firmwareTypes.GetFirmwareFromID(id);
		}

		/// <summary>
		/// The icon for the program's window. The product information carries no icon of its own,
		/// so the form keeps the one it has.
		/// </summary>
		public static Icon GetIcon(Form form, PibInformation pibInformation)
		{
			return form.Icon;
		}

		/// <summary>
		/// Asks whether to look for updated product information, at most once every days days and
		/// only while prompt is set. The date moves on whenever the question is asked.
		/// </summary>
		public static DialogResult CheckPrompt(ref bool prompt, ref DateTime date, int days)
		{
			if (!prompt || DateTime.Now < date.AddDays(days))
			{
				return DialogResult.Cancel;
			}
			date = DateTime.Now;
			return MessageBox.Show("Updated product information may be available. Download it now?",
				"Product Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
		}
	}
}
