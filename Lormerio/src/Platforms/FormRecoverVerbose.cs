/*
 * Shows a recovery task's log, elapsed time, status text and progress bar, with one button that
 * first cancels and then closes. init wires a half-second timer to the time label, converter
 * progress events to the bar and task status events to the status label, then registers the form
 * with Mediator. Handlers that can arrive from other threads repost themselves to the form's
 * thread. WriteString appends text only when the task persists, and carries <b>/<u> colour state
 * across calls in hasBold and hasUnderline. Closing while the button reads "Cancel" raises
 * RecoveryCancel and keeps the form open; the next close really closes it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;


namespace Lormerio.Platforms {
	/// <summary>
	/// Summary description for FormRecoverVerbose.
	/// </summary>
	public class FormRecoverVerbose : System.Windows.Forms.Form {
		private System.Collections.ArrayList	m_strList;
		private System.Timers.Timer				m_timer;
		private System.DateTime					m_startDateTime;
		/// <summary>
		/// Becomes false only in FormClosing once the form really closes, so it tracks the window's
		/// life, not the task's.
		/// </summary>
		private bool							m_isRunning = true;
		private System.Threading.Mutex			m_mutex;
		private System.Threading.Mutex			m_displayMutex;
		private TaskRecover						m_task;
		private System.Windows.Forms.RichTextBox richTextBox1;
		private System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.Button btnClose;
		private bool _writeTimestamp = true;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public event RecoveryCancelEventHandler RecoveryCancel;

		/// <summary>
		/// Setting Checked raises CheckedChanged, which sets this property again; that second pass
		/// stops because Checked then already holds the value.
		/// </summary>
		public bool WriteTimestamp { 
			get { return _writeTimestamp; }
			set { 
				_writeTimestamp = value;
				chkTimestamp.Checked = value;
			}
		}
		public bool isRunning {
			get {
				return m_isRunning;
			}
		}

		public System.Collections.ArrayList	strList {
			set {
				m_strList = value;
			}
			get {
				return m_strList;
			}
		}

		public System.Threading.Mutex mutex {
			set {
				m_mutex = value;
			}

			get {
				return m_mutex;
			}
		}

		public TaskRecover task {
			set {
				m_task = value;
			}

			get {
				return m_task;
			}
		}

		/// <summary>
		/// Each assignment adds another OnProgress subscription and none is ever removed; a null
		/// value throws.
		/// </summary>
		public StreamConverter converter	{
			set {
				value.Progress += new ProgressEventHandler( OnProgress );
			}
		}

		/// <summary>
		/// Shared by all three constructors; a null converter or task skips the matching
		/// subscription.
		/// </summary>
		private void init( System.Collections.ArrayList strList, System.Threading.Mutex mutex, StreamConverter converter, TaskRecover task ) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_strList = strList;
			m_mutex = mutex;

			m_displayMutex = new Mutex( false );

			//
			// setup timer for elapsed time display
			//
			m_timer = new System.Timers.Timer( 500 );
			// The clock starts at construction, not when the form is first shown.
			m_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.m_timer_Elapsed);
			m_timer.Enabled = true;

			m_task = task;
			this.tsTimeText.Text = "00:00";
			m_startDateTime = System.DateTime.Now;
			// Maximum 0 leaves the bar empty until the first progress call supplies a range.
			this.tsProgress.Maximum = 0;
			this.tsProgress.Value = 0;
			this.tsProgress.Visible = true;
			this.tsProgress.ProgressBar.Update();
			//
			// convert progress events to progress bar updates so the user can have a feel
			// for the progress status...
			//

			if (converter != null)
				converter.Progress += new ProgressEventHandler( OnProgress );

			if (task != null) {
				task.OnStatus += new StatusEventHandler( task_OnStatus );
				
				// A non-persisting task gets a short window showing roughly the status strip and
				// button group, since WriteString appends nothing for it.
				if (! task.m_persist)
					this.Height = 110;
			}

			// Centres the button for the starting width, whether or not the height change above
			// raised SizeChanged.
			FormRecoverVerbose_SizeChanged(null, null);

			Lormerio.Windows.Forms.Mediator.Add( "FormRecoverVerbose", this );
		}

		public FormRecoverVerbose() {
			init( null, null, null, null );
		}

		public FormRecoverVerbose( TaskRecover task ) {
			init( null, null, null, task );
		}

		public FormRecoverVerbose( System.Collections.ArrayList strList, System.Threading.Mutex mutex, StreamConverter converter, TaskRecover task ) {
			init( strList, mutex, converter, task );
		}

		private void task_OnStatus(object sender, StatusEventArgs e) {
			// BeginInvoke returns at once; any exception from updating the status strip is
			// swallowed.
			if (InvokeRequired) { BeginInvoke(new StatusEventHandler(task_OnStatus), sender, e); return; }
			try {
				this.tsStatusText.Text = e.Status;
				if (e.ShowProgress)	this.tsProgress.Visible = true;
				else				this.tsProgress.Visible = false;
			} catch { }
		}
		public void updateProgress( int step, int max, bool visible, ProgressBarStyle style ) {
			if (InvokeRequired) { BeginInvoke(new Action<int, int, bool, ProgressBarStyle>(updateProgress), step, max, visible, style); return; }
			this.tsProgress.ProgressBar.Style = style;
			if (style == ProgressBarStyle.Marquee) {
				this.tsProgress.ProgressBar.MarqueeAnimationSpeed = 100;
			} else {
				this.tsProgress.ProgressBar.MarqueeAnimationSpeed = 0;
			}
			// Maximum is set before clamping, so the step is checked against the new range; e.g.
			// max 50, step 70 shows 50, step -3 shows the default minimum 0.
			this.tsProgress.Maximum = max;
			int actualValue = step;
			if (actualValue < this.tsProgress.Minimum)
				actualValue = this.tsProgress.Minimum;
			if (actualValue > this.tsProgress.Maximum) 
				actualValue = this.tsProgress.Maximum;

			this.tsProgress.Value = actualValue;
			this.tsProgress.Visible = visible;
			this.tsProgress.ProgressBar.Update();
		}

		public void OnProgress( object sender, ProgressEventArgs e ) {
			if (InvokeRequired) { BeginInvoke(new ProgressEventHandler(OnProgress), sender, e); return; }
			try {

				// Both values -1 mean indeterminate: only the style changes and the old Maximum
				// and Value stay. Step 3 and Max 10 give a continuous bar at 3 of 10.
				if (e.Step == -1 && e.Max == -1) {
					this.tsProgress.ProgressBar.Style = ProgressBarStyle.Marquee;

				} else {
					this.tsProgress.ProgressBar.Style = ProgressBarStyle.Continuous;
					this.tsProgress.Maximum = e.Max;
					int actualValue = e.Step;
					if (actualValue < this.tsProgress.Minimum)
						actualValue = this.tsProgress.Minimum;
					if (actualValue > this.tsProgress.Maximum) 
						actualValue = this.tsProgress.Maximum;

					this.tsProgress.Value = actualValue;

				}
				this.tsProgress.Visible = true;
				this.tsProgress.ProgressBar.Update();
			} catch {}
		}

		public delegate void WriteStringDelegate ( string str, bool suppressTimestamp );

		public void WriteStringInvoke( string str, bool suppressTimestamp ) {
			// Queued messages run in call order on the form's thread; a null str throws here, in
			// the caller's thread.
			this.BeginInvoke( new WriteStringDelegate( this.WriteString ), new object[] {String.Copy(str), suppressTimestamp } );
		}

		private String TimestampString() {
			// 24-hour clock with milliseconds, e.g. "14:05:09.123", wrapped as "[14:05:09.123] ".
			return System.DateTime.Now.ToString( "HH:mm:ss.fff" );
		}

		private void WriteTimestampString() {
			// AppendText takes the current SelectionColor for the inserted text, which ends black
			// afterwards.
			richTextBox1.SelectionColor = System.Drawing.Color.DarkKhaki;
			richTextBox1.AppendText(String.Format("[{0}] ", TimestampString() ));
			richTextBox1.SelectionColor = System.Drawing.Color.Black;
		}

		/// <summary>
		/// Has no thread check of its own, so off-thread callers go through WriteStringInvoke.
		/// </summary>
		public void WriteString( String strParm, bool suppressTimestamp ) {
			try {
				if (m_task.m_persist) {
					bool splitLines = false;
					int newlineCount = 0;
					// "abc" and "abc\n" are written unchanged; "a\nb" splits into "a" and "b",
					// each given "\n", so output gains a trailing newline.
					foreach (char ch in strParm)
						if (ch == '\n')
							newlineCount++;
					string[] splitArray = new string[1];
					if (newlineCount == 0)
						splitArray[0] = strParm;
					else if( newlineCount == 1 && strParm.EndsWith( "\n" ) )
						splitArray[0] = strParm;
					else {
						splitArray = strParm.Split('\n');
						splitLines = true;
					}

					foreach( string strIn in splitArray ) {
						// Empty pieces are dropped only after a split, so "a\n\nb" loses its blank
						// line.
						if (! splitLines || (strIn != "")) {
							string str = strIn + (splitLines ? "\n" : "");

							// Only an input of exactly "\n" reaches this branch, since split
							// pieces hold no newline.
							if( strIn == "\n" ) {
								richTextBox1.AppendText("\n");
								if( hasBold )	WriteTimestampString();
							} else {
								// Opening tags are stripped and set state before the colour is
								// chosen; closing tags are cleared after it, so the closing line
								// is still coloured.
								if( str.Contains( "<b>" ) ) {
									hasBold = true;
									str = str.Replace("<b>", "");
								}
								if( str.Contains( "<u>" ) ) {
									hasUnderline = true;
									str = str.Replace("<u>", "");
								}
								// Timestamp first, with the caller's colour put back after it, because
								// WriteTimestampString leaves the colour black; then underline red
								// overrides bold magenta.
								System.Drawing.Color color = richTextBox1.SelectionColor;
								if (WriteTimestamp && !suppressTimestamp) WriteTimestampString();
								richTextBox1.SelectionColor = color;
								if( hasBold )		richTextBox1.SelectionColor = System.Drawing.Color.Magenta;
								if( hasUnderline )	richTextBox1.SelectionColor = System.Drawing.Color.Red;
								if( str.Contains( "</b>" ) ) {
									hasBold = false;
									str = str.Replace("</b>", "");
								}
								// If underline closes while bold stays open, the colour still
								// drops to black; the next line gets magenta again.
								bool wasUnderlined = hasUnderline;
								if( str.Contains( "</u>" ) ) {
									hasUnderline = false;
									str = str.Replace("</u>", "");
								}
								richTextBox1.AppendText(str);

								if( ! hasBold )	richTextBox1.SelectionColor = System.Drawing.Color.Black;
								if( wasUnderlined && ! hasUnderline ) {
									richTextBox1.SelectionColor = System.Drawing.Color.Black;
								}
							}
						}
					}
				}

				if (!richTextBox1.Focused) richTextBox1.Focus();
			} catch ( Exception ex ) {
				// A null task from the parameterless constructor also lands here, so nothing is
				// written or focused.
				Console.WriteLine( ex.Message);
			}
		}

		private void WriteSplitStatus(bool isSplit) {
			System.Drawing.Color saveColor = richTextBox1.SelectionColor;
			richTextBox1.SelectionColor = System.Drawing.Color.Cyan;
			if (isSplit) {
				richTextBox1.AppendText("{T}");
			} else {
				richTextBox1.AppendText("{F}");
			}
			richTextBox1.SelectionColor = saveColor;
		}

		private void DumpHex(string str) {
			System.Drawing.Color saveColor = richTextBox1.SelectionColor;
			richTextBox1.SelectionColor = System.Drawing.Color.DarkBlue;
			richTextBox1.AppendText("[");

			foreach (char ch in str) {
				// Each character becomes two hex digits and a dot, e.g. "A\n" gives "[41.0A.]".
				richTextBox1.AppendText( String.Format("{0:X2}.", (int) ch) );
			}
			richTextBox1.AppendText("]");
			richTextBox1.SelectionColor = saveColor;
		}

		public void Cancelled() {
			string cancelText = "Serial Recovery was Cancelled!";
			// The maroon is kept by WriteString's colour restore after the timestamp, unless bold
			// or underline is open.
			if (m_task.m_persist) {
				richTextBox1.SelectionColor = System.Drawing.Color.Maroon;
				WriteString(cancelText, false);
			}
			this.tsStatusText.Text = cancelText;
			// Switching the caption makes the next close take FormClosing's real-close branch.
			this.btnClose.Text = "Close";
		}

		public void Done(bool status) {
			// Invoke is synchronous, so the caller waits until the log and button are updated.
			if (InvokeRequired) { Invoke(new Action<bool>(Done), status); return; }
			richTextBox1.SelectionColor = System.Drawing.Color.Green;
			string doneText = "Serial Recovery Complete!";
			WriteString( doneText, false );
			this.tsStatusText.Text = doneText;
			this.btnClose.Text = "Close";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
				// Disposing the timer stops further ticks.
				m_timer.Dispose();
				m_displayMutex.Close();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.tsProgress = new System.Windows.Forms.ToolStripProgressBar();
			this.tsTimeText = new System.Windows.Forms.ToolStripStatusLabel();
			this.tsStatusText = new System.Windows.Forms.ToolStripStatusLabel();
			this.chkTimestamp = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// richTextBox1
			// 
			this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richTextBox1.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richTextBox1.Location = new System.Drawing.Point(0, 0);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.richTextBox1.Size = new System.Drawing.Size(736, 482);
			this.richTextBox1.TabIndex = 0;
			this.richTextBox1.Text = "";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkTimestamp);
			this.groupBox1.Controls.Add(this.btnClose);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupBox1.Location = new System.Drawing.Point(0, 506);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(736, 53);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.Location = new System.Drawing.Point(313, 19);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Cancel";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsProgress,
            this.tsTimeText,
            this.tsStatusText});
			this.statusStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.statusStrip.Location = new System.Drawing.Point(0, 482);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(736, 24);
			this.statusStrip.SizingGrip = false;
			this.statusStrip.TabIndex = 2;
			this.statusStrip.Text = "statusStrip1";
			// 
			// tsProgress
			// 
			this.tsProgress.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.tsProgress.Name = "tsProgress";
			this.tsProgress.Size = new System.Drawing.Size(100, 18);
			// 
			// tsTimeText
			// 
			this.tsTimeText.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
			this.tsTimeText.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
			this.tsTimeText.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tsTimeText.Font = new System.Drawing.Font("Courier New", 9F);
			this.tsTimeText.Name = "tsTimeText";
			this.tsTimeText.Size = new System.Drawing.Size(46, 19);
			this.tsTimeText.Text = "00:00";
			this.tsTimeText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tsStatusText
			// 
			this.tsStatusText.Name = "tsStatusText";
			this.tsStatusText.Size = new System.Drawing.Size(39, 19);
			this.tsStatusText.Spring = true;
			this.tsStatusText.Text = "Status";
			// 
			// chkTimestamp
			// 
			this.chkTimestamp.AutoSize = true;
			this.chkTimestamp.Checked = true;
			this.chkTimestamp.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkTimestamp.Location = new System.Drawing.Point(13, 22);
			this.chkTimestamp.Name = "chkTimestamp";
			this.chkTimestamp.Size = new System.Drawing.Size(123, 17);
			this.chkTimestamp.TabIndex = 1;
			this.chkTimestamp.Text = "Timestamp in Output";
			this.chkTimestamp.UseVisualStyleBackColor = true;
			this.chkTimestamp.CheckedChanged += new System.EventHandler(this.chkTimestamp_CheckedChanged);
			// 
			// FormRecoverVerbose
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(736, 559);
			this.Controls.Add(this.richTextBox1);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FormRecoverVerbose";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Serial Recovery Status";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormRecoverVerbose_FormClosing);
			this.SizeChanged += new System.EventHandler(this.FormRecoverVerbose_SizeChanged);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		private bool hasBold = false;
		private bool hasUnderline = false;


		private void m_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			DisplayRunningTime();
		}

		private void DisplayRunningTime() {
			try {
				// The timer fires on a pool thread; the label is set on the form's own thread.
				if (InvokeRequired) { BeginInvoke(new MethodInvoker(DisplayRunningTime)); return; }
				System.TimeSpan elapsed = System.DateTime.Now - m_startDateTime;
				if (elapsed.Hours == 0) {
					// 75 s shows "01:15", 3725 s shows "01:02:05"; Hours excludes whole days, so
					// times past 24 hours wrap.
					this.tsTimeText.Text = String.Format("{0}:{1}", elapsed.Minutes.ToString("00"), elapsed.Seconds.ToString("00"));
				} else {
					this.tsTimeText.Text = String.Format("{0}:{1}:{2}", elapsed.Hours.ToString("00"), elapsed.Minutes.ToString("00"), elapsed.Seconds.ToString("00"));
				}
			} catch { }
		}
		private void FormRecoverVerbose_SizeChanged(object sender, EventArgs e) {
			// Uses the outer form width, so it runs on every resize.
			this.btnClose.Left = this.Width / 2 - this.btnClose.Width / 2;
		}
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripProgressBar tsProgress;
		private System.Windows.Forms.ToolStripStatusLabel tsStatusText;
		private System.Windows.Forms.ToolStripStatusLabel tsTimeText;
		private System.Windows.Forms.CheckBox chkTimestamp;

		private void FormRecoverVerbose_FormClosing(object sender, FormClosingEventArgs e) {
			// Applies to every close, including the title-bar X and Enter through AcceptButton;
			// e.Cancel below keeps the window and its log open.
			if (this.btnClose.Text == "Cancel") {
				string strText = "Cancelling Serial Recovery...";
				if (m_task.m_persist) {
					WriteTimestampString();
					// Written directly instead of through WriteString, bypassing the timestamp
					// setting and tag handling.
					richTextBox1.AppendText(strText + "\n");
					richTextBox1.SelectionStart = richTextBox1.Text.Length;
					richTextBox1.ScrollToCaret();
					// Refresh paints now, since the thread then blocks inside RecoveryCancel.
					richTextBox1.Refresh();
				}
				this.tsStatusText.Text = strText;
				this.btnClose.Enabled = false;
				Cursor saveCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				try {
					if (RecoveryCancel != null)
						RecoveryCancel();
				} catch (Exception ex) {
					// Even after an error the button still turns to "Close", so the next close
					// succeeds.
					Util.ShowError("An error occurred while cancelling serial recovery", "Error", ex.ToString());
				}
				this.Cursor = saveCursor;

				this.btnClose.Text = "Close";
				this.btnClose.Enabled = true;
				e.Cancel = true;
			} else {
				// The only place the Mediator entry is removed and isRunning cleared.
				Lormerio.Windows.Forms.Mediator.Remove( "FormRecoverVerbose" );
				m_isRunning = false;
			}
		}

		private void chkTimestamp_CheckedChanged(object sender, EventArgs e) {
			WriteTimestamp = chkTimestamp.Checked;
		}
	}
}
