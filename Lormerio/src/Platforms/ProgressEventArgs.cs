using System;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Reports progress as Step out of Max; no range is enforced here.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ProgressEventArgs : EventArgs
	{
		public int Step;
		public int Max;
		/// <summary>A handler sets this to stop the transfer that reports the progress.</summary>
		public bool m_userCancelled;

		public ProgressEventArgs(int step, int max)
		{
			Step = step;
			Max = max;
		}
	}
}
