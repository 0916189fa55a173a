/*
 * Builds a fixed-size dialog in code with user-name and password rows and OK, Cancel and Skip
 * buttons, each of which closes the form with its DialogResult. The user-name row and Skip appear
 * only when userName is true. Callers read the public text boxes after ShowDialog; when a device
 * was given, closing with OK also copies both texts onto it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lormerio.Platforms;

namespace Lormerio.Windows.Forms
{
	/// <summary>
	/// Asks for a password, or with userName set for a user name and password; then it also offers
	/// Skip (DialogResult.Ignore). Given a device, OK stores both on it for the next try.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class InstallPasswordDialogBox : Form
	{
		public TextBox textBoxUsername;
		public TextBox textBoxPassword;
		private Device m_device;

		public InstallPasswordDialogBox(bool userName) : this(userName, "Enter Password", null)
		{
		}

		public InstallPasswordDialogBox(bool userName, string title, Device device)
		{
			m_device = device;
			Label labelUsername = new Label();
			Label labelPassword = new Label();
			textBoxUsername = new TextBox();
			textBoxPassword = new TextBox();
			Button buttonOK = new Button();
			Button buttonCancel = new Button();
			Button buttonSkip = new Button();

			labelUsername.Location = new Point(12, 15);
			labelUsername.Size = new Size(80, 20);
			labelUsername.Text = "User name:";
			textBoxUsername.Location = new Point(95, 12);
			textBoxUsername.Size = new Size(190, 20);
			labelPassword.Location = new Point(12, 45);
			labelPassword.Size = new Size(80, 20);
			labelPassword.Text = "Password:";
			textBoxPassword.Location = new Point(95, 42);
			textBoxPassword.Size = new Size(190, 20);
			// Only the password is masked; the user name shows as typed.
			textBoxPassword.PasswordChar = '*';
			buttonOK.Location = new Point(50, 80);
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttonCancel.Location = new Point(130, 80);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonSkip.Location = new Point(210, 80);
			buttonSkip.Text = "Skip";
			buttonSkip.DialogResult = DialogResult.Ignore;

			// With userName false the user-name box is hidden but still empty, so OK with a device
			// stores an empty user name on it.
			labelUsername.Visible = textBoxUsername.Visible = userName;
			buttonSkip.Visible = userName;

			Text = title;
			ClientSize = new Size(300, 115);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// Enter clicks OK and Esc clicks Cancel; Skip has no key.
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			Controls.AddRange(new Control[] { labelUsername, textBoxUsername, labelPassword, textBoxPassword, buttonOK, buttonCancel, buttonSkip });
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Only OK stores the texts; Cancel and Skip leave the device's credentials as they
			// were. DialogResult is final by the time the form is closed.
			if (DialogResult == DialogResult.OK && m_device != null)
			{
				m_device.UserName = textBoxUsername.Text;
				m_device.Password = textBoxPassword.Text;
			}
			base.OnFormClosed(e);
		}
	}
}
