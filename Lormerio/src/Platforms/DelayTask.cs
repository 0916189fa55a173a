using System;
using System.Runtime.InteropServices;
using Lormerio;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Summary description for DelayTask.
	/// </summary>
	[ComVisible(false)]
	public class DelayTask
	{
		internal Task m_task;
		internal DateTime m_datetime;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="task"></param>
		/// <param name="seconds"></param>
		public DelayTask(Task task, int seconds)
		{
			m_task = task;
			// Due time is wall-clock time, so changing the system clock moves when the task runs.
			m_datetime = DateTime.Now;
			m_datetime = m_datetime.AddSeconds(seconds);
		}
	}
}
