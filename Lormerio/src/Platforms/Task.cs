using System;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	#region Task class

	/// <summary>
	/// Summary description for Task.
	/// </summary>
	[ComVisible(false)]
	public class Task
	{
		/// <summary>
		/// Set by TaskManager when Run throws, and otherwise stays null.
		/// </summary>
		internal System.Exception m_exception;		//	Will be null unless a task has been canceled

		internal Device m_device;
		internal bool m_cancel;
		internal bool m_logErrors;

		/// <summary>
		/// Constructor
		/// </summary>
		public Task()
		{
			m_exception = null;
			m_device = null;
			m_cancel = false;
			m_logErrors = true;
		}

		/// <summary>
		///  Cancels the current task
		/// </summary>
		public virtual void Cancel()
		{
			// This will raise the OnCancel event
			if(OnCancel != null)
			{
				OnCancel(this, new CancelEventArgs(""));
			}
			// Remove event handlers at this point...
			OnStatus = null;
			OnProgress = null;
			OnComplete = null;
			OnCancel = null;

			// Flag internal cancel flag incase we are doing something important
			m_cancel = true;
			if(m_device != null)
			{
				m_device.TaskStatus = false;
			}
		}

		public virtual void Run()
		{
			if (OnComplete != null)
			{
				// The base Run only signals completion, with null sender and args.
				OnComplete(null, null);	// let device manager handle null args
			}
		}

		/// <summary>
		/// sets or returns LogErrors that specifies whether errors should be logged.
		/// </summary>
		public bool LogErrors
		{
			get {return m_logErrors;}
			set {m_logErrors = value;}
		}
	
		/// <summary>
		/// Returns a simple status string
		/// </summary>
		// get accesor
		public virtual string Status
		{
			get { return null; }
		}
	
		/// <summary>
		/// returns progress of the task when it has achieved 100%.(-1 means never)
		/// </summary>
		public virtual int Progress 
		{
			get { return -1; }
		}
	
		/// <summary>
		/// returns animation icon index
		/// </summary>
		public virtual int IconIndex
		{
			get { return (int)GlobalApp.Icons.Spin; }
		}
	
		/// <summary>
		/// gets exception so it knows why Task Manager stopped doing task.
		/// </summary>
		public System.Exception Exception 
		{ 
			get { return m_exception; }
		}
	
		/// <summary>
		/// gets device on which this task will act.
		/// </summary>
		public Device Device 
		{ 
			get { return m_device; }
		}
	

		/// <summary>
		/// protected method used to invoke OnProgress event to the task manager.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected void OnExternalProgress(object sender, ProgressEventArgs args)
		{
			if (OnProgress != null)
			{
				OnProgress(sender, args);
			}
		}

		protected void OnExternalStatus(object sender, StatusEventArgs args)
		{
			if (OnStatus != null)
			{
				OnStatus(sender, args);
			}
		}

		/// <summary>
		/// progess event for updating the task manager of progress
		/// </summary>
		public virtual event ProgressEventHandler OnProgress;
	
		/// <summary>
		/// status event for updating the task manager or progress
		/// </summary>
		public virtual event StatusEventHandler OnStatus;
	
		/// <summary>
		/// complete event for telling the task manage that it's complete
		/// </summary>
		public virtual event CompleteEventHandler OnComplete;
	
		/// <summary>
		/// cancel event for telling the task manage that it's cenceled
		/// </summary>
		public virtual event CancelEventHandler OnCancel;
	}
	#endregion
}
