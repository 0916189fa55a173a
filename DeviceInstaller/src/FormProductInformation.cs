/*
 * Builds a resizable window that lists every entry of the given FirmwareTypeList in a four-column
 * details ListView, one row per type, with a Close button that acts as the form's cancel button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lormerio.Common;

namespace DeviceInstaller
{
	/// <summary>
	/// Lists the product table: ID, name, family and driver class of each firmware type.
	/// </summary>
	public class FormProductInformation : Form
	{
		public FormProductInformation(FirmwareTypeList firmwareTypes)
		{
			Text = "Product Information";
			MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(620, 440);

			ListView list = new ListView();
			list.View = View.Details;
			list.FullRowSelect = true;
			list.SetBounds(10, 10, 600, 385);
			// Anchored on all four sides, the list grows with the window, while the Close button
			// keeps to the bottom-right corner.
			list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			list.Columns.Add("ID", 50);
			list.Columns.Add("Name", 260);
			list.Columns.Add("Family", 130);
			list.Columns.Add("Driver class", 140);
			foreach (FirmwareType type in firmwareTypes)
			{
				// A type with no driver class (Type is null) gets an empty last column instead of
				// a null dereference.
				list.Items.Add(new ListViewItem(new string[] { type.ID, type.Name, type.Category, type.Type == null ? "" : type.Type.Name }));
			}

			Button close = new Button();
			close.Text = "Close";
			close.DialogResult = DialogResult.Cancel;
			close.SetBounds(535, 405, 75, 25);
			close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			CancelButton = close;
			Controls.AddRange(new Control[] { list, close });
		}
	}
}
