using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Edits a secret in a masked box: a string value, or the first writable string property of
	/// the value (such as WiPortDevice.EncryptionClass.EncryptionStr), which is changed in place.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PasswordTextboxEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			PropertyDescriptor target = null;
			if (!(value is string) && value != null)
			{
				foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(value))
				{
					if (pd.PropertyType == typeof(string) && !pd.IsReadOnly)
					{
						target = pd;
						break;
					}
				}
				if (target == null)
				{
					return value;
				}
			}
			using (InstallPasswordDialogBox dlg = new InstallPasswordDialogBox(false))
			{
				dlg.textBoxPassword.Text = target == null ? (string)value : (string)target.GetValue(value);
				if (dlg.ShowDialog() != DialogResult.OK)
				{
					return value;
				}
				if (target == null)
				{
					return dlg.textBoxPassword.Text;
				}
				target.SetValue(value, dlg.textBoxPassword.Text);
				return value;
			}
		}
	}
}
