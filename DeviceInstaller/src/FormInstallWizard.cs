/*
 * Upgrades one device: the user picks an installation file, the sections it lists are shown, and
 * Upgrade queues the tasks it creates for that device on a new TaskManager. The manager's status,
 * progress, completion and cancel events are posted back onto the form's thread, where completions
 * are counted until all queued tasks are done. Finish ends a run once, whichever of completion,
 * failure or the user's cancel comes first, and re-enables the buttons for another attempt.
 * Closing the form cancels a running upgrade and drops its registration.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lormerio.Installer;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;

namespace DeviceInstaller
{
	/// <summary>
	/// Upgrades one device from an installation file: lists its sections and runs their tasks
	/// through a TaskManager. Registered in Mediator as "FormInstallWizard" while open, so the
	/// finder's password prompts have an owner.
	/// </summary>
	public class FormInstallWizard : System.Windows.Forms.Form
	{
		private Device m_device;
		private Installation m_installation;
		private TaskManager m_taskManager;
		private int m_taskCount;
		private int m_tasksDone;
		private bool m_running;

		private TextBox textBoxFile;
		private Button buttonBrowse;
		private ListBox listBoxSections;
		private Label labelStatus;
		private ProgressBar progressBar;
		private Button buttonUpgrade;
		private Button buttonClose;

		public FormInstallWizard(Device device)
		{
			m_device = device;
			InitializeComponent();
			// The device must not be null.
			this.Text = "Upgrade " + device.Name + " (" + device.Address + ")";
		}

		private void InitializeComponent()
		{
			this.textBoxFile = new TextBox();
			this.buttonBrowse = new Button();
			this.listBoxSections = new ListBox();
			this.labelStatus = new Label();
			this.progressBar = new ProgressBar();
			this.buttonUpgrade = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();
			this.textBoxFile.Location = new Point(8, 10);
			this.textBoxFile.Size = new Size(352, 20);
			this.textBoxFile.ReadOnly = true;
			this.buttonBrowse.Location = new Point(368, 8);
			this.buttonBrowse.Size = new Size(80, 24);
			this.buttonBrowse.Text = "Browse...";
			this.buttonBrowse.Click += new EventHandler(buttonBrowse_Click);
			this.listBoxSections.Location = new Point(8, 40);
			this.listBoxSections.Size = new Size(440, 160);
			this.labelStatus.Location = new Point(8, 208);
			this.labelStatus.Size = new Size(440, 32);
			this.labelStatus.Text = "Choose an installation file.";
			this.progressBar.Location = new Point(8, 244);
			this.progressBar.Size = new Size(440, 18);
			this.buttonUpgrade.Location = new Point(280, 272);
			this.buttonUpgrade.Size = new Size(80, 24);
			this.buttonUpgrade.Text = "Upgrade";
			this.buttonUpgrade.Enabled = false;
			this.buttonUpgrade.Click += new EventHandler(buttonUpgrade_Click);
			this.buttonClose.Location = new Point(368, 272);
			this.buttonClose.Size = new Size(80, 24);
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new EventHandler(buttonClose_Click);
			this.ClientSize = new Size(456, 304);
			this.Controls.AddRange(new Control[] { textBoxFile, buttonBrowse, listBoxSections, labelStatus, progressBar, buttonUpgrade, buttonClose });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "FormInstallWizard";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		protected override void OnLoad(EventArgs e)
		{
			Mediator.Add("FormInstallWizard", this);
			base.OnLoad(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// m_running is set only after m_taskManager is created, so it is non-null here.
			if (m_running)
				m_taskManager.CancelAllTasks(true);
			if (m_taskManager != null)
				m_taskManager.Enabled = false;
			Mediator.Remove("FormInstallWizard");
			base.OnFormClosing(e);
		}

		/// <summary>
		/// Loads an installation file and lists its sections; a file that does not load is refused
		/// with the loader's message.
		/// </summary>
		public bool LoadFile(string path)
		{
			Installation installation;
			try
			{
				installation = new Installation(path);
			}
			catch (Exception ex)
			{
				labelStatus.Text = ex.Message;
				MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			// A file that fails to load leaves the previous installation and list in place.
			m_installation = installation;
			textBoxFile.Text = path;
			listBoxSections.Items.Clear();
			foreach (InstallationItem item in installation.Items)
				listBoxSections.Items.Add(item);
			labelStatus.Text = installation.Items.Count + " section(s)";
			buttonUpgrade.Enabled = installation.Items.Count > 0;
			return true;
		}

		/// <summary>
		/// Queues the installation's tasks for the device, followed by a wait for the device to
		/// come back when the installation holds none.
		/// </summary>
		public void StartUpgrade()
		{
			Lormerio.Platforms.Task[] tasks = m_installation.CreateTasks(m_device);
			if (tasks == null || tasks.Length == 0)
			{
				labelStatus.Text = "This installation file holds nothing for this device.";
				return;
			}
			bool waits = false;
			foreach (Lormerio.Platforms.Task task in tasks)
				waits |= task is TaskSetWaitForNewBoot;

			m_running = true;
			buttonUpgrade.Enabled = false;
			buttonBrowse.Enabled = false;
			buttonClose.Text = "Cancel";
			// Set true before the run; Finish reports success and fills the bar only if it is
			// still true at the end.
			m_device.TaskStatus = true;
			// One completion is expected per task, plus the appended wait: three tasks without a
			// wait give 4, three that include one give 3.
			m_taskCount = tasks.Length + (waits ? 0 : 1);
			m_tasksDone = 0;

			// A fresh manager for each run, so a retry after Finish does not reuse the old queue.
			m_taskManager = new TaskManager();
			m_taskManager.Status += new StatusEventHandler(OnStatus);
			m_taskManager.Progress += new ProgressEventHandler(OnProgress);
			m_taskManager.Complete += new TaskEventHandler(OnComplete);
			m_taskManager.Cancel += new Lormerio.Platforms.CancelEventHandler(OnCancel);
			foreach (Lormerio.Platforms.Task task in tasks)
			{
				// A failed task stops the queue and raises Cancel with its message.
				task.LogErrors = false;
				m_taskManager.AddTask(task);
			}
			if (!waits)
			{
				Lormerio.Platforms.Task wait = new TaskSetWaitForNewBoot(m_device, "Wait for new boot");
				wait.LogErrors = false;
				m_taskManager.AddTask(wait);
			}
		}

		private void OnStatus(object sender, StatusEventArgs e)
		{
			if (e != null)
				Post(delegate { labelStatus.Text = e.Status; });
		}

		private void OnProgress(object sender, ProgressEventArgs e)
		{
			if (e != null && e.Max > 0)
				Post(delegate
				{
					progressBar.Maximum = e.Max;
					// Step is clamped into 0..Max, so step 120 with max 100 shows 100 and a
					// negative step shows 0.
					progressBar.Value = Math.Max(0, Math.Min(e.Step, e.Max));
				});
		}

		private void OnComplete(object sender, TaskEventArgs e)
		{
			Post(delegate
			{
				// Completions arriving after the run ended are not counted.
				if (m_running && ++m_tasksDone == m_taskCount)
					Finish(m_device.TaskStatus ? "Upgrade complete; the device was found again at " + m_device.Address + "." : "Upgrade sent, but the device was not found again.");
			});
		}

		private void OnCancel(object sender, Lormerio.Platforms.CancelEventArgs e)
		{
			Post(delegate { Finish("Upgrade failed: " + e.Str); });
		}

		private void Finish(string result)
		{
			// Guards against a second end of the run, such as a Cancel event arriving after the
			// user cancelled or the count was reached, overwriting the first result.
			if (!m_running)
				return;
			m_running = false;
			labelStatus.Text = result;
			if (m_device.TaskStatus)
				progressBar.Value = progressBar.Maximum;
			buttonClose.Text = "Close";
			buttonBrowse.Enabled = true;
			buttonUpgrade.Enabled = true;
		}

		private void Post(MethodInvoker method)
		{
			if (!IsDisposed && IsHandleCreated)
				BeginInvoke(method);
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = "Installation file";
			dlg.Filter = "All files (*.*)|*.*";
			if (dlg.ShowDialog(this) == DialogResult.OK)
				LoadFile(dlg.FileName);
		}

		private void buttonUpgrade_Click(object sender, EventArgs e)
		{
			StartUpgrade();
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			// While running the Close button reads "Cancel" and stops the run without closing the
			// form.
			if (m_running)
			{
				m_taskManager.CancelAllTasks(true);
				Finish("Upgrade cancelled.");
			}
			else
				Close();
		}
	}
}
