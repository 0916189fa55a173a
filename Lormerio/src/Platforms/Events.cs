using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Represents a method that will handle an event in which the user is prompted to confirm cancellation on the current task. 
	/// </summary>
	[ComVisible(false)]
	public delegate void CancelEventHandler(object sender, CancelEventArgs e);
	/// <summary>
	/// Represents a method that will handle an event in which the user is prompted to confirm cancellation on the current task. 
	/// </summary>
	[ComVisible(false)]
	public delegate void RecoveryCancelEventHandler();
	/// <summary>
	/// Represents a method that will handle an event in which a device object is discovered on the network.
	/// </summary>
	[ComVisible(false)]
	public delegate void DeviceFoundEventHandler(object sender, DeviceFoundEventArgs e);
	/// <summary>
	/// Represents a method that will occur once a task is complete.
	/// </summary>
	[ComVisible(false)]
	public delegate void CompleteEventHandler(object sender, StatusEventArgs e);
	/// <summary>
	/// Represents a method that will handle an event in which the progress of a task changes. For example, percentage of completion of a file transfer.
	/// </summary>
	[ComVisible(false)]
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
	/// <summary>
	/// Represents a method that will start a recovery form.
	/// </summary>
	[ComVisible(false)]
	public delegate void RecoveryFormEventHandler(TaskRecover task);
	/// <summary>
	/// Represents a method that will handle an event for when a task has been completed successfully or has failed, by the device..
	/// </summary>
	[ComVisible(false)]
	public delegate void StatusEventHandler(object sender, StatusEventArgs e);
	/// <summary>
	/// Represents a method that will occur when a task is executed.
	/// </summary>
	[ComVisible(false)]
	public delegate void TaskEventHandler(object sender, TaskEventArgs e);

	/// <summary>
	/// Represents the method that will write a message to the recovery form, once called.
	/// </summary>
	[ComVisible(false)]
	public delegate void WriteStringHandler(string str, bool suppressTimestamp);
	/// <summary>
	/// Represents a method that polls the task for a cancel status..
	/// </summary>
	[ComVisible(false)]
	public delegate bool CheckCancelStatusEventHandler();
}
