using System;
using Lormerio.Platforms;

namespace DeviceInstaller
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Opens the upgrade form for the selected device and shows the device again after it closes.
        /// </summary>
        private void Upgrade_Click(object sender, EventArgs e)
        {
            if (m_busy || currentlySelectedDevice == null)
            {
                return;
            }
            Device device = currentlySelectedDevice;
            FormInstallWizard form = new FormInstallWizard(device);
            form.ShowDialog(this);
            form.Dispose();
            OnStatus(this, null);
            UpdateDevice(device, false);
        }
    }
}
