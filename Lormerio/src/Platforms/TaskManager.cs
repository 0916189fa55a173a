using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lormerio.Windows.Forms;
using Lormerio;
using Lormerio.Common;

namespace Lormerio.Platforms
{
	// TaskManager event arguments:
	//	StatusEventArgs
	//	ProgressEventArgs
	//	TaskEventArgs
	//	CancelEventArgs

    #region Argument Classes

    #region TaskEventArgs Class
    /// <summary>
    /// Contains the task an event refers to.
    /// </summary>
    [ComVisible(false)]
    public class TaskEventArgs : EventArgs
    {
        public Task Task;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="task"></param>
        public TaskEventArgs(Task task)
        {
            Task = task;
		}
    }
    #endregion

    #region CancelEventArgs Class
    /// <summary>
    /// Contains information about a cancelled search/task.
    /// </summary>
    [ComVisible(false)]
    public class CancelEventArgs : EventArgs
    {
        public string Str;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="str"></param>
        public CancelEventArgs(string str)
        {
            Str = str;
        }
    }
    #endregion

    #endregion


    #region TaskManager Class
    /// <summary>
    /// A class that runs our tasks on a background thread.
    /// </summary>
    [ComVisible(false)]
    public class TaskManager
    {
        #region events
        public event StatusEventHandler Status;
        
        public event ProgressEventHandler Progress;
        
        public event TaskEventHandler Complete;
        
        public event CancelEventHandler Cancel;

        public event TaskEventHandler Begin;

        public event TaskEventHandler Post;

        public event TaskEventHandler Abort;
        #endregion

		/// <summary>
		/// Created when Enabled goes true and cleared by the loop on exit or by Enabled = false.
		/// </summary>
		private Thread m_thread;		// handle to thread
		private	bool m_enabled;			// thread termination flag
		private	Queue m_queue;			// queued tasks

        /// <summary>
        /// Delayed tasks.
        /// </summary>
        private	ArrayList m_delay;	    // delayed tasks

		private	Task m_currentTask;		// current runtask

        /// <summary>
        /// Set by cancel-all and cleared by any later AddTask. The worker checks it before each
        /// event so that nothing more is reported once the queue is cancelled.
        /// </summary>
        private bool cancellingAllTasks;


        #region constructor, destructor

        /// <summary>
        /// Constructor. Instances a TaskManager with enabled set to true.
        /// </summary>
        public TaskManager()
        {
			m_delay = ArrayList.Synchronized(new ArrayList());
			// The worker thread takes tasks while callers add them.
			m_queue = Queue.Synchronized(new Queue());
			Enabled = true;
			m_currentTask = null;
		}

		/// <summary>
		/// Disables the task manager.
		/// </summary>
		~TaskManager()
        {
            // Stops the worker thread when the manager is finalized.
            Enabled = false;
		}

        #endregion


        /// <summary>
        /// Is task manager busy?
        /// </summary>
        public bool Busy
        { get { if (m_queue.Count > 0) return true; return false; } }

        /// <summary>
        /// Is the current task running?
        /// </summary>
		public bool CurrentTaskRunning
		{ get { if(m_currentTask != null) return true; return false; } }

		/// <summary>
		/// Task manager enabled?
		/// </summary>
		public bool Enabled
		{
            // get: fairly obvious...
			get { return m_enabled; }
			set
			{
                // Set class. variable...
				m_enabled = value;

                // Stop or start thread...
                if (m_enabled)
                {
                    // Only one worker thread exists; enabling again while it runs starts nothing
                    // new.
                    if (m_thread == null)
                    {
                        m_thread = new Thread(new ThreadStart(_Thread));
                        m_thread.Start();
                    }
                }
                else
                {
                    // Gives the worker a moment to see m_enabled == false and leave its loop
                    // before the thread is aborted.
                    Thread.Sleep(100);
                    if (m_thread != null)
                    {
                        m_thread.Abort();
                        m_thread = null;
                    }
                }
            }
        }

