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

		public ProgressEventArgs(int step, int max)
		{
			Step = step;
			Max = max;
		}
	}
}
