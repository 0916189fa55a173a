/*
 * Lists the given network adapters and returns the description of the one chosen, preselecting the
 * first whose description matches the given name, else the first adapter. List rows are added in
 * the same order as the stored array, so the selected index picks the adapter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lormerio.Platforms;

namespace DeviceInstaller
{
	/// <summary>
	/// Options dialog: the network adapter the search uses.
	/// </summary>
	public class FormOptions : Form
	{
		private ListBox listBoxAdapters;
		private NetworkInterface[] m_interfaces;

		public FormOptions(NetworkInterface[] interfaces, string adapter)
		{
			// Null is treated as no adapters, leaving the list empty and Adapter null.
			m_interfaces = interfaces ?? new NetworkInterface[0];
			Text = "Options";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 220);

			Label label = new Label();
			label.Text = "Network adapter used to search for devices:";
			label.SetBounds(10, 10, 400, 20);
			listBoxAdapters = new ListBox();
			listBoxAdapters.SetBounds(10, 32, 400, 140);
			foreach (NetworkInterface ni in m_interfaces)
			{
				listBoxAdapters.Items.Add(string.Format("{0} ({1})", ni.Description, ni.Address));
				// Only the first adapter with a matching description is selected; later duplicates
				// are not.
				if (ni.Description == adapter && listBoxAdapters.SelectedIndex < 0)
				{
					listBoxAdapters.SelectedIndex = listBoxAdapters.Items.Count - 1;
				}
			}
			if (listBoxAdapters.SelectedIndex < 0 && listBoxAdapters.Items.Count > 0)
			{
				listBoxAdapters.SelectedIndex = 0;
			}

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(250, 185, 75, 25);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(335, 185, 75, 25);
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { label, listBoxAdapters, ok, cancel });
		}

		/// <summary>
		/// Description of the chosen adapter, or null if none.
		/// </summary>
		public string Adapter
		{
			// The selected index is also an index into m_interfaces, since rows were added in
			// array order.
			get { return listBoxAdapters.SelectedIndex < 0 ? null : m_interfaces[listBoxAdapters.SelectedIndex].Description; }
		}
	}
}