        /// <summary>
        /// Is device being pinged?
        /// </summary>
        public bool IsPinging
        {
            get
            {
                if (m_currentTask != null && m_currentTask is TaskPing)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Returns the number of tasks in the queue
        /// </summary>
        public int Count
        {

			get {
                return m_queue.Count; 
			}
		}
		
        /// <summary>
        /// Tasks are each what the thread is to perform once. 
        /// For now in the TaskManager class the tasks are:
        ///		TaskAdd
        ///		TaskSearch
        ///		TaskGetConfig
        ///		TaskSetConfig
        /// Each type handles its operation differently.
        /// Add task to task queue...
        /// 
        /// </summary>
        /// <param name="task"></param>
        /// <returns>false if the task is already queued</returns>
		public bool AddTask(Task task)
		{
            // Uses reference equality, not Equals, so a second instance of the same task type can
            // still be queued.
            lock (m_queue.SyncRoot)
            {
            IEnumerator ie = m_queue.GetEnumerator();
			
            while( ie.MoveNext() )
            {
			  if( ie.Current == task )
              {
                return false;
              }
            }
            }

            if (Post != null)
            {
                Post(this,new TaskEventArgs(task));
            }

			//	Clear any previous exceptions
			if(task.Device != null)
			{
				// Clears the last error so the UI does not show a stale failure for the new task.
				task.Device.m_exception = null;
			}
			cancellingAllTasks = false;
            //	Add the task and return true
            m_queue.Enqueue(task);

			return true;
		}

        /// <summary>
        /// Abort the target task.
        /// </summary>
        /// <param name="task"></param>
        public void AbortTask(Task task)
        {
            if (Abort != null)
            {
                Abort(this,new TaskEventArgs(task));
            }
        }

        /// <summary>
        /// Add a delayed task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="seconds"></param>
		public bool AddTask(Task task, int seconds)
		{
			cancellingAllTasks = false;
			// Delayed tasks skip the duplicate check and the Post event; the worker moves them
			// into the queue once they are due.
			m_delay.Add(new DelayTask(task, seconds));
			return true;
		}


		/// <summary>
		/// Cancels all queued and delayed tasks.
		/// </summary>
		/// 
		public void CancelAllQueuedTasks()
        {
			cancellingAllTasks = true;
			m_queue.Clear();
			m_delay.Clear();
        }

		/// <summary>
		/// Cancels all tasks in the queue, including current task if one.
		/// </summary>
		public void CancelAllTasks(bool force)
		{
			CancelAllQueuedTasks();

			if (m_currentTask != null)
			{
				m_currentTask.Cancel();
			}
			// Waits at most about 3 seconds (six 500 ms sleeps) for the running task to stop.
			WaitForCurrentTaskToEnd();
		}

		/// <summary>
		/// Polls m_currentTask, which the worker thread clears after each task.
		/// </summary>
		public bool WaitForCurrentTaskToEnd()
		{
			if (m_currentTask == null)
				return false;

			int nstep = 0;
			while(m_currentTask != null)
			{
				Thread.Sleep(500);
				// Returns true on timeout while the task is still running; false means no task was
				// running or it ended in time.
				if (nstep++ == 5)
				{
					return true;
				}
			}
			return false;
		}

        public Task GetNextTask()
        {
            if (m_queue.Count > 0)
                return (Task)m_queue.Peek();
            else
                return null;
        }


        /// <summary>
        /// Cancel the currently running task.
        /// </summary>
		public void CancelCurrentTask()
		{
			if (m_currentTask == null)
				return;
			m_currentTask.Cancel();
		}


        /// <summary>
        /// Global thread method.
        /// </summary>
        private void _Thread()
        {
			// The worker thread gets the app's UI culture so that localized task strings match.
			Lormerio.Windows.Forms.XToolResource.SetThreadCulture();
            while (m_enabled)
            {
                //	Decrement the timers
				if (!cancellingAllTasks)
				{
					// Callers add and clear delayed tasks while the list is walked.
					lock (m_delay.SyncRoot)
					{
					IEnumerator ie = m_delay.GetEnumerator();
					while( ie.MoveNext() )
					{
						DelayTask d = (DelayTask)ie.Current;
						// Look for expired delayed task
						if (d.m_datetime <= DateTime.Now)
						{
							//	Task should run, so move to queue
							m_delay.Remove(d);
							m_queue.Enqueue(d.m_task);
                        
							//	Go through the delayed tasks again
							ie = m_delay.GetEnumerator();
						}
					}
					}
					//	Check queue for any tasks to run
					while (m_queue.Count > 0 && !cancellingAllTasks)
					{
						//	Begin the next task
						m_currentTask = (Task)m_queue.Dequeue();

						if (Begin != null && !cancellingAllTasks)
						{
							Begin(this, new TaskEventArgs(m_currentTask));
						}

						// This task has started...
						if (Status != null && !cancellingAllTasks)
						{
							Status(this, new StatusEventArgs(m_currentTask.ToString(),
																m_currentTask.IconIndex,
																true,
																ProgressBarStyle.Continuous));
						}
						// Task events are wired only for the run; Task.Cancel removes them by
						// setting the events to null.
						m_currentTask.OnProgress += Progress;
						m_currentTask.OnStatus += new StatusEventHandler(OnStatus);
						m_currentTask.OnComplete += new CompleteEventHandler(OnComplete);
					
						try
						{
							//Check to make sure cancel is not pressed by the user.
							if(!cancellingAllTasks)
							{
								m_currentTask.Run();
							}
						}
						catch(Exception ex)
						{
							// If exception occured running task, raise Status with null args
							m_currentTask.m_exception = ex;
							if (Status != null && !cancellingAllTasks)
							{
								Status(this, null);
							}
							if(m_currentTask.Device != null)
							{
								m_currentTask.Device.m_onlineStatus = OnlineStatus.Offline;
								m_currentTask.Device.m_exception = ex;
								m_currentTask.Device.TaskStatus = false;
							}
							m_currentTask.Cancel();
							// Stop queue only if LogErrors is disabled..
							if(!m_currentTask.LogErrors)
							{
							    m_queue.Clear();
							    m_delay.Clear();
							    if (Cancel != null && !cancellingAllTasks)
							    {
								    Cancel(this,new CancelEventArgs(ex.Message));
							    }
							}
						}
			
						// Complete is raised for a successful task even during cancel-all. A
						// cancelled task raises it only when LogErrors is on, so that open forms
						// still close.
						if(!m_currentTask.m_cancel)
						{
							if (Status != null && !cancellingAllTasks)
							{
								Status(this, null);
							}
							if (Complete != null)
							{
								Complete(this,new TaskEventArgs(m_currentTask));
							}
						}
						else
						{
							//Always close form because we canceled (like canceling search)
							if(m_currentTask.LogErrors && !cancellingAllTasks)
							{
								if (Complete != null)
								{
									Complete(this,new TaskEventArgs(m_currentTask));
								}
							}
						}
						m_currentTask = null;
					}
				}
                Thread.Sleep(50);
            }
			// Reached only when m_enabled goes false without an abort.
			m_thread = null;
        }
        
        private void OnComplete(object sender, StatusEventArgs e)
        {
        }
        
        
        /// <summary>
        /// Raise Progress event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnProgress(object sender, ProgressEventArgs args)
        {
            if (Progress != null)
            {
                Progress(sender, args);
            }
        }
        
        /// <summary>
        /// Raise cancel event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>        
        private void OnCancel(object sender, CancelEventArgs args)
        {
            if (Cancel != null)
            {
                Cancel(sender, args);
            }
        }
        
        /// <summary>
        /// Update staus event
        /// </summary>
        /// <param name="sender">Task being performed</param>
        /// <param name="args"></param>
        public void OnStatus(object sender, StatusEventArgs args)
        {
            Task task = (Task)sender;
            
            if (Status != null)
            {
                // An icon index below 1 from the task means it has none of its own, so the task's
                // default icon is used.
                int index = (args.IconIndex < 1) ? task.IconIndex : args.IconIndex;
				bool showBar = true;
				// A Progress of -1 means the task reports no percentage, so the progress bar is
				// hidden.
				if (task.Progress == -1)
				{
					showBar = false;
				}
                Status(sender, new StatusEventArgs(task.ToString() + ": " + args.Status,
                                       index, showBar, ProgressBarStyle.Continuous));
            }
        }
    }
    #endregion
}
