/*
 * Shows one check box per firmware type, plus a first entry for unknown devices, pre-checked from
 * a comma list of IDs, and returns the checked IDs as a new comma list. A parallel list of IDs
 * maps each list row back to its ID by index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.Windows.Forms;

namespace DeviceInstaller
{
	/// <summary>
	/// Chooses the device types a search leaves out: a comma list of firmware type IDs, "_UNK" for
	/// unknown devices.
	/// </summary>
	public class FormExcludeDevices : Form
	{
		private CheckedListBox listTypes;
		/// <summary>
		/// Same order as the list items, so a checked index indexes this list directly.
		/// </summary>
		private List<string> m_ids = new List<string>();

		public FormExcludeDevices(string excludedIds)
		{
			// Null becomes a single empty entry that matches no ID; entries are not trimmed, so "
			// X" does not match "X".
			List<string> excluded = new List<string>((excludedIds ?? "").Split(','));
			Text = "Exclude Devices";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 400);

			Label label = new Label();
			label.Text = "Device types to leave out of searches:";
			label.SetBounds(10, 10, 340, 20);
			listTypes = new CheckedListBox();
			listTypes.CheckOnClick = true;
			listTypes.SetBounds(10, 32, 340, 320);
			Add("_UNK", "Unknown devices", excluded);
			foreach (FirmwareType type in XToolResource.Products.FirmwareTypes)
			{
				Add(type.ID, string.Format("{0} ({1})", type.Name, type.ID), excluded);
			}

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(190, 365, 75, 25);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(275, 365, 75, 25);
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { label, listTypes, ok, cancel });
		}

		private void Add(string id, string text, List<string> excluded)
		{
			m_ids.Add(id);
			listTypes.Items.Add(text, excluded.Contains(id));
		}

		public string ExcludedIds
		{
			get
			{
				List<string> ids = new List<string>();
				foreach (int i in listTypes.CheckedIndices)
				{
					ids.Add(m_ids[i]);
				}
				// Checking the unknown entry and a type "X" gives "_UNK,X"; nothing checked gives
				// an empty string.
				return string.Join(",", ids.ToArray());
			}
		}
	}
}
