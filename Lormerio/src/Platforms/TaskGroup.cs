using System;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
    /// <summary>
    /// TaskGroup Class
    /// </summary>
    [ComVisible(false)]
    public class TaskGroup : Task
    {
		/// <summary>
        /// Name of this taskgroup
        /// </summary>
		private string m_name;

        /// <summary>
        /// Holds all tasks in this group
        /// </summary>
		private Task[] m_tasks;

        /// <summary>
        /// Progress event
        /// </summary>
		public override event ProgressEventHandler OnProgress;
		
		/// <summary>
		/// Current step indicator
		/// </summary>
		private int m_step;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tasks"></param>
		public TaskGroup(string name, Task[] tasks)
		{
			m_name = name;
			m_tasks = tasks;
		}

        /// <summary>
        /// Display name for this group
        /// </summary>
		public override string ToString()
		{
			return m_name;
		}

		/// <summary>
		/// progress rerturns based on a percentage
		/// </summary>			
		public override int Progress
		{
			// Integer percent of steps done; a group of 4 after one step gives 25. A zero-length
			// group throws here.
			get { return 100 * m_step / m_tasks.Length; }
		}
		
		/// <summary>
		/// gets all tasks in this group
		/// </summary>
		public Task[] Tasks
		{
            get { return m_tasks; }
		}

		/// <summary>
		/// runs all tasks
		/// </summary>
		public override void Run()
		{
			m_step = 0;
			// Sub-tasks run one after another on the calling thread; null entries are skipped but
			// still count as steps.
			while (m_step < m_tasks.Length)
			{
				// Checked only between sub-tasks, so a running sub-task finishes unless it was
				// cancelled itself.
				if (m_cancel)
				{
					break;
				}
				if (m_tasks[m_step] != null)
				{
					m_tasks[m_step].Run();
				}

				// notify progress
				if (OnProgress != null)
				{
					OnProgress(this, new ProgressEventArgs(m_step + 1,
						m_tasks.Length));
				}
				m_step++;
			}
		}
    }
}
