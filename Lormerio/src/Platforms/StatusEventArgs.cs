/*
 * Event data for a status update: message text, an icon index, whether to show progress, and the
 * Windows Forms progress bar style to use.
 */
using System;
using System.Windows.Forms;

namespace Lormerio.Platforms
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class StatusEventArgs : EventArgs
	{
		public string Status;
		public int IconIndex;

		public bool ShowProgress;
		public System.Windows.Forms.ProgressBarStyle ProgressStyle;

		public StatusEventArgs(string status, int icon, bool showProgress, System.Windows.Forms.ProgressBarStyle progressStyle)
		{
			Status = status;
			IconIndex = icon;
			ShowProgress = showProgress;
			ProgressStyle = progressStyle;
		}
	}
}
