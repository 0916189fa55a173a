/*
 * Runs one serial recovery session over a COM port. Run probes the port, starts the verbose log
 * form on a second thread, opens the port at the firmware type's initial rate and repeats a
 * break-in sequence until the device answers. That answer can rewrite m_useAtSign, m_loadType,
 * m_romCompressed, m_bracket, m_eraseType and m_recovLoader, which then pick one of four transfer
 * paths that send a loader and the firmware, some ending in a reboot. The helpers below do block
 * copies, single-character and prompt waits, the flash erase and the kernel and file system load.
 * Every wait polls m_cancel, and erase failures come back through m_anErrorOccurred.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;

using Lormerio.Common;
using Lormerio.IO;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms
{
    /// <summary>
    /// One instance serves one Run. Run overwrites m_useAtSign, m_loadType, m_romCompressed,
    /// m_bracket, m_eraseType and m_recovLoader as it works and never restores them. A second Run
    /// on the same object would therefore start from the first run's values, not from the
    /// constructor's.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TaskRecover : Task
    {
        private string m_portStr;
        private int[] m_usbOtherPorts;
        /// <summary>
        /// COM port number given to every SerialStream created here and shown in the log and status
        /// lines.
        /// </summary>
        private int m_port;
        /// <summary>
        /// Path of the secondary loader. The constructor turns on m_loadLinuxOS when this is
        /// anything other than the empty string.
        /// </summary>
        private string m_secondaryRecoveryFile;
        /// <summary>
        /// Firmware image path. Besides being the usual ROM source, it is read whole for the kernel
        /// and file system on the Linux path, and its extension alone selects the raw .sdb branch
        /// in Run.
        /// </summary>
        private string m_romFile;
        /// <summary>
        /// Erase mode given by the caller. Run turns Erase3 into Erase4 when the device answers
        /// 'G', and EraseFlash reads it to pick between erase_pfall, the Erase4 commands and the
        /// page-by-page erase.
        /// </summary>
        private EraseType m_eraseType;
        /// <summary>
        /// Whether the '@' break-in and the console XMODEM path are used. Run sets it from the
        /// firmware type, forces it on for EvolutionRom and USBRom, and clears it again when the
        /// device answers 'G'.
        /// </summary>
        private bool m_useAtSign;
        /// <summary>
        /// Starts as the firmware type's load type, and a 'G' answer forces Type4. It selects the
        /// Type4 branch in Run and, in the last branch, whether the Type1/Type2 command sequence
        /// runs.
        /// </summary>
        private LoadType m_loadType;
        /// <summary>
        /// When true, the ROM file is gunzipped into memory instead of being streamed from disk; a
        /// 'G' answer forces it false.
        /// </summary>
        private bool m_romCompressed;
        /// <summary>
        /// Loader image path. It starts as a default file in the application directory and is
        /// replaced by the override when one is given. After a 'G' answer it is chosen again by
        /// firmware ID, unless an override is set.
        /// </summary>
        private string m_recovLoader;
        /// <summary>
        /// Length of the stream that will be sent, which is the decompressed size when the ROM was
        /// gzipped.
        /// </summary>
        private long m_fileSize;
        /// <summary>
        /// Decides when outXM is filled and whether a DataFlash transfer is split in two.
        /// </summary>
        private bool m_128kFile;
        /// <summary>
        /// Prompt character that ends several waits: the console XMODEM path, the Erase4 reply loop
        /// and sendAffirmOff. It starts as ']' and becomes '&gt;' after a 'G' answer.
        /// </summary>
        private char m_bracket;
        /// <summary>
        /// Verbose log form, null until VerboseThread creates it. Every use outside WriteString is
        /// guarded by a null check for that reason.
        /// </summary>
        private FormRecoverVerbose m_frmPersist = null;
        /// <summary>
        /// Handed to the form together with m_strList; this class does not lock it itself.
        /// </summary>
        private Mutex m_mutex;
        private AutoResetEvent m_autoEvent;
        /// <summary>
        /// List handed to the form at creation; this class does not add to it itself.
        /// </summary>
        private ArrayList m_strList;
        /// <summary>
        /// Public switch for the log: WriteString passes text to the form only while this is true.
        /// </summary>
        public bool m_persist;
        /// <summary>
        /// Firmware type that drives nearly every branch. Its ID, RecoverType, StorageType,
        /// LoadType, DownLoadType and baud rates decide the commands, waits and files used.
        /// </summary>
        private FirmwareType m_ft;
        private String m_diVersion;
        /// <summary>
        /// Created at the start of Run and handed to the form by VerboseThread, so it must exist
        /// before the verbose thread starts. It performs the stream copies and XMODEM-1K transfers.
        /// </summary>
        private StreamConverter m_converter;
        private String m_overrideRecoveryLoader;
        /// <summary>
        /// Name text that is searched for release strings when choosing the P1 loader and the
        /// 'single' download option.
        /// </summary>
        private String m_name;
        /// <summary>
        /// Inserted into log and status lines. It is 'overridden ' with a trailing space when an
        /// override loader is in use, and empty otherwise.
        /// </summary>
        private string m_overrideText;
        /// <summary>
        /// Application base directory. Loader, header and intermediate file names are appended to
        /// it with no separator added.
        /// </summary>
        private String m_basedir;
        /// <summary>
        /// Timeout given to each SerialStream and set as its read and write timeout. The read loops
        /// rely on a read that times out throwing, and treat the catch as 'no data yet'.
        /// </summary>
        private int m_serialTimeout;
        /// <summary>
        /// When false, P1 Release 7.2 and P2 get ' single' appended to the flash download command.
        /// </summary>
        private bool m_dualBankSelection = true;
        private bool m_921K = false;
        /// <summary>
        /// Cleared for X1 and X2. On DataFlash it decides whether the intermediate loader is sent
        /// and which dlraw command is used.
        /// </summary>
        private bool m_useIntermediateLoader = true;
        /// <summary>
        /// Set by EraseFlash and sendAffirmOff when the device reports a failure. Run breaks out
        /// after each erase when it is set, and reports the failure after the main block.
        /// </summary>
        private bool m_anErrorOccurred;
        /// <summary>
        /// True when a secondary recovery file was given. It switches the prompt to CR LF '&gt;'
        /// and adds the kernel and file system download after the firmware.
        /// </summary>
        private bool m_loadLinuxOS = false;
        /// <summary>
        /// Passed to the verbose form as its WriteTimestamp setting.
        /// </summary>
        private bool m_timestamp = true;

        /// <summary>
        /// Run wraps the delegate held by OnProgress when it builds the converter. Only handlers
        /// attached before Run starts therefore see the converter's progress, while Run's own
        /// raises read the current value.
        /// </summary>
        public override event ProgressEventHandler OnProgress;
        public override event StatusEventHandler OnStatus;
        /// <summary>
        /// Raised when the verbose form raises its own RecoveryCancel; this class only forwards it.
        /// </summary>
        public event RecoveryCancelEventHandler RecoveryCancel;
        public event RecoveryFormEventHandler RecoveryForm;

        /// <summary>
        /// Number of bytes sent to the serial port at once.
        /// </summary>
        private int serialNumBytes = 4096;

        /// <summary>
        /// Serial Recovery Modus with the recovery option
        /// </summary>
        public TaskRecover(int serialPort, int[] usbOtherPorts, string secondaryRecoveryFile, string romFile, EraseType eraseType, bool persist, FirmwareType ft, String diVersion, String overrideRecoveryLoader, String name, bool dualBankSelection, bool timestamp)
        {
            // Only stores settings and builds the waiting primitives; no port is touched until
            // Run.
            m_port = serialPort;
            m_usbOtherPorts = usbOtherPorts;            
            m_portStr = "Com" + m_port;

            m_secondaryRecoveryFile = secondaryRecoveryFile;
            m_romFile = romFile;   
            m_eraseType = eraseType;
            m_bracket = ']';
            
            m_persist = persist;

            m_ft = ft;

            m_mutex = new Mutex(false);
            m_autoEvent = new AutoResetEvent(false);
            m_strList = new ArrayList();

            m_diVersion = diVersion;

            m_overrideRecoveryLoader = overrideRecoveryLoader;
            m_name = name;

            // ApplicationBase is read once here, and the default loader path and every later file
            // name are built from it.
            m_basedir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            m_recovLoader = m_basedir + "dstloadrx.sdb";

            m_dualBankSelection = dualBankSelection;

            m_timestamp = timestamp;

            // X1 and X2 skip the intermediate loader step.
            if (m_ft.ID == "X1" || m_ft.ID == "X2")
            {
                m_useIntermediateLoader = false;
            }

            // A secondary recovery file selects the Linux path; it is then sent in place of the
            // firmware file, and the kernel and file system are taken from the ROM file.
            m_loadLinuxOS = m_secondaryRecoveryFile != "";
            // 100 is the only value m_serialTimeout is ever given, so every port built in Run uses
            // the same read and write timeout.
            m_serialTimeout = 100;

            // m_overrideText is set in both branches, so the status messages can insert it without
            // checking.
            if (m_overrideRecoveryLoader != "")
            {
                m_recovLoader = m_overrideRecoveryLoader;
                m_overrideText = "overridden ";
            }
            else
            {
                m_overrideText = "";
            }
        }

        /// <summary>
        /// Returns the name of the task
        /// </summary>
        /// <remarks>Important for display in the various UI elements</remarks>
        public override string ToString()
        {
            // The task's display name comes from the resource table, section Task, key Recover.
            return EvletixResource.GetString("Task", "Recover");
        }

        #region Properties

        public override int IconIndex
        {
            // Icon index for status events. Most status lines pass it, while some waits and the
            // final result pass 9 directly.
            get { return 6; }
        }

        #endregion

        /// <summary>
        /// The whole gzip file is read into memory and decompressed into a new stream left at its
        /// end; callers rewind it before they read.
        /// </summary>
        MemoryStream getUnCompressedData(string fileName)
        {
            // The compressed file is read whole into memory, so peak use is the compressed size
            // plus the decompressed size.
            Stream gzStream = new MemoryStream(File.ReadAllBytes(fileName));
            // A corrupt or non-gzip file makes Read throw. Run calls this inside its try, so that
            // ends the session as a failure.
            GZipStream decompressionStream = new GZipStream(gzStream, CompressionMode.Decompress);
            MemoryStream uncompressedStream = new MemoryStream();

            byte[] buffer = new byte[4096];

            while (true)
            {
                // Read returns 0 at the end of the compressed data; any shorter reads before that
                // are written out as they come.
                int size = decompressionStream.Read(buffer, 0, buffer.Length);

                if (size == 0)
                    break;

                uncompressedStream.Write(buffer, 0, size);
            }

            return uncompressedStream;
        }

        /// <summary>
        /// Runs on its own thread. It builds the form, wires its cancel event and signals
        /// m_autoEvent so Run can go on. It then queues ShowDialog on the main form and returns
        /// without waiting for the dialog.
        /// </summary>
        private void VerboseThread()
        {
            m_frmPersist = new FormRecoverVerbose(m_strList, m_mutex, m_converter, this);
            m_frmPersist.RecoveryCancel += new RecoveryCancelEventHandler(m_frmPersist_RecoveryCancel);
            m_autoEvent.Set();
            m_frmPersist.WriteTimestamp = m_timestamp;
            // Shown from the main form's thread: Mono's X11 driver shares one display connection
            // between threads, and a window made on this thread never gets its events.
            Form main = Mediator.GetForm("FormMain");
            main.BeginInvoke(new MethodInvoker(delegate { m_frmPersist.ShowDialog(main); }));
        }

        void m_frmPersist_RecoveryCancel()
        {
            // Forwarded only when a handler is attached.
            if (RecoveryCancel != null)
                RecoveryCancel();
        }

        /// <summary>
        /// suppressTimestamp goes to the form unchanged. Run passes true mostly for single echoed
        /// device characters and for the marker strings. With m_persist false nothing is written
        /// anywhere, not even to the console.
        /// </summary>
        private void WriteString(string str, bool suppressTimestamp)
        {
            // This relies on the verbose form already existing; if it does not, the exception is
            // caught and the text goes only to the console.
            if (m_persist)
            {
                try
                {
                    m_frmPersist.WriteStringInvoke(str, suppressTimestamp);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("TaskManager:\n" + ex.Message);
                }
            }
        }

        // Run works on the task thread; its message boxes are shown on the owner's thread, as the
        // verbose form is, since Mono's X11 driver shares one display connection between threads.
        private static DialogResult ShowMessage(Form owner, string text, string caption, MessageBoxButtons buttons)
        {
            // Invoke blocks the task thread until the box is closed. Run cannot go on before the
            // user answers, and the port retry loop can read the answer as a return value.
            return (DialogResult)owner.Invoke(new Func<DialogResult>(delegate { return MessageBox.Show(owner, text, caption, buttons); }));
        }

        private string ConsoleSL(BaudRate baudRate)
        {
            // Builds '!SL', the rate text from BaudRateToString and a carriage return. Run sends
            // it during the break-in at the firmware's initial rate, and on the Type4 path's rate
            // change.
            return String.Format("!SL{0}\r", EvletixCommon.BaudRateToString(baudRate));
        }

        // speed 115200
        private string ConsoleSpeed(BaudRate baudRate, bool addReturn)
        {
            // The carriage return is added only for the copy sent to the device; the console copy
            // is written without it.
            string speed = String.Format("speed {0}", EvletixCommon.BaudRateToString(baudRate));
            
            if (addReturn)
                speed += "\r";

            return speed; 
        }

        /// <summary>
        /// Runs the whole session on the calling thread. Any exception raised inside ends in the
        /// catch below as a failure. The finally closes the streams and reports success, failure or
        /// cancel in the log and a message box. Run then waits for the verbose form to close.
        /// </summary>
        public override void Run()
        {
            Stream outXM = null;
            Stream streamROM = null;
            Stream streamHeader = null;

            string msg;
            SerialStream serialStream = null;

            // The starting rate comes from the firmware type. The port returns to it for E6 and
            // between the toggled '@' attempts.
            BaudRate originalBaudRate = m_ft.InitialBaudRate; // Default: BaudRate.Baud115200;
            FlowControl originalFlowControl = FlowControl.NoFlowControl;  // default : for Evalution Serial recovery
            
            FlowControl desiredFlowControl = FlowControl.RequestToSend; // default: use hardware flow control
            // 9600 is the rate used for the toggled '@' attempts and for the prompt loop run when
            // _930 is set.
            BaudRate desiredBaudRate = BaudRate.Baud9600;
            BaudRate desiredFinalBaudRate = m_ft.FinalBaudRate; // default 115200
            
            Stream streamRecovLdr = null;
            // Set only for '@' devices whose DeviceClass names one of three classes, outside USB
            // and E6. It adds a prompt loop at 9600 before the break-in, and skips the reset hint
            // that the first read timeout would otherwise show.
            bool _930 = false;
            // Starts true. It is cleared by a failure word in a device reply, by a failed Linux
            // download, by m_anErrorOccurred or by an exception. A cancel leaves it unchanged, and
            // the finally checks m_cancel first.
            bool success = true;


            // default is for X baudsets
            string _strSendToEnterRecoveryMode = "!DL\n";
            // These defaults apply when m_useAtSign stays false: '!DL' with a newline is sent on
            // each pass, and the loop waits for 'G'.
            char _chReceiveToEnterRecoveryMode = 'G';
            // Holds the caught exception so the failure message box can show its full text, not
            // only its message.
            Exception streamException = null;

            try
            {
                // Both hints are modal boxes shown before the port is touched, and Run waits here
                // until the user presses OK.
                if (m_ft.OperatingSystem == "Evolution" || m_ft.RecoverType == RecoverType.EvolutionRom)
                {
                    ShowMessage(Mediator.GetForm("FormMain"), EvletixResource.GetString("Message", "EvolutionSerialRecovery"), EvletixResource.GetString("Caption", "EvolutionSerialRecovery"), MessageBoxButtons.OK);
                }
                else
                {
                    if (m_ft.RecoverType == RecoverType.USBRom)
                    {
                        ShowMessage(Mediator.GetForm("FormMain"), EvletixResource.GetString("Message", "UsbSerialRecovery"), EvletixResource.GetString("Caption", "UsbSerialRecovery"), MessageBoxButtons.OK);
                    }
                }

                // The converter and its handlers are set up before the verbose thread starts,
                // because VerboseThread passes m_converter to the form.
                m_converter = new StreamConverter();
                m_converter.Progress += new ProgressEventHandler(OnProgress);
                m_converter.CheckCancelStatus += new CheckCancelStatusEventHandler(converter_CheckCancelStatus);
                m_converter.WriteString += new WriteStringHandler(WriteString);
                
                // no good -- keep retrying.
                if (m_ft.RecoverType != RecoverType.USBRom)
                {
                    // This checks that the port can be opened, and asks the user whether to retry
                    // when the port is in use; declining rethrows the error and ends recovery.
                    bool retry = false;
                    // USB ports never reach this probe. WaitForOpen later keeps trying to open
                    // them until the port appears or the user cancels.
                    do
                    {
                        try
                        {
                            // DoEvents lets window messages queued on this thread run between
                            // attempts.
                            System.Windows.Forms.Application.DoEvents();
                            retry = false;
                            // Each attempt builds a new stream. The open and close only prove that
                            // the port can be opened, and leave it closed.
                            serialStream = new SerialStream(m_port, m_serialTimeout);
                            serialStream.Open();
                            serialStream.Close();
                        }
                        catch (Exception e)
                        {
                            DialogResult result = ShowMessage(Mediator.GetForm("FormMain"), e.Message + "Retry?", "Accessed Denied.", MessageBoxButtons.YesNo);
                            if (result == DialogResult.Yes)
                            {
                                retry = true;
                            }
                            else
                            {
                                throw e;
                            }
                        }
                    } while (retry == true);
                }

                // The verbose form is created on its own thread; the wait of up to 10 s lets
                // m_frmPersist exist before WriteString is called.
                Thread verboseThread = new Thread(new ThreadStart(VerboseThread));
                verboseThread.Start();
                // The return value is ignored, so after 10 s without a signal Run carries on
                // anyway.
                m_autoEvent.WaitOne(10000);
                System.Threading.Thread.Sleep(300);
                // A heading line goes to the log file before the device details are listed.
                XToolResource.WriteToLogFile("Serial Recovery", true);

                // Show recover info
                if (m_secondaryRecoveryFile != "")
                {
                    WriteString(String.Format("Secondary Loader: {0}\n", m_secondaryRecoveryFile), false);
                }


                // These lines go only to the verbose form, as a record of the settings used for
                // this session.
                WriteString(String.Format("Firmware File:\n    {0}\n", m_romFile), false);
                WriteString(String.Format("DeviceInstaller version {0}\n", m_diVersion), false);
                WriteString(String.Format("Device Parameters/Info:\n"), false);
                WriteString(String.Format("    Name/Type:        {0}\n", m_ft.Name), false);
                WriteString(String.Format("    ID:               {0}\n", m_ft.ID), false);
                WriteString(String.Format("    Category:         {0}\n", m_ft.Category), false);
                WriteString(String.Format("    Device Type:      {0}\n", m_ft.DeviceType), false);
                WriteString(String.Format("    Download Type:    {0}\n", m_ft.DownLoadType), false);
                WriteString(String.Format("    Erase Type:       {0}\n", m_ft.EraseType), false);
                WriteString(String.Format("    Initial Baudrate: {0}\n", EvletixCommon.BaudRateToString(m_ft.InitialBaudRate)), false);
                WriteString(String.Format("    Final Baudrate:   {0}\n", EvletixCommon.BaudRateToString(m_ft.FinalBaudRate)), false);
                WriteString(String.Format("    Load Type:        {0}\n", m_ft.LoadType), false);
                // E6 shows a fixed port-count text instead of the firmware type's NumberOfPorts.
                if (m_ft.ID == "E6")
                {
                    WriteString("    # of Ports:       4, 8 or 16\n", false);
                }
                else
                {

                    WriteString(String.Format("    # of Ports:       {0}\n", m_ft.NumberOfPorts), false);
                }
                WriteString(String.Format("    Operating System: {0}\n", m_ft.OperatingSystem), false);
                WriteString(String.Format("    Recover Type:     {0}\n", m_ft.RecoverType), false);
                WriteString(String.Format("    Rom Compressed:   {0}\n", m_ft.RomCompressed), false);
                WriteString(String.Format("    Storage Type:     {0}\n", m_ft.StorageType), false);
                WriteString(String.Format("    Use @:            {0}\n", m_ft.UseAtSign), false);
                WriteString(String.Format("    Use Header:       {0}\n", m_ft.UseHeader), false);
                WriteString(String.Format("    Device Port:      {0}\n", m_ft.DevicePort), false);

                if (m_ft.RecoverType == RecoverType.EvolutionRom || m_ft.RecoverType == RecoverType.USBRom)
                {
                    // This section is for serial recovery for EDS and Evo. 
                    // We want to override the m_useAtSign flag and assert it to TRUE
                    // because we are recovering an Evolution with an external COM port,
                    // not the debug port (that is S) so we must respond with an '@' (at sign)
                    // and not an 'S'.
                    m_useAtSign = true;
                }
                else
                {
                    m_useAtSign = m_ft.UseAtSign;
                }


                // Copies are taken so that a 'G' answer can change the load type and compression
                // for this session without touching m_ft.
                m_loadType = m_ft.LoadType;
                m_romCompressed = m_ft.RomCompressed;



                //open com
                WriteString("Opening COM" + m_port + " serial port.\n", false);
                // Every raise of OnStatus and OnProgress checks for null, because no handler has
                // to be attached.
                if (OnStatus != null)
                    OnStatus(this, new StatusEventArgs("Opening COM" + m_port + " serial port.", IconIndex, false, ProgressBarStyle.Continuous));

                //initial speed
                msg = String.Format("Changing serial port speed to {0}.", EvletixCommon.BaudRateToString(m_ft.InitialBaudRate));
                WriteString(msg + "\n", false);
                if (OnStatus != null)
                    OnStatus(this, new StatusEventArgs(msg, IconIndex, false, ProgressBarStyle.Continuous));

                // The probe's stream was closed, so a new stream is built here and configured with
                // rate, flow control and timeouts before it is opened.
                serialStream = new SerialStream(m_port,m_serialTimeout);
                serialStream.BaudRate = originalBaudRate;

                if (UseNoFlowControl(m_ft))
                {
                    // Evolution and USB recovery use hardware flow control, except for Y1
                    if ((m_ft.RecoverType != RecoverType.EvolutionRom && m_ft.RecoverType != RecoverType.USBRom) || m_ft.ID == "Y1")
                    {
                        serialStream.Handshake = originalFlowControl;
                        WriteString("Changing serial port flow control to 'None'.\n", false);
                    }
                    else
                    {
                        serialStream.Handshake = desiredFlowControl;
                        WriteString("Changing serial port flow control to 'Hardware'.\n", false);
                    }
                }
                else
                {
                    serialStream.Handshake = desiredFlowControl;
                    WriteString("Changing serial port flow control to 'Hardware'.\n", false);
                }

                serialStream.ReadTimeout = m_serialTimeout;
                serialStream.WriteTimeout = m_serialTimeout;

                // Y1 only gets a hint about the defaults line at this point.
                if (m_ft.ID == "Y1")
                {
                    WriteString("The defaults line must be asserted for about a second prior to reset or power-on\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("The defaults line must be asserted", IconIndex, false, ProgressBarStyle.Continuous));
                }

                // On USB the port is opened by WaitForOpen, which returns once the port opens or
                // the user cancels. Other ports are opened directly and given 500 ms.
                if (m_ft.RecoverType == RecoverType.USBRom)
                {
                    WriteString("Please plug in the USB cable while holding the default button on the device...\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Please plug in the USB cable while holding the default button on the device...", IconIndex, false, ProgressBarStyle.Continuous));

                    WaitForOpen(serialStream);
                }
                else
                {
                    serialStream.Open();
                    Thread.Sleep(500);
                }

                // A cancel during WaitForOpen skips the whole session and goes straight to the
                // finally, which shows the cancelled message.
                if (!m_cancel)
                {
                // do-while(false) lets a break anywhere below jump straight to the final result
                // reporting.
                do
                {

                    WriteString("Querying Device.\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Querying Device.", IconIndex, false, ProgressBarStyle.Continuous));

                    // '@' devices use '@' both as the text to send and as the expected answer.
                    // _930 is set for three device classes, except on USB and for E6.
                    if (m_useAtSign)
                    {
                        if (m_ft.DeviceClass.Contains("Evolution") ||
                            m_ft.DeviceClass.Contains("Linux") ||
                            m_ft.DeviceClass.Contains("ThreadX"))
                        {
                            if (m_ft.RecoverType != RecoverType.USBRom && m_ft.ID != "E6")
                            {
                                _930 = true;
                            }
                        }

                        _strSendToEnterRecoveryMode = "@";
                        _chReceiveToEnterRecoveryMode = '@';
                    }

                    bool BootLdr = false;
                    // Compressed ROMs show the reset hint at once. Uncompressed devices outside
                    // USB get a 1 s pause instead.
                    if (m_romCompressed)
                    {
                        WriteString("Please reset, power-on, or power-cycle the device....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Please reset, power-on, or power-cycle the device...", IconIndex, false, ProgressBarStyle.Continuous));
                        BootLdr = true;
                    }
                    else
                    {
                        if (m_ft.RecoverType != RecoverType.USBRom)
                        {
                            Thread.Sleep(1000);
                        }
                    }

                // b starts as '>' so the _930 loop runs at least once.
                char b = '>';

                // Added for 9.3
                if (_930)
                {

                    // The port goes to 9600 and gets 500 ms before the first carriage return is
                    // sent.
                    serialStream.BaudRate = desiredBaudRate;
                    Thread.Sleep(500);

                    // Each pass sends a carriage return, waits 100 ms and reads three bytes. It
                    // repeats only while the third byte is '>', so any other third byte or a read
                    // timeout ends it.
                    while (b == '>')
                    {

                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel) break;

                        try
                        {
                            // Write errors are ignored here and in the other send-and-poll loops,
                            // and the read that follows decides what happens next.
                            serialStream.Write("\r");
                        }
                        catch
                        {

                        }

                        Thread.Sleep(100);

                        try
                        {
                            b = Convert.ToChar(serialStream.ReadByte());
                                    b = Convert.ToChar(serialStream.ReadByte());
                                    b = Convert.ToChar(serialStream.ReadByte());
                        }
                        catch
                         {
                            break;
                        }
                        }

                    if (m_cancel) break;
                    }
                    
                // b is set to NUL, which is neither '@' nor 'G', so the break-in loop runs at
                // least once.
                b = Convert.ToChar(0);
                // USB recovery starts with retry_S false and BootLdr true, so its bytes count from
                // the first read and the reset prompt is not repeated, because the user was
                // already told to plug in the cable.
                bool retry_S = (m_ft.RecoverType == RecoverType.USBRom ? false : true);
                        BootLdr = (m_ft.RecoverType == RecoverType.USBRom ? true : false);
                
                // toggle starts true. A toggling ID therefore sends '@' at 9600 on the first pass,
                // '!SL' at the initial rate on the second, and so on.
                bool toggle = true;
                // Pause in ms after switching the rate back, and after each read timeout outside
                // USB. USB waits 10 ms after a timeout instead.
                int sleepdelay = 20;
                
                // E6 drops flow control and drives the lines by hand: RTS high, DTR low.
                if (m_ft.ID == "E6")
                {
                    // E6 replaces the earlier flow control and rate before the break-in, and
                    // drives RTS and DTR itself.
                    serialStream.Handshake = FlowControl.NoFlowControl;
                    serialStream.BaudRate = originalBaudRate;
                    serialStream.RTS = true;
                    serialStream.DTR = false;
                
                
                }
                
                
                bool baudtoggler = GetTogglingStatus(m_ft);
                
                // This loop runs until the expected reply arrives or the user cancels; it has no
                // retry limit, so only m_cancel can stop it when the device never answers.
                while (b != _chReceiveToEnterRecoveryMode)
                {

                    System.Windows.Forms.Application.DoEvents();
                    if (m_cancel) break;

                    // The '@' itself is sent only for toggling IDs outside EvolutionRom and
                    // USBRom. Every other '@' device sends '!SL' on each pass and waits for 'G'.
                    if (m_useAtSign)
                    {
                        // For the IDs listed in GetTogglingStatus the loop alternates between
                        // sending '@' at the desired rate and "!SL" at the initial rate, since
                        // toggle flips on every pass; a reply to either one ends the loop.
                        if ((baudtoggler) && (toggle) && (((m_ft.RecoverType != RecoverType.EvolutionRom) && (m_ft.RecoverType != RecoverType.USBRom))))
                        {
                            serialStream.BaudRate = desiredBaudRate;
                            Thread.Sleep(50);
                            try
                            {
                                serialStream.Write(_strSendToEnterRecoveryMode);
                            }
                            catch
                            {
                            }
                            
                            _chReceiveToEnterRecoveryMode = '@';
                        }
                        else
                        {
                            // Outside USB the rate returns to the initial one before '!SL' is
                            // sent. USB keeps whatever rate it already has.
                            if (m_ft.RecoverType != RecoverType.USBRom)
                            {
                                if (serialStream.BaudRate != originalBaudRate)
                                {
                                    serialStream.BaudRate = originalBaudRate;
                                }
                                Thread.Sleep(sleepdelay);
                            }
                            
                            try
                            {
                                b = '\0';
                                if (m_ft.RecoverType == RecoverType.USBRom)
                                {
                                    // USB sends '!SL' with no rate, while other devices name their
                                    // initial rate.
                                    _strSendToEnterRecoveryMode = "!SL\r";
                                    System.Console.WriteLine("Writing: {0}", _strSendToEnterRecoveryMode);
                                    serialStream.Write(_strSendToEnterRecoveryMode);
                                }
                                else
                                {
                                    _strSendToEnterRecoveryMode = ConsoleSL(m_ft.InitialBaudRate);
                                    serialStream.Write(_strSendToEnterRecoveryMode);
                                }

                            }
                            catch
                            {
                            }

                            _chReceiveToEnterRecoveryMode = 'G';
                        }

                        toggle = !toggle;   //Toggle CBAUD 

                    }
                    else
                    {
                        try
                        {
                            // Devices without '@' repeat '!DL' on each pass and wait for 'G'.
                            serialStream.Write(_strSendToEnterRecoveryMode);
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        // A negative result from ReadByte would make Convert.ToChar throw, so such
                        // a result lands in the same catch as a timeout.
                        b = Convert.ToChar(serialStream.ReadByte());
                        // On the first pass with the '@' sequence any byte read is discarded, so a
                        // byte already waiting in the buffer before the reset prompt cannot be
                        // taken as the device's answer; retry_S is cleared on the first read
                        // timeout.
                        if ((retry_S == true) && (m_useAtSign == true))
                        {
                            b = '\0';
                        }
                        System.Console.WriteLine(String.Format("Response to {0} is {1}, waiting for {2}", _strSendToEnterRecoveryMode, (byte)b, _chReceiveToEnterRecoveryMode));
                    }
                    catch
                    {
                        // Only the first timeout clears retry_S; after it, every byte read counts
                        // as an answer.
                        if (retry_S == true)
                        {
                            retry_S = false;
                            if ((!m_romCompressed) && (!_930))
                            {
                                WriteString("Please reset, power-on, or power-cycle the device....\n", false);
                                if (OnStatus != null)
                                    OnStatus(this, new StatusEventArgs("Please reset, power-on, or power-cycle the device...", IconIndex, false, ProgressBarStyle.Continuous));
                                BootLdr = true;
                            }
                        }

                        if (m_ft.RecoverType == RecoverType.USBRom)
                            Thread.Sleep(10);
                        else
                            Thread.Sleep(sleepdelay);
                    }

                    // Outside USB, BootLdr is false when the loop starts, so the reset hint is
                    // shown by the end of the first pass at the latest.
                    if (!BootLdr)
                    {
                        WriteString("Please reset, power-on, or power-cycle the device....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Please reset, power-on, or power-cycle the device...", IconIndex, false, ProgressBarStyle.Continuous));
                        BootLdr = true;
                    }

                }

                // A cancel leaves the do-while block, so the result lines are skipped and the
                // finally reports the cancel.
                if (m_cancel) break;

                if (m_useAtSign)
                {
                    // A 'G' reply means the device answered the "!SL" console request rather than
                    // the '@' handshake, so the session switches to the Type4 path: no '@'
                    // sequence, uncompressed firmware, a '>' prompt and the "wipeflash"/"flash
                    // clean" erase in place of Erase3.
                    if (b == 'G')
                    {
                        m_useAtSign = false;
                        m_loadType = LoadType.Type4;
                        m_romCompressed = false;
                        m_bracket = '>';

                        if (m_eraseType == EraseType.Erase3)
                            m_eraseType = EraseType.Erase4;

                        if (m_overrideRecoveryLoader != "")
                        {
                            m_recovLoader = m_overrideRecoveryLoader;
                        }
                        else if (m_ft.RecoverType == RecoverType.XScale)
                        {
                            m_recovLoader = m_basedir + "RecovLoader_XScale.rom";
                        }
                        else if (m_ft.RecoverType == RecoverType.EvolutionRom)
                        {
                            // For EvolutionRom the loader file is chosen by firmware ID, and for
                            // P1 also by the release text in m_name. Any ID not listed gets this
                            // branch's last file.
                            if (m_ft.ID == "E6")
                            {
                                m_recovLoader = m_basedir + "RecovLoader_EDSMD.rom";
                            }
                            else if (m_ft.ID == "P1" && m_name.Contains("Release 7.0"))
                            {
                                m_recovLoader = m_basedir + "RecovLoader_PremierWave_7.0.rom";
                            }
                            else if (m_ft.ID == "P6")
                            {
                                m_recovLoader = m_basedir + "RecovLoader_at9g25.rom";
                            }
                            else if (m_ft.ID == "Y1")
                            {
                                m_recovLoader = m_basedir + "RecovLoader_xPicoWifi.rom";
                            }
                            else
                            {
                                m_recovLoader = m_basedir + "RecovLoader_PremierWave.rom";
                            }
                        }
                        else if (m_ft.RecoverType == RecoverType.USBRom)
                        {
                            // The substring match applies here as well.
                            if ("Q2,Q4".Contains(m_ft.ID))
                            {
                                m_recovLoader = m_basedir + "RecovLoader_at9g25-2.rom";
                            }
                            else
                            {
                                m_recovLoader = m_basedir + "RecovLoader_at9g25.rom";
                            }
                        }
                        else if (m_loadLinuxOS)
                        {
                            // The remaining recover types choose between two files according to
                            // whether the Linux path is on.
                            m_recovLoader = m_basedir + "RecovLoader_ColdFire_Nuevo.rom";
                        }
                        else
                        {
                            m_recovLoader = m_basedir + "RecovLoader_ColdFire.rom";
                        }

                        // This message goes only to OnStatus, not to the verbose log.
                        msg = String.Format("Using {0}serial loader: {1}", m_overrideText, m_recovLoader);

                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs(msg, IconIndex, false, ProgressBarStyle.Continuous));

                    }
                    else
                    {
                        // An '@' answer keeps the loader chosen in the constructor, which is
                        // either the default or the override.
                        if (m_overrideRecoveryLoader != "")
                        {
                            msg = String.Format("Using {0} serial loader: {1}", m_overrideText, m_recovLoader);
                        }
                        else
                        {
                            msg = String.Format("Using old serial loader: {0}", m_recovLoader);
                        }

                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs(msg, IconIndex, false, ProgressBarStyle.Continuous));
                    }

                }


                // sending rom file
                if (m_romCompressed)
                {
                    // Compressed ROM
                    WriteString("Decompressing ROM.\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Decompressing ROM.", IconIndex, false, ProgressBarStyle.Continuous));
                    streamROM = getUnCompressedData(m_loadLinuxOS ? m_secondaryRecoveryFile : m_romFile);
                }
                else
                {
                    // Raw ROM
                    WriteString("Sending ROM Raw.\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Sending ROM Raw.", IconIndex, false, ProgressBarStyle.Continuous));
                    // The raw file is opened for reading here and closed in the finally along with
                    // the other streams.
                    streamROM = new FileStream(m_loadLinuxOS ? m_secondaryRecoveryFile : m_romFile, FileMode.Open, FileAccess.Read);
                }

                m_fileSize = streamROM.Length;

                // 0x20000 is 128 KB. Files of that size or larger are not copied into outXM here;
                // on DataFlash they are sent later in two XMODEM transfers, the first 65536 bytes
                // and then the rest.
                if (m_fileSize >= 0x20000)
                {
                    m_128kFile = true;
                }
                else
                {
                    m_128kFile = false;
                }

                // outXM is the XMODEM buffer for the last branch. The console XMODEM path builds
                // its own buffer from streamROM, and the .sdb and Type4 paths do not send it.
                outXM = new MemoryStream();

                // The header goes before the ROM image in the same buffer, so it has to be copied
                // into outXM first.
                if (m_ft.UseHeader && !m_128kFile)
                {
                    streamHeader = new FileStream(m_basedir + "header.bin", FileMode.Open, FileAccess.Read);
                    // Copy takes the destination first and the source second, in every call here.
                    m_converter.Copy(outXM, streamHeader);
                }

                if (!m_128kFile)
                {
                    m_converter.Copy(outXM, streamROM);
                }

                // The copies above leave streamROM at its end; every later transfer reads from
                // streamROM, so it is rewound here.
                streamROM.Seek(0, SeekOrigin.Begin);

                // On the '@' path the console is driven by text: a fixed three-character string,
                // carriage returns until m_bracket, a speed change, carriage returns again, and
                // then 'xmodem'.
                if (m_useAtSign)
                {
                    //Puts the device into recovery mode.
                    Console.WriteLine("345");
                    try
                    {
                        serialStream.Write("345");
                    }
                    catch
                    {
                    }
                    
                    WriteString("Device responded, waiting for prompt....\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Device responded, waiting for prompt....", 9, false, ProgressBarStyle.Continuous));

                    b = '\0';
                    // The outer loop sends a carriage return and the inner loop reads until
                    // m_bracket. A read timeout ends the inner loop through the catch, so another
                    // carriage return goes out.
                    while (b != m_bracket)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel) break;

                        try
                        {
                            serialStream.Write("\r");
                        }
                        catch
                        {
                        }
                        
                        try
                        {
                            do
                            {
                                System.Windows.Forms.Application.DoEvents();
                                if (m_cancel) break;

                                b = Convert.ToChar(serialStream.ReadByte());
                                System.Console.WriteLine(String.Format("Response to {0} is {1}", "<RETURN>", (byte)b));

                            } while (b != m_bracket);
                        }
                        catch
                        {
                        }

                    }

                    if (m_cancel) break;

                    msg = String.Format("Changing serial port speed from {0} to {1}.", EvletixCommon.BaudRateToString(m_ft.InitialBaudRate), EvletixCommon.BaudRateToString(m_ft.FinalBaudRate));
                    WriteString(msg + "\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs(msg, IconIndex, false, ProgressBarStyle.Continuous));

                    System.Console.WriteLine(ConsoleSpeed(m_ft.FinalBaudRate, false));
                    serialStream.Write(ConsoleSpeed(m_ft.FinalBaudRate, true));
                    serialStream.BaudRate = desiredFinalBaudRate;
                    // The local port speed changes only after the "speed" command has been written
                    // at the old rate; reversing the two steps would send the command at a rate
                    // the device is not listening on.
                    System.Console.WriteLine("Local BaudRate is " + serialStream.BaudRate.ToString());

                    b = '\0';
                    // The same wait repeats at the new rate before 'xmodem' is sent.
                    while (b != m_bracket)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel) break;

                        try
                        {
                            serialStream.Write("\r");
                        }
                        catch
                        {
                        }
                        
                        try
                        {
                            do
                            {
                                System.Windows.Forms.Application.DoEvents();
                                if (m_cancel) break;

                                b = Convert.ToChar(serialStream.ReadByte());
                                System.Console.WriteLine(String.Format("Response to {0} is {1}", "<RETURN>", (byte)b));

                            } while (b != m_bracket);
                        }
                        catch
                        {
                        }
                    }

                    if (m_cancel) break;

                    // After 'xmodem' the loop only reads. It sends nothing more and waits for the
                    // 'C' with which an XMODEM-1K receiver asks for a CRC transfer, with no limit
                    // other than cancel.
                    serialStream.Write("xmodem\r");
                    WriteString("Initialize transfer sequence.\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Initialize transfer sequence.", IconIndex, false, ProgressBarStyle.Continuous));


                    b = '\0';
                    while (b != 'C')
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel) break;

                        try
                        {
                            b = Convert.ToChar(serialStream.ReadByte());
                            System.Console.WriteLine(String.Format("Response to {0} is {1}", "xmodem", (byte)b));

                        }
                        catch
                        {
                        }
                    }

                    if (m_cancel) break;

                    WriteString("Transferring the ROM file....\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Transferring the ROM file....", IconIndex, true, ProgressBarStyle.Continuous));


                    try
                    {
                        // A new buffer is filled from the rewound streamROM, so this transfer
                        // holds only the ROM, without the header buffered earlier.
                        outXM = new MemoryStream();
                        m_converter.Copy(outXM, streamROM);
                        m_converter.TransferXModem1K(serialStream, outXM);

                        if (m_cancel) break;

                        WriteString("Transferring the ROM file is Complete.\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Transferring the ROM file is Complete.", IconIndex, false, ProgressBarStyle.Continuous));

                    }
                    catch (Exception e)
                    {
                        // The full exception text is logged. The port is then closed and the
                        // exception rethrown to the outer catch.
                        WriteString("** An Error occurred Transferring the ROM file:\n    " + e.ToString(), false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("** An Error occurred Transferring the ROM file", IconIndex, false, ProgressBarStyle.Continuous));
                        serialStream.Close();
                        throw (e);
                    }

                }
                else if (m_romFile.EndsWith(".sdb") || m_romFile.EndsWith(".SDB"))
                {
                    //Serial Download Binary (ColdFire)

                    streamROM.Seek(0, SeekOrigin.Begin);
                    // Only the all-lower and all-upper .sdb spellings of m_romFile match. On this
                    // path the bytes go straight to the port, with no prompt wait, erase or
                    // reboot.
                    WriteString("Transferring the Serial Download Binary....\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Transferring the Serial Download Binary....", IconIndex, true, ProgressBarStyle.Continuous));
                    // streamROM was rewound just before, so the copy starts at its first byte.
                    m_converter.Copy(serialStream, streamROM);

                    if (m_cancel) break;

                    WriteString("Serial Download Binary Complete\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Serial Download Binary Complete", IconIndex, false, ProgressBarStyle.Continuous));

                }
                else if (m_loadType == LoadType.Type4)
                {
                    string result = "";

                    if (m_921K)
                    {
                        WriteString("Changing download speed to 921600\n", false);

                        // Wait 5 s, send the 921600 rate command, wait 20 s, switch the local
                        // rate, then wait 5 s more; each wait checks for cancel every 500 ms.
                        for (int x = 0; x < 10; x++)
                        {
                            if (m_cancel) break;

                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(500);
                        }
                        if (m_cancel) break;
                        serialStream.Write(ConsoleSL(BaudRate.Baud921600));

                        for (int x = 0; x < 40; x++)
                        {
                            if (m_cancel) break;

                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(500);
                        }
                        if (m_cancel) break;
                        serialStream.BaudRate = BaudRate.Baud921600;
                        for (int x = 0; x < 10; x++)
                        {
                            if (m_cancel) break;

                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(500);
                        }
                        if (m_cancel) break;
                    }

                    //message writing for the log
                    msg = String.Format("{0}Serial Recovery Loader File:\n    {1}", m_overrideText, m_recovLoader);
                    WriteString(msg + "\n", false);
                    msg = String.Format("Transferring the {0}Serial Recovery Loader File....", m_overrideText);
                    WriteString(msg + "\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs(msg, IconIndex, true, ProgressBarStyle.Continuous));
                    
                    //Transfers the serial stream

                    streamRecovLdr = null;
                    try
                    {
                        // The loader is streamed raw in 4096-byte blocks, with no pause and no
                        // handshake.
                        streamRecovLdr = new FileStream(m_recovLoader, FileMode.Open, FileAccess.Read);

                        copyToSerial(
                            serialStream,               //Output of SerialStream
                            streamRecovLdr,             //File containing serial info
                            serialNumBytes,             //Number of 4096
                            0                           //Wait in millisecs after each 4096 byte transfer
                        );

                        if (m_cancel) break;



                        // EvolutionRom and Linux sessions only pause 1 s after the loader. Other
                        // sessions wait 1 s, and USB sessions then also close and reopen the port.
                        if (m_ft.RecoverType != RecoverType.EvolutionRom && !m_loadLinuxOS)
                        {
                            WriteString("Transfer complete. Waiting 1 second before closing the com port...\n", false);
                            if (OnStatus != null)
                                OnStatus(this, new StatusEventArgs("Waiting 1 second...", IconIndex, false, ProgressBarStyle.Continuous));
                            Thread.Sleep(1000);

                            // USB recovery re-enumerates the port after the loader starts, so the
                            // port is closed, 35 s are counted down, and then it is opened again
                            // with hardware flow control.
                            if (m_ft.RecoverType == RecoverType.USBRom)
                            {
                                int time = 35;
                                int maxtime = time;
                                serialStream.Close();
                                WriteString(string.Format("Comport closed. Waiting {0} seconds before opening the com port...\n", maxtime), false);

                                while (time > 0)
                                {
                                    if (OnProgress != null) 
                                    {
                                        // With 35 s the bar reports 0/35 in the first second and
                                        // 34/35 in the last, before the port is reopened.
                                        OnProgress(this, new ProgressEventArgs(maxtime - time, maxtime));
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    if (OnStatus != null)
                                        OnStatus(this, new StatusEventArgs(string.Format("Waiting {0} seconds...", time), IconIndex, false, ProgressBarStyle.Continuous));
                                    
                                    Thread.Sleep(1000);
                                    if (m_cancel) break;
                                    time--;
                                }

                                if (m_cancel) break;

                                serialStream.FlowControl = FlowControl.RequestToSend;
                                serialStream.Open();
                                WriteString("Comport opened.\n", false);
                                if (OnStatus != null)
                                    OnStatus(this, new StatusEventArgs("Comport opened", IconIndex, false, ProgressBarStyle.Continuous));

                                // After reopening, 2 s pass, one carriage return is sent, and 2 s
                                // more pass before the prompt wait.
                                Thread.Sleep(2000);

                                serialStream.Write("\r");
                                Thread.Sleep(2000);
                            }
                        }
                        else
                        {
                            WriteString("Transfer complete.\n", false);
                            if (OnStatus != null)
                                OnStatus(this, new StatusEventArgs("Transfer complete.", IconIndex, false, ProgressBarStyle.Continuous));
                            Thread.Sleep(1000);
                        }

                    }
                    catch (Exception e)
                    {
                        // Any failure while sending the loader is logged with the file name. The
                        // port is then closed and the error rethrown, and the finally below still
                        // closes the loader file.
                        string eMsg = " Error Processing File " + m_recovLoader;
                        WriteString(eMsg + ".\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs(eMsg, IconIndex, true, ProgressBarStyle.Continuous));
                        serialStream.Close();
                        throw (e);
                    }
                    finally
                    {
                        if (streamRecovLdr != null)
                        {
                            streamRecovLdr.Close();
                        }
                    }

                    if (m_cancel) break;

                    WriteString("Waiting for the device command prompt....\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Waiting for the device command prompt....", 9, false, ProgressBarStyle.Continuous));

                    result = "<b>";           //Reads the serial com port contents for debugging
                    String s = "";
                    b = '\0';
                    string prompt = ">";
                    // The prompt text depends on the device: 'CLI>' for EvolutionRom, CR LF '>' on
                    // the Linux path, and otherwise a single '>'.
                    if (m_ft.RecoverType == RecoverType.EvolutionRom)
                    {
                        prompt = "CLI>";
                    }
                    else if (m_loadLinuxOS)
                    {
                        prompt = "\r\n>";  // use a carriage return, linefeed, '>' sequence for the prompt.
                    }

                    // nosrlcnt counts read timeouts, and 200 of them fill the progress bar set
                    // below.
                    int nosrlcnt = 0;

                    //Update progress window
                    if (OnProgress != null)
                        OnProgress(this, new ProgressEventArgs(0, 200));

                    WriteString("From Device:\n", false);
                    WriteString("<b>", false);
                    // The prompt matcher keeps only the longest matching prefix of the prompt in
                    // s, so a stray character resets it; with "CLI>" the text "CLXCLI>" still
                    // matches, because the 'C' after the 'X' starts a new prefix.
                    while (s != prompt)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel)
                        {
                            WriteString("</b>", true);
                            break;
                        }

                        try
                        {
                            // Each byte read successfully resets the silence counter.
                            b = Convert.ToChar(serialStream.ReadByte());
                            nosrlcnt = 0;
                            if (m_loadLinuxOS && b != 0)
                            {
                                // On the Linux path the prompt is the three characters CR, LF,
                                // '>', and they must arrive in that order; a bare '>' inside a
                                // line does not end the wait.
                                if (s == "" && b == '\r' ||
                                    s == "\r" && b == '\n' ||
                                    s == "\r\n" && b == '>')
                                {
                                    s = s + b.ToString();
                                }
                                else
                                {
                                    s = b.ToString();
                                }
                            }
                            else
                            {
                                // Outside the Linux path, NUL, LF and CR leave s unchanged and add
                                // a 100 ms pause. With the plain '>' prompt any other character
                                // replaces s, so the wait ends when the last printable character
                                // is '>', as in 'boot>'.
                                switch (b)
                                {
                                    case '\0':
                                    case '\n':
                                    case '\r':
                                        Thread.Sleep(100);
                                        break;
                                    default:
                                        if (m_ft.RecoverType == RecoverType.EvolutionRom)
                                        {
                                            if (s == "" && b == 'C' ||
                                                s == "C" && b == 'L' ||
                                                s == "CL" && b == 'I' ||
                                                s == "CLI" && b == '>')
                                            {
                                                s = s + b;  //evaluating for "CLI" AND the ">" for buffer end (but this should be a good buffer for all comparisons at the bottom)
                                            }
                                            else
                                            {
                                                s = b.ToString();
                                            }

                                        }
                                        else
                                        {
                                            s = b.ToString();
                                        }
                                        break;
                                }
                            }

                            //add to result
                            switch (b)
                            {
                                // CR and NUL are dropped from the log. LF goes out as a newline,
                                // and any other character is echoed with its timestamp suppressed.
                                case '\0':
                                case '\r':
                                    break;

                                case '\n':
                                    result += "\n";
                                    WriteString("\n", true);
                                    break;

                                default:
                                    WriteString(b.ToString(), true);
                                    result += b.ToString();
                                    break;
                            }
                        }
                        catch
                        {
                            // An x on the console marks each read timeout.
                            Console.Write("x");

                            nosrlcnt = nosrlcnt + 1;

                            //Update progress window
                            if (OnProgress != null)
                                OnProgress(this, new ProgressEventArgs(nosrlcnt, 200));

                            // Each read timeout counts one step, and a good byte resets the count
                            // to zero, so about 200 timeouts in a row of at least 100 ms each
                            // (about 20 s or more) with no byte from the device end recovery with
                            // an exception.
                            if (nosrlcnt > 200)
                            {
                                throw (new Exception("Serial Recovery Failed: No response from device."));
                            }

                            Thread.Sleep(100);

                            // A carriage return is sent after every 15 silent timeouts to prompt
                            // the device to print its prompt again.
                            if ((nosrlcnt % 15) == 0)
                            {
                                WriteString("</b>\n", true);
                                WriteString("Sending a carriage return to the device.", false);
                                WriteString("<b>", true);
                                serialStream.WriteString("\r");
                            }

                        }
                    } // loop

                    if (m_cancel) break;

                    WriteString("\n</b>", true);

                    Thread.Sleep(500);

                    //EDS-MD requires the 'flash analyze' command in order to perform serial recovery
                    if (m_ft.ID == "E6")
                    {
                        WriteString("<b>", true);
                        serialStream.WriteString("flash analyze\r");
                        Thread.Sleep(500);
                        // This wait uses the same matcher without the Linux branch. nosrlcnt is
                        // not reset, but the wait before this one can end only after a good byte,
                        // which set it to 0.
                        s = "";
                        while (s != prompt)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (m_cancel)
                            {
                                WriteString("</b>", true);
                                break;
                            }

                            try
                            {
                                b = Convert.ToChar(serialStream.ReadByte());
                                nosrlcnt = 0;

                                switch (b)
                                {
                                    case '\0':
                                    case '\n':
                                    case '\r':
                                        Thread.Sleep(100);
                                        break;
                                    default:
                                        if (m_ft.RecoverType == RecoverType.EvolutionRom)
                                        {
                                            if (s == "" && b == 'C' ||
                                                s == "C" && b == 'L' ||
                                                s == "CL" && b == 'I' ||
                                                s == "CLI" && b == '>')
                                            {
                                                s = s + b;  //evaluating for "CLI" AND the ">" for buffer end (but this should be a good buffer for all comparisons at the bottom)
                                            }
                                            else
                                            {
                                                s = b.ToString();
                                            }

                                        }
                                        else
                                        {
                                            s = b.ToString();
                                        }
                                        break;
                                }

                                switch (b)
                                {
                                    case '\0':
                                    case '\r':
                                        break;

                                    case '\n':
                                        result += "\n";
                                        WriteString("\n", true);
                                        break;

                                    default:
                                        WriteString(b.ToString(), true);
                                        result += b.ToString();
                                        break;
                                }
                            }
                            catch
                            {
                                nosrlcnt = nosrlcnt + 1;

                                //Update progress window
                                if (OnProgress != null)
                                    OnProgress(this, new ProgressEventArgs(nosrlcnt, 200));

                                if (nosrlcnt > 200)
                                {
                                    throw (new Exception("Serial Recovery Failed: No response from device."));
                                }

                                Thread.Sleep(100);

                                if ((nosrlcnt % 15) == 0)
                                {
                                    WriteString("</b>\n", true);
                                    WriteString("Sending a carriage return to the device.", false);
                                    WriteString("<b>", true);
                                    serialStream.WriteString("\r");
                                }

                            }
                        } // loop

                        if (m_cancel) break;
                    } //E6


                    // EraseFlash only reads the length of streamROM, so the stream stays at its
                    // start for the firmware copy below.
                    EraseFlash(serialStream, streamROM);

                    if (m_cancel) break;
                    if (m_anErrorOccurred) break;

                    

                    // EvolutionRom and USBRom start the firmware download with a flash command.
                    // Other devices get 'progfwser' with the device port and the final rate.
                    if (m_ft.RecoverType == RecoverType.EvolutionRom || m_ft.RecoverType == RecoverType.USBRom)
                    {
                        string command = "flash download serial";

                        // P1 Release 7.2 and P2 accept "single" to write one bank when dual-bank
                        // selection is off.
                        if ((m_ft.ID == "P1" && m_name.Contains("Release 7.2")) ||  //Requires partition support
                            m_ft.ID == "P2")
                        {
                            if (m_dualBankSelection == false)
                            {
                                command += " single";
                            }
                        }

                        // Y1 replaces the whole command, so 'single' never applies to it.
                        if (m_ft.ID == "Y1")  //Requires different format from Evolution
                        {
                            command = "flash download";
                        }

                        WriteString(command + "\n", false);
                        serialStream.Write(command + "\r");

                        //Wait for the end of the line
                        b = '\0';
                        // Reads until a '\n' arrives, with no limit; only cancel ends it early.
                        while (b != '\n')
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (m_cancel) break;

                            try
                            {
                                b = Convert.ToChar(serialStream.ReadByte());
                            }
                            catch
                            {

                            }
                        }

                        if (m_cancel) break;

                    }
                    else
                    {
                        string command = String.Format("progfwser {0} {1}", m_ft.DevicePort, EvletixCommon.BaudRateToString(m_ft.FinalBaudRate));
                        WriteString(command + "\n", false);
                        serialStream.Write(command + "\r");
                    }

                    //Queries the device to see if the file download was complete
                    Thread.Sleep(1000);
                    // After 1 s the reply is collected until the first read timeout, so the check
                    // below sees only what arrived before the device paused.
                    result = "<b>";
                    b = '\0';
                    while (true)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel)
                        {
                             break;
                        }

                        try
                        {
                            b = Convert.ToChar(serialStream.ReadByte());

                            switch (b)
                            {
                                case '\0':
                                case '\r':
                                    break;

                                case '\n':
                                    result += "\n";
                                    break;

                                default:
                                    result += b.ToString();
                                    break;
                            }
                        }
                        catch
                        {
                            break;
                        }
                    }

                    if (m_cancel) break;

                    WriteString("From Device:\n", false);
                    WriteString("<b>", true);
                    WriteString(result + "\n</b>", false);

                    string lresult = result.ToLower();
                    // The device reply is searched without regard to case for "fail", "error" or
                    // "time out"; a match stops the session through the break out of the
                    // do-while(false) block, with success set to false.
                    if (lresult.Contains("fail") || lresult.Contains("error") || lresult.Contains("time out"))
                    {
                        success = false;
                        break;
                    }

                    // Y1 reopens the port with hardware flow control before the binary transfer.
                    if (m_ft.ID == "Y1")  //Requires delay to prepare serialStream for binary transfer
                    {
                        Thread.Sleep(500);
                        serialStream.Close();
                        serialStream.Handshake = FlowControl.RequestToSend;
                        Thread.Sleep(500);
                        serialStream.Open();
                        Thread.Sleep(500);
                    }

                    if (m_loadLinuxOS)
                    {
                        WriteString("Transferring the Secondary Loader file....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Transferring the Secondary Loader file....", IconIndex, false, ProgressBarStyle.Continuous));
                    }
                    else
                    {
                        WriteString("Transferring the Firmware file....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Transferring the Firmware file....", IconIndex, false, ProgressBarStyle.Continuous));
                    }

                    // These IDs use 8192-byte blocks with a 1 ms pause after each block.
                    if ("Q2,Q4,P2".Contains(m_ft.ID))  //AT9G25 is using this serial chip
                    {
                        copyToSerial(
                            serialStream,               //Output of SerialStream
                            streamROM,             //File containing serial info
                            serialNumBytes * 2,             //Number of bytes per block
                            1                           //Wait in millisecs after each block
                        );
                    }
                    else
                    {
                        copyToSerial(
                            serialStream,               //Output of SerialStream
                            streamROM,             //File containing serial info
                            serialNumBytes,             //Number of 4096
                            0                           //Wait in millisecs after each 4096 byte transfer
                        );
                    }

                    if (m_cancel) break;

                    Thread.Sleep(1000);

                    WriteString("Waiting for the device command prompt....\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Waiting for the device command prompt....", 9, false, ProgressBarStyle.Continuous));
                    result = "";
                    s = "";
                    b = '\0';
                    // The prompt is chosen again the same way as before, this time for the wait
                    // after the firmware transfer.
                    prompt = ">";

                    if (m_ft.RecoverType == RecoverType.EvolutionRom)
                    {
                        prompt = "CLI>";
                    }
                    else if (m_loadLinuxOS)
                    {
                        prompt = "\r\n>";  // use a carriage return, linefeed, '>' sequence for the prompt.
                    }

                    WriteString("From Device:\n", false);
                    WriteString("<b>", false);


                    nosrlcnt = 0;

                    //Update progress window
                    if (OnProgress != null)
                        OnProgress(this, new ProgressEventArgs(0, 500));
                    if (m_frmPersist != null)
                        m_frmPersist.updateProgress(0, 500, true, ProgressBarStyle.Continuous);

                    while (s != prompt)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel)
                        {
                             break;
                        }

                        try
                        {
                            b = Convert.ToChar(serialStream.ReadByte());

                            if (m_loadLinuxOS && b != 0)
                            {
                                if (s == "" && b == '\r' ||
                                    s == "\r" && b == '\n' ||
                                    s == "\r\n" && b == '>')
                                {
                                    s = s + b.ToString();
                                }
                                else
                                {
                                    s = b.ToString();
                                }
                            }
                            else
                            {
                                // Here NUL, LF and CR are skipped in the matcher without a pause.
                                // The pauses come from the echo switch below: 100 ms for NUL or
                                // CR, and 10 ms otherwise.
                                switch (b)
                                {
                                    case '\0':
                                    case '\n':
                                    case '\r':
                                        break;
                                    default:

                                        if (m_ft.RecoverType == RecoverType.EvolutionRom)
                                        {
                                            if (s == "" && b == 'C' ||
                                                s == "C" && b == 'L' ||
                                                s == "CL" && b == 'I' ||
                                                s == "CLI" && b == '>')
                                            {
                                                s = s + b;  //evaluating for "CLI" AND the ">" for buffer end (but this should be a good buffer for all comparisons at the bottom)
                                            }
                                            else
                                            {
                                                s = b.ToString();
                                            }

                                        }
                                        else
                                        {
                                            s = b.ToString();
                                        }
                                        break;
                                }
                            }

                            //add to result
                            switch (b)
                            {
                                case '\0':
                                case '\r':
                                    Thread.Sleep(100);
                                    break;

                                case '\n':
                                    WriteString("\n", false);
                                    Thread.Sleep(10);
                                    break;

                                default:
                                    WriteString(b.ToString(), true);
                                    result += b.ToString();
                                    Thread.Sleep(10);
                                    break;
                            }

                        }
                        catch
                        {
                            nosrlcnt = nosrlcnt + 1;

                            //Update progress window
                            if (OnProgress != null)
                                OnProgress(this, new ProgressEventArgs(nosrlcnt, 500));

                            if (m_frmPersist != null)
                                m_frmPersist.updateProgress(nosrlcnt, 500, true, ProgressBarStyle.Continuous);

                            // After the firmware transfer the device may spend a long time writing
                            // flash, so the wait allows up to 500 silent timeouts (about 50 s or
                            // more) and only nudges the device with a carriage return at counts
                            // 100, 250 and 400.
                            switch (nosrlcnt)
                            {
                                case 100:
                                case 250:
                                case 400:
                                    try
                                    {
                                        serialStream.Write("\r");
                                    }
                                    catch
                                    {
                                    }
                                    
                                    break;
                                default:

                                    if (nosrlcnt > 500)
                                    {
                                        throw (new Exception("Serial Recovery Failed: No response from device."));
                                    }
                                    break;
                            }

                            Thread.Sleep(100);
                        }
                    }

                    if (m_cancel) break;

                    if (m_frmPersist != null)
                        m_frmPersist.updateProgress(0, 1, false, ProgressBarStyle.Continuous);

                    Thread.Sleep(1000);

                    WriteString("\n</b>", true);

                    // result starts empty in this wait and collects only printable device
                    // characters, so a reply that mentions 'error' anywhere counts as a failure.
                    result = result.ToLower();

                    if (result.Contains("fail") || result.Contains("error") || result.Contains("time out"))
                        success = false;
                    else
                    {
                        Thread.Sleep(1000);
                        if (m_loadLinuxOS)
                        {
                            // On the Linux path success now depends on the kernel and file system
                            // transfers, and the reboot is skipped if either one fails.
                            success = downloadLinuxKernelAndFileSystem(serialStream);
                        }
                        if (success)
                        {
                            WriteString("Rebooting....\n", false);
                            if (OnStatus != null)
                                OnStatus(this, new StatusEventArgs("Rebooting....", IconIndex, false, ProgressBarStyle.Continuous));

                            // The reboot command ends with CR LF here, while the last branch sends
                            // only LF. The 5 s wait after it does not check for cancel.
                            serialStream.Write("reboot\r\n");

                            //wait for 5 seconds
                            for (int x = 0; x < 10; x++)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                    }

                }
                else
                {
                    //COLDFIRE/XSCALE Normal recovery. The NORMAL RECOVERY code path.

                    //Transfers the serial stream

                    msg = String.Format("{0}Serial Recovery Loader File:\n    {1}", m_overrideText, m_recovLoader);
                    WriteString(msg + "\n", false);
                    msg = String.Format("Transferring the {0}Serial Recovery Loader File....", m_overrideText);
                    WriteString(msg + "\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs(msg, IconIndex, true, ProgressBarStyle.Continuous));

                    // In this branch the loader goes out through a single Copy call instead of
                    // copyToSerial blocks. The port is then closed and reopened at the final rate.
                    Stream streamRecov = null;
                    try
                    {
                        streamRecov = new FileStream(m_recovLoader, FileMode.Open, FileAccess.Read);

                        m_converter.Copy(serialStream, streamRecov);

                        if (m_cancel) break;

                        Thread.Sleep(500);
                    }
                    catch (Exception e)
                    {
                        string eMsg = " Error Processing File " + m_recovLoader;
                        WriteString(eMsg + ".\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs(eMsg, IconIndex, true, ProgressBarStyle.Continuous));
                        serialStream.Close();
                        throw (e);
                    }
                    finally
                    {
                        if (streamRecov != null)
                        {
                            streamRecov.Close();
                        }
                    }

                    msg = String.Format("Changing serial port speed from {0} to {1}.", EvletixCommon.BaudRateToString(m_ft.InitialBaudRate), EvletixCommon.BaudRateToString(m_ft.FinalBaudRate));
                    WriteString(msg + "\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs(msg, IconIndex, false, ProgressBarStyle.Continuous));
                    serialStream.Close();

                    // A fresh stream replaces the closed one, so the rate, flow control and
                    // timeouts are applied again before Open.
                    serialStream = GetNewSerialStream();
                    serialStream.BaudRate = desiredFinalBaudRate;
                    if (UseNoFlowControl(m_ft))
                    {
                        serialStream.Handshake = FlowControl.NoFlowControl;
                    }
                    else
                    {
                        serialStream.Handshake = desiredFlowControl;
                    }

                    serialStream.ReadTimeout = m_serialTimeout;
                    serialStream.WriteTimeout = m_serialTimeout;
                    serialStream.Open();
                    Thread.Sleep(1000);

                    WriteString("Waiting for the device command prompt....\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Waiting for the device command prompt....", 9, false, ProgressBarStyle.Continuous));

                    b = '\0';
                    // Sends a newline on each pass and stops at the first '$' read. There is no
                    // limit, so only cancel stops it if the device stays silent.
                    while (b != '$')  //Looking for "$" COLDFIRE Command Prompt
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel) break;

                        try
                        {
                            serialStream.Write("\n");
                        }
                        catch
                        {
                        }
                        
                        try
                        {
                            b = Convert.ToChar(serialStream.ReadByte());
                        }
                        catch
                        {
                        }
                    }

                    if (m_cancel) break;

                    // The extended version text returned next decides which intermediate file a
                    // Type2 load uses.
                    Thread.Sleep(500);


                    //this is to dump the version info to the log file
                    string strVer = RequestVersionInfo(serialStream);
                    DumpMAC(serialStream);
                    Thread.Sleep(500);

                    // Type1 and Type2 get the intermediate loader, erase, download command and
                    // XMODEM sequence below. Any other load type goes to the else branch, which
                    // fills outXM if needed and erases before downloading.
                    if (m_loadType == LoadType.Type1 || m_loadType == LoadType.Type2)
                    {
                    // Only DataFlash devices that use the intermediate loader get the dlbinsf
                    // exchange and the intermediate file; the others go straight to the erase.
                    if (m_useIntermediateLoader && m_ft.StorageType == StorageType.DataFlash)
                    {
                        string intFileName;

                        // Type1 always uses one file. Type2 chooses between the other two
                        // according to whether '101' appears in the extended version.
                        if (m_loadType == LoadType.Type1)
                        {
                            intFileName = m_basedir + "lxintldr.spb";
                        }
                        else if (strVer.IndexOf("101") != -1)
                        {
                            intFileName = m_basedir + "exintldr.spb";
                        }
                        else
                        {
                            intFileName = m_basedir + "ex2intldr.spb";
                        }

                        WriteString("Sending dlbinsf command\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Sending dlbinsf command", IconIndex, false, ProgressBarStyle.Continuous));

                        b = '\0';
                        // Each pass waits 500 ms, sends 'dlbinsf' and then blocks in WaitForChar.
                        // That call returns only on 'C', on cancel or on an exception, so a second
                        // pass happens only after an exception.
                        while (b != 'C')
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (m_cancel) break;

                            try
                            {
                                Thread.Sleep(500);
                                serialStream.Write("dlbinsf\n");
                            }
                            catch
                            {
                            }
                            

                            try
                            {
                                b = (char)WaitForChar(serialStream, 'C');

                                if (m_cancel) break;

                                // The '$' prompt is also taken as success here, the same as the
                                // XMODEM 'C'.
                                if (b == '$')
                                {
                                    b = 'C';
                                }
                            }
                            catch
                            {
                            }

                        }

                        if (m_cancel) break;

                        msg = String.Format("Sending the intermediate file: {0}....", Path.GetFileNameWithoutExtension(intFileName));
                        WriteString(msg + "\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs(msg, IconIndex, false, ProgressBarStyle.Continuous));

                        streamRecov = null;
                        try
                        {
                            streamRecov = new FileStream(intFileName, FileMode.Open, FileAccess.Read);

                            // The intermediate file is sent with XMODEM-1K, unlike the loader,
                            // which went out raw.
                            m_converter.TransferXModem1K(serialStream, streamRecov);

                            if (m_cancel) break;
                        }
                        catch (Exception e)
                        {
                            serialStream.Close();
                            throw (e);
                        }
                        finally
                        {
                            if (streamRecov != null)
                            {
                                streamRecov.Close();
                            }
                        }



                        WriteString("Waiting for the device command prompt....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Waiting for the device command prompt....", 9, false, ProgressBarStyle.Continuous));
                        b = '\0';
                        // This is the same '$' wait as after the loader, run this time after the
                        // intermediate file.
                        while (b != '$')
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (m_cancel) break;

                            try
                            {
                                serialStream.Write("\n");
                            }
                            catch
                            {
                            }
                            
                            try
                            {
                                b = Convert.ToChar(serialStream.ReadByte());
                            }
                            catch
                            {
                            }
                        }

                        if (m_cancel) break;
                    }

                    Thread.Sleep(500);

                    // On DataFlash, EraseFlash sends nothing. On other storage the erase type
                    // decides between one erase_pfall, the Erase4 commands and the page-by-page
                    // erase.
                    EraseFlash(serialStream, streamROM);

                    if (m_cancel) break;
                    if (m_anErrorOccurred) break;

                    Thread.Sleep(500);

                    b = '\0';

                    while (b != 'C')
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel) break;

                        try
                        {
                            Thread.Sleep(500);

                            // Send 'XMODEM or BIN or SDB file' command to target device.

                            if (m_ft.DownLoadType == DownLoadType.Type1)   //RAW
                            {
                                //RAW
                                switch (m_ft.StorageType)
                                {
                                    case StorageType.DataFlash:
                                        if (m_useIntermediateLoader)
                                        {
                                            // RAW
                                            WriteString("dlraw sf 7 65536\n", false);
                                            serialStream.Write("dlraw sf 7 65536\n");
                                        }
                                        else
                                        {
                                            //RAW
                                            string protcmd = String.Format("dlraw sf 5 {0}\n", outXM.Length);
                                            WriteString(protcmd, false);
                                            serialStream.Write(protcmd);
                                        }
                                        break;

                                    default:

                                        WriteString("dlraw pf 800000\n", false);
                                        serialStream.Write("dlraw pf 800000\n");
                                        break;
                                }
                            }
                            else
                            {
                                // Non-raw downloads pick the command by storage type. Any other
                                // storage type sends nothing, and WaitForChar still waits for 'C'.
                                switch (m_ft.StorageType)
                                {
                                    case StorageType.DataFlash:

                                        WriteString("dlbinsf\n", false);
                                        serialStream.Write("dlbinsf\n");
                                        break;

                                    case StorageType.ParallelFlash:

                                        WriteString("dlbinpf\n", false);
                                        serialStream.Write("dlbinpf\n");
                                        break;

                                    case StorageType.FlashPlusSDR:

                                        WriteString("dlbinpf+b\n", false);
                                        serialStream.Write("dlbinpf+b\n");
                                        break;
                                }

                            }



                        }
                        catch
                        {
                        }
                        
                        try
                        {
                            b = (char)WaitForChar(serialStream, 'C');

                            if (m_cancel) break;
                        }
                        catch
                        {
                        }
                    } // while

                    if (m_cancel) break;

                    // These log lines sit inside the OnStatus check, so they are written only when
                    // a status handler is attached.
                    if (OnStatus != null)
                    {
                        if (m_128kFile && m_ft.StorageType == StorageType.DataFlash)
                        {
                            WriteString("Transferring the first half of ROM file....\n", false);
                            OnStatus(this, new StatusEventArgs("Transferring the first half of ROM file....", IconIndex, true, ProgressBarStyle.Continuous));
                        }
                        else
                        {
                            WriteString("Transferring the ROM file....\n", false);
                            OnStatus(this, new StatusEventArgs("Transferring the ROM file....", IconIndex, true, ProgressBarStyle.Continuous));
                        }
                    }

                    //Transfer the firmware file to the device
                    try
                    {

                        // First half: exactly 65536 bytes go into a new buffer. The second-half
                        // copy below carries on from the current stream position, so this copy
                        // must come first and the stream must not be rewound between the two.
                        if (m_128kFile && m_ft.StorageType == StorageType.DataFlash)
                        {
                            outXM = new MemoryStream();
                            m_converter.Copy(outXM, streamROM, 65536);
                        }
                        else if (m_128kFile)
                        {
                            // A file of 128 KB or more on other storage goes out in one piece.
                            // outXM was left empty earlier and is filled here from the rewound
                            // stream.
                            m_converter.Copy(outXM, streamROM);
                        }

                        m_converter.TransferXModem1K(serialStream, outXM);

                        if (m_cancel) break;

                    }
                    catch (Exception e)
                    {
                        serialStream.Close();
                        throw (e);
                    }

                    if (m_128kFile && m_ft.StorageType == StorageType.DataFlash)
                    {
                        // Before the second half, the download command is sent again until the
                        // device asks for data with 'C'.
                        b = '\0';
                        while (b != 'C')
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (m_cancel) break;

                            try
                            {
                                Thread.Sleep(500);

                                // Send 'BIN' command to target device.

                                if (m_ft.DownLoadType == DownLoadType.Type1)   //RAW
                                {
                                    //RAW
                                    switch (m_ft.StorageType)
                                    {
                                        case StorageType.DataFlash:


                                            WriteString("dlraw sf 308 65536\n", false);
                                            serialStream.Write("dlraw sf 308 65536\n");

                                            break;

                                        default:

                                            WriteString("dlraw pf 810000\n", false);
                                            serialStream.Write("dlraw pf 810000\n");

                                            break;
                                    }
                                }
                                else
                                {
                                    switch (m_ft.StorageType)
                                    {
                                        case StorageType.DataFlash:

                                            WriteString("dlbinsf\n", false);
                                            serialStream.Write("dlbinsf\n");

                                            break;

                                        case StorageType.ParallelFlash:

                                            WriteString("dlbinpf\n", false);
                                            serialStream.Write("dlbinpf\n");

                                            break;

                                        case StorageType.FlashPlusSDR:

                                            WriteString("dlbinpf+b\n", false);
                                            serialStream.Write("dlbinpf+b\n");

                                            break;
                                    }

                                }

                            }
                            catch
                            {
                            }
                            
                            try
                            {
                                b = (char)WaitForChar(serialStream, 'C');

                                if (m_cancel) break;
                            }
                            catch
                            {
                            }
                        }

                        if (m_cancel) break;

                        //Transfer the firmware file to the device
                        WriteString("Transferring the second half of ROM file....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Transferring the second half of ROM file....", IconIndex, true, ProgressBarStyle.Continuous));
                        try
                        {
                            outXM = new MemoryStream();
                            // Second half is Length - 65536 bytes; for a 200000-byte file that is
                            // 134464 bytes. The int cast limits this to files under 2 GB.
                            m_converter.Copy(outXM, streamROM, (int)streamROM.Length - 65536);
                            m_converter.TransferXModem1K(serialStream, outXM);

                            if (m_cancel) break;
                        }
                        catch (Exception e)
                        {
                            serialStream.Close();
                            throw (e);
                        }
                    }

                    Thread.Sleep(1000);

                    b = '\0';

                    // After the XMODEM transfer, the device is nudged with newlines until its '$'
                    // prompt appears.
                    while (b != '$')
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel) break;

                        try
                        {
                            serialStream.Write("\n");
                        }
                        catch
                        {
                        }
                        
                        try
                        {
                            b = Convert.ToChar(serialStream.ReadByte());
                        }
                        catch
                        {
                        }
                    }

                    if (m_cancel) break;
                    }
                    else
                    {
                        // A file of 128 KB or more leaves outXM empty at the earlier buffering
                        // step, so it is filled here before it is sent by XMODEM.
                        if (m_128kFile && outXM.Length == 0)
                        {
                            m_converter.Copy(outXM, streamROM);
                        }

                        Thread.Sleep(500);

                        EraseFlash(serialStream, streamROM);

                        if (m_cancel) break;
                        if (m_anErrorOccurred) break;

                        Thread.Sleep(500);

                        WriteString("Downloading file to flash memory....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Downloading file to flash memory....", IconIndex, false, ProgressBarStyle.Continuous));

                        b = '\0';
                        // The raw DataFlash command here is the same whether or not the
                        // intermediate loader is used.
                        while (b != 'C')
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (m_cancel) break;

                            try
                            {
                                Thread.Sleep(500);

                                if (m_ft.DownLoadType == DownLoadType.Type1)   //RAW
                                {
                                    if (m_ft.StorageType == StorageType.DataFlash)
                                    {
                                        WriteString("dlraw sf 7 65536\n", false);
                                        serialStream.Write("dlraw sf 7 65536\n");
                                    }
                                    else
                                    {
                                        WriteString("dlraw pf 800000\n", false);
                                        serialStream.Write("dlraw pf 800000\n");
                                    }
                                }
                                else
                                {
                                    switch (m_ft.StorageType)
                                    {
                                        case StorageType.DataFlash:

                                            WriteString("dlbinsf\n", false);
                                            serialStream.Write("dlbinsf\n");
                                            break;

                                        case StorageType.ParallelFlash:

                                            WriteString("dlbinpf\n", false);
                                            serialStream.Write("dlbinpf\n");
                                            break;

                                        case StorageType.FlashPlusSDR:

                                            WriteString("dlbinpf+b\n", false);
                                            serialStream.Write("dlbinpf+b\n");
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                b = (char)WaitForChar(serialStream, 'C');

                                if (m_cancel) break;
                            }
                            catch
                            {
                            }
                        }

                        if (m_cancel) break;

                        WriteString("Transferring the Firmware file....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Transferring the Firmware file....", IconIndex, true, ProgressBarStyle.Continuous));

                        Thread.Sleep(1000);

                        try
                        {
                            // In this branch outXM holds the whole image, with the header included
                            // only for files under 128 KB.
                            m_converter.TransferXModem1K(serialStream, outXM);

                            if (m_cancel) break;
                        }
                        catch (Exception e)
                        {
                            serialStream.Close();
                            throw (e);
                        }

                        Thread.Sleep(1000);

                        b = '\0';

                        while (b != '$')
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (m_cancel) break;

                            try
                            {
                                serialStream.Write("\n");
                            }
                            catch
                            {
                            }

                            try
                            {
                                b = Convert.ToChar(serialStream.ReadByte());
                            }
                            catch
                            {
                            }
                        }

                        if (m_cancel) break;
                    }


                    //wait for 2 seconds
                    for (int x = 0; x < 40; x++)
                    {
                        if (m_cancel) break;

                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(50);
                    }

                    if (m_cancel) break;

                    // Send 'RESET' command to target device.
                    serialStream.Write("reboot\n");
                    // The reboot command just written ends with LF only. The 5 s wait that follows
                    // checks for cancel on each half second.
                    WriteString("Rebooting....\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Rebooting....", IconIndex, false, ProgressBarStyle.Continuous));


                    //wait for 5 seconds
                    for (int x = 0; x < 10; x++)
                    {
                        if (m_cancel) break;

                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }

                    if (m_cancel) break;

                }

                // Reached when no break left the block. A failure found after the firmware
                // transfer sets success false without a break, and is logged here.
                if (success)
                {
                    WriteString(EvletixResource.GetString("Message", "RecoverySuccessful") + "\n", false);
                    // The web pages note is added for every recover type except EvolutionRom.
                    if (m_ft.RecoverType != RecoverType.EvolutionRom)
                        WriteString(EvletixResource.GetString("Message", "WebPages") + "\n", false);
                }
                else
                {
                    WriteString(EvletixResource.GetString("Message", "RecoveryFailed") + "\n", false);
                }

                } while (false); // always
                }

                // An erase failure breaks out before the result lines above. It is therefore
                // logged here, and success is cleared so the finally shows the failure box.
                if (m_anErrorOccurred)
                {
                    WriteString(EvletixResource.GetString("Message", "RecoveryFailed") + "\n", false);
                    success = false;
                }
            }
            catch (Exception e)
            {
                // Any exception ends here as a failure, including rethrows from the transfer
                // branches and the 'No response from device' timeouts. Only its message goes to
                // the log.
                WriteString("</b>", false);
                WriteString("** An error occurred:\n    " + e.Message + "\n", false);
                if (OnStatus != null)
                    OnStatus(this, new StatusEventArgs("** An error occurred.", IconIndex, false, ProgressBarStyle.Continuous));
                success = false;
                streamException = e;
            }
            finally
            {
                // The result message box is owned by the verbose form when it exists and by the
                // main form otherwise.
                Form frm = m_frmPersist;
                if (frm == null)
                {
                    frm = Mediator.GetForm("FormMain");
                }
                else
                {
                    // Done is not called after a cancel.
                    if (!m_cancel)
                    {
                        m_frmPersist.Done(success);
                        WriteString("\n", true);
                    }
                }

                // The port and the streams still held in these variables are closed here on the
                // way out.
                if (serialStream != null)
                    serialStream.Close();

                if (streamHeader != null)
                    streamHeader.Close();

                if (streamROM != null)
                    streamROM.Close();

                if (outXM != null)
                    outXM.Close();


                // A cancel takes priority over success and failure, so only the cancelled message
                // and its box are shown.
                if (m_cancel)
                {
                    WriteString("Serial recovery has been cancelled!\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Serial Recovery has been Cancelled!", 9, false, ProgressBarStyle.Continuous));

                    ShowMessage(frm, EvletixResource.GetString("Message", "RecoveryCancelled"), EvletixResource.GetString("Caption", "RecoveryCancelled"), MessageBoxButtons.OK);
                }
                else
                {
                    if (!success)
                    {
                        WriteString("<u>", true);
                        WriteString("Serial Recovery has Failed!\n", false);
                        WriteString("</u>", true);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Serial Recovery has Failed!", 9, false, ProgressBarStyle.Continuous));

                        string failedMessage = EvletixResource.GetString("Message", "RecoveryFailed");
                        // When Run caught an exception, its full text, including the stack trace,
                        // is appended to the box text.
                        if (streamException != null)
                            failedMessage += streamException.ToString();

                        ShowMessage(frm, failedMessage, EvletixResource.GetString("Caption", "RecoveryFailed"), MessageBoxButtons.OK);

                    }
                    else
                    {
                        WriteString("Serial Recovery was Successful!\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Serial Recovery was Successful!", 9, false, ProgressBarStyle.Continuous));

                        ShowMessage(frm, EvletixResource.GetString("Message", "RecoverySuccessful"), EvletixResource.GetString("Caption", "RecoverySuccessful"), MessageBoxButtons.OK);
                    }
                }
            }

            // This waits while the verbose form is still running so Run does not return before it.
            while (m_frmPersist != null && m_frmPersist.isRunning)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
                        
        }

        #region Helper Methods

        /// <summary>
        /// This keeps trying to open the port until an open succeeds or the user cancels; a port
        /// found already open is closed first, so a stale handle is not used. DTR and RTS are
        /// raised after the open succeeds.
        /// </summary>
        void WaitForOpen(SerialStream serialStream)
        {
            do
            {
                try
                {
                    System.Windows.Forms.Application.DoEvents();

                    // Continue in a do-while jumps to the condition check, so the loop repeats
                    // unless the user has cancelled.
                    if (serialStream.IsOpen)
                    {
                        serialStream.Close();
                        System.Threading.Thread.Sleep(200);
                        continue;
                    }

                    // After Open, 200 ms pass before IsOpen is checked; a port that did not open
                    // restarts the loop.
                    serialStream.Open();
                    System.Threading.Thread.Sleep(200);

                    if (!serialStream.IsOpen)
                        continue;

                    // DTR and RTS are raised only after a confirmed open. The break that follows
                    // is the only way out of the loop apart from cancel.
                    serialStream.DTR = true;
                    serialStream.RTS = true;

                }
                catch
                {
                    // Open throws while the port is absent, so the loop retries after about 10 ms
                    // until the port appears.
                    System.Threading.Thread.Sleep(10);
                    continue;
                }

                break;

            } while (!m_cancel);

        }

        /// <summary>
        /// Contains runs on the whole comma-separated string, so any ID that is a substring of it,
        /// including one made of two characters spanning a comma, also counts as a match.
        /// </summary>
        bool GetTogglingStatus(FirmwareType ft)
        {
            return "A2,A3,A4,A7".Contains(ft.ID);
        }

        /// <summary>
        /// bytesCopied is reset first, so the end line on the console shows only the bytes the
        /// converter counted during this call.
        /// </summary>
        private void copyToSerial(SerialStream serialStream, Stream srcStream, int numBytes, int waitTimeInMS)
        {
            //Keep track of progress  
            m_converter.bytesCopied = 0;
            // The remaining count starts from the full stream length, whatever the current
            // position, so the stream has to be at its start, or the copy loop reads past its end.
            long inFileLeft = srcStream.Length;
            Console.WriteLine("=== copyToSerial Start: " + inFileLeft);

            long bufferSize = numBytes;


            //Loop and send the contents of the file 
            while (inFileLeft > 0)
            {
                //Check for cancel
                if (m_cancel)
                    break;

                // The last block is cut to what remains: a 10000-byte file sent in 4096-byte
                // blocks goes out as 4096, 4096 and 1808 bytes.
                if (bufferSize > inFileLeft)
                {
                    bufferSize = inFileLeft;
                }

                // The cast stays within int range because bufferSize never exceeds numBytes.
                m_converter.Copy(serialStream, srcStream, (int)bufferSize);

                // Only the firmware transfer for the IDs matched by the 'Q2,Q4,P2' test passes a
                // non-zero pause, 1 ms per 8192-byte block.
                if (waitTimeInMS > 0)
                {
                    Thread.Sleep(waitTimeInMS);
                }

                inFileLeft = inFileLeft - bufferSize;
            }

            Console.WriteLine("=== copyToSerial End: " + m_converter.bytesCopied);
        }

        /// <summary>
        /// Serially downloads the Kernel and File System bit streams from the ROM
        /// and sends them serially to the device on port m_port.
        /// </summary>
        /// <param name="serialStream">The Serial Stream on port m_port.</param>
        private bool downloadLinuxKernelAndFileSystem(SerialStream serialStream)
        {
            bool success = true;

            // The whole ROM file is read into memory once, and both the kernel and the file system
            // are taken from the same bytes.
            byte[] allBytesRom = File.ReadAllBytes(m_romFile);
            // The kernel goes to offset 0x0080000 and the file system to 0x0280000; the file
            // system is sent only if the kernel step succeeded and the user did not cancel.
            MemoryStream memoryStream = DecompressRom.GetKernelStream(allBytesRom);
            if (!m_cancel)
            {
                success = sendMemoryStreamOverSerial(serialStream, memoryStream, "0x0080000", "Transferring the Kernel....");
            }

            if (success && !m_cancel)
            {
                //Send the File Sytem
                memoryStream = DecompressRom.GetFileSystemStream(allBytesRom);
                success = sendMemoryStreamOverSerial(serialStream, memoryStream, "0x0280000", "Transferring the File System....");
            }

            return success;
        }

        private bool sendMemoryStreamOverSerial(SerialStream serialStream, MemoryStream memoryStream, string offset, string msg)
        {
            bool success = true;
            int nosrlcnt = 0;
            // maxCount is both the progress scale and the limit. Good bytes do not reset nosrlcnt
            // in this wait, so more than 1000 read timeouts in total end it with an exception.
            int maxCount = 1000;
            // progbinser takes the device port, the final baud rate and the flash offset. The
            // device's reply is read until a read timeout and checked for failure words before any
            // data is sent.
            string cmd = string.Format("progbinser {0} {1} {2}", m_ft.DevicePort, EvletixCommon.BaudRateToString(m_ft.FinalBaudRate), offset);
            WriteString(cmd + "\n", false);
            serialStream.Write(cmd + "\r");

            Thread.Sleep(1000);
            string result = "<b>";
            Byte b = 0;
            // The reply to progbinser is read until the first read timeout.
            while (true)
            {
                System.Windows.Forms.Application.DoEvents();
                if (m_cancel)
                {
                    return false;
                }

                try
                {
                    // A negative result from ReadByte would make Convert.ToByte throw, so it is
                    // handled like a timeout.
                    b = Convert.ToByte(serialStream.ReadByte());
                    switch (b)
                    {
                        case 0:
                        case 13: //'\r'
                            break;
                        case 10: //'\n'
                            result += "\n";
                            break;
                        default:
                            result = result + ((char)b).ToString();
                            break;
                    }
                }
                catch
                {
                    break;
                }
            }

            WriteString("From Device:\n", false);
            WriteString(result + "\n</b>", false);

            string lresult = result.ToLower();
            if (lresult.Contains("fail") || lresult.Contains("error") || lresult.Contains("time out"))
            {
                // A failure word returns false before any data is sent.
                success = false;
                return success;
            }

            WriteString(String.Format("{0}\n", msg), false);
            if (OnStatus != null)
            {
                OnStatus(this, new StatusEventArgs(msg, 9, false, ProgressBarStyle.Continuous));
            }
            // The stream goes out in 4096-byte blocks with no pause between them.
            copyToSerial(serialStream, memoryStream, serialNumBytes, 0);

            Thread.Sleep(1000);

            WriteString("Waiting for the device command prompt....\n", false);
            if (OnStatus != null)
            {
                OnStatus(this, new StatusEventArgs("Waiting for the device command prompt....", 9, false, ProgressBarStyle.Continuous));
            }

            result = "";
            string s = "";
            b = 0;
            string prompt = ">";

            if (m_ft.RecoverType == RecoverType.EvolutionRom)
            {
                prompt = "CLI>";
            }
            else if (m_loadLinuxOS)
            {
                prompt = "\r\n>";  // use a carriage return, linefeed, '>' sequence for the prompt.
            }

            WriteString("From Device:\n", false);
            WriteString("<b>", false);
            nosrlcnt = 0;

            //Update progress window
            if (OnProgress != null)
                OnProgress(this, new ProgressEventArgs(0, 500));
            if (m_frmPersist != null)
                m_frmPersist.updateProgress(0, 500, true, ProgressBarStyle.Continuous);

            while (s != prompt)
            {
                System.Windows.Forms.Application.DoEvents();
                if (m_cancel)
                {
                    return false;
                }

                try
                {
                    b = Convert.ToByte(serialStream.ReadByte());

                    if (m_loadLinuxOS && b != 0)
                    {
                        if (s == "" && b == '\r' ||
                            s == "\r" && b == '\n' ||
                            s == "\r\n" && b == '>')
                        {
                            s = s + ((char)b).ToString();
                        }
                        else
                        {
                            s = ((char)b).ToString();
                        }
                    }
                    else
                    {
                        switch (b)
                        {
                            case 0:
                            case 10: //'\n'
                            case 13: //'\r'
                                break;
                            default:

                                if (m_ft.RecoverType == RecoverType.EvolutionRom)
                                {
                                    if (s == "" && b == 'C' ||
                                        s == "C" && b == 'L' ||
                                        s == "CL" && b == 'I' ||
                                        s == "CLI" && b == '>')
                                    {
                                        s = s + ((char)b).ToString();
                                    }
                                    else
                                    {
                                        s = ((char)b).ToString();
                                    }

                                }
                                else
                                {
                                    s = ((char)b).ToString();
                                }
                                break;
                        }
                    }

                    switch (b)
                    {
                        case 0:
                        case 13: //'\r'
                            Thread.Sleep(100);
                            break;

                        case 10: //'\n'
                            WriteString("\n", false);
                            Thread.Sleep(10);
                            break;

                        default:
                            WriteString(((char)b).ToString(), true);
                            result = result + ((char)b).ToString();
                            Thread.Sleep(10);
                            break;
                    }
                }
                catch
                {
                    nosrlcnt++;
                    //Update progress window
                    if (OnProgress != null)
                    {
                        OnProgress(this, new ProgressEventArgs(nosrlcnt, maxCount));
                    }
                    if (m_frmPersist != null)
                    {
                        m_frmPersist.updateProgress(nosrlcnt, maxCount, true, ProgressBarStyle.Continuous);
                    }

                    // Carriage returns go out at 100, 250, 400, 600 and 800 timeouts. The limit
                    // check in the default case does not run at those counts, all of which are
                    // below 1000.
                    switch (nosrlcnt)
                    {
                        case 100:
                        case 250:
                        case 400:
                        case 600:
                        case 800:
                            try
                            {
                                serialStream.Write("\r");
                            }
                            catch
                            {

                            }
                            break;
                        default:

                            if (nosrlcnt > maxCount)
                            {
                                throw (new Exception("Serial Recovery Failed: No response from device."));
                            }
                            break;
                    }

                    Thread.Sleep(100);
                }
            }

            WriteString("\n</b>", true);

            // This final check covers only the printable characters echoed after the transfer.
            lresult = result.ToLower();
            if (lresult.Contains("fail") || lresult.Contains("error") || lresult.Contains("time out"))
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Writes the port's rate, capabilities, line states and framing settings to the console
        /// only.
        /// </summary>
        private void dumpSerial(SerialStream serialStream)
        {
            Console.WriteLine("BaudRate:    {0}", serialStream.BaudRate);
            Console.WriteLine("CanRead :    {0}", serialStream.CanRead);
            Console.WriteLine("CanWrite:    {0}", serialStream.CanWrite);
            Console.WriteLine("CTS:         {0}", serialStream.CTS);
            Console.WriteLine("DCD:         {0}", serialStream.DCD);
            Console.WriteLine("DSR:         {0}", serialStream.DSR);
            Console.WriteLine("FlowControl: {0}", serialStream.FlowControl);
            Console.WriteLine("HandShake:   {0}", serialStream.Handshake);
            Console.WriteLine("Parity       {0}", serialStream.Parity);
            Console.WriteLine("Ser Protocol {0}", serialStream.SerialProtocol);
            Console.WriteLine("StopBits     {0}", serialStream.StopBits);
            Console.WriteLine("Write Blking {0}", serialStream.WriteBlocking);
        }

        /// <summary>
        /// A constructor never returns null, so this check never throws; a failure to create the
        /// stream comes as an exception from the constructor.
        /// </summary>
        private SerialStream GetNewSerialStream()
        {
            SerialStream serialStream = new SerialStream(m_port, m_serialTimeout);
            if (serialStream == null)
            {
                throw new Exception(String.Format("Unable to acquire com port {0}", m_port));
            }

            return serialStream;
        }

        /// <summary>
        /// This always returns true, so the hardware flow control branches that depend on it are
        /// never taken.
        /// </summary>
        private bool UseNoFlowControl(FirmwareType ft)
        {
            return true;
        }

        /// <summary>
        /// The return value is the last byte read; on cancel it is a space, so callers looping on
        /// 'C' check m_cancel to stop.
        /// </summary>
        byte WaitForChar(SerialStream serialStream, char ch)
        {
            byte b;
            byte[] buf = new byte[2];
            buf[1] = 0;
            WriteString("Waiting for receive ready signal from device.\n", false);
            if (OnStatus != null)
                OnStatus(this, new StatusEventArgs("Waiting for receive ready signal from device.", 9, false, ProgressBarStyle.Continuous));

            WriteString("From Device:\n", false);
            WriteString("<b>", false);

            try
            {
                while (true)
                {
                    if (m_cancel)
                    {
                        b = (byte)' ';
                        break;
                    }
                    try
                    {
                        // Each attempt waits 200 ms before reading, so the device is polled at
                        // that pace plus the read timeout.
                        Thread.Sleep(200);

                        b = (byte)serialStream.ReadByte();

                        // Only printable ASCII other than space (33 to 126) is echoed to the log.
                        // The method returns on the awaited character; on cancel or an outer
                        // exception it returns a space.
                        if ((32 < b) && (b < 127))
                        {
                            buf[0] = b;
                            string outStr = System.Text.Encoding.ASCII.GetString(buf);
                            WriteString(outStr, true);
                        }

                        if (b == (byte)ch)
                            break;
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                WriteString("Warning: Exception in WaitForChar: " + e.Message + "\n", false);
                b = (byte)' ';
            }

            WriteString("</b>", true);
            WriteString("\n", true);

            return b;
        }

        /// <summary>
        /// The converter calls this during its copies, so a cancel stops long transfers.
        /// </summary>
        bool converter_CheckCancelStatus()
        {
            return m_cancel;
        }

        string RequestVersionInfo(SerialStream serialStream)
        {
            WriteString("Requesting Version Information.\n", false);
            if (OnStatus != null)
                OnStatus(this, new StatusEventArgs("Requesting Version Information.", IconIndex, false, ProgressBarStyle.Continuous));

            System.Threading.Thread.Sleep(500);

            try
            {
                // One read clears a byte that may still be waiting from the prompt wait; a timeout
                // here is ignored.
                serialStream.ReadByte();
            }
            catch
            {
            }
            
            System.Threading.Thread.Sleep(500);
            Byte b = 0;
            int count = 0;
            const int MAXBUFF = 256;
            char[] tmpVer = new char[MAXBUFF];
            serialStream.Write("vers\n");
            // Read up to 256 characters or until the '$' prompt. A read timeout leaves b
            // unchanged, so a timeout after a stored character adds that character again.
            while ((b != '$') && (count < MAXBUFF))
            {
                if (m_cancel)
                    return "";

                try
                {
                    b = Convert.ToByte(serialStream.ReadByte());
                }
                catch
                {
                }
                
                if ((b != '$') && (b != 10) && (b != 13))
                {
                    tmpVer[count] = (char)b;
                    count++;
                }
            }

            // The array always holds 256 characters, so ver.Length is never 0 and the line is
            // always written; unused slots are NUL characters.
            string ver = new string(tmpVer);
            if (ver.Length > 0)
            {
                WriteString(String.Format("Version: {0}", ver), false);
                WriteString("\n", true);
            }

            b = 0;
            count = 0;
            // A fresh buffer is used for the extended version, so nothing from the first answer
            // carries over.
            tmpVer = new char[MAXBUFF];
            tmpVer[0] = (char)0;
            serialStream.Write("exvers\n");
            while ((b != '$') && (count < MAXBUFF))
            {
                if (m_cancel)
                    return "";

                try
                {
                    b = Convert.ToByte(serialStream.ReadByte());
                }
                catch
                {
                }
                
                if ((b != '$') && (b != 10) && (b != 13))
                {
                    tmpVer[count] = (char)b;
                    count++;
                }
            }

            string exver = new string(tmpVer);
            if (exver.Length > 0)
            {
                WriteString(String.Format("Extended Version: {0}", exver), false);
                WriteString("\n", true);
            }

            // The extended version is returned; the caller picks the intermediate loader by
            // looking for "101" in it.
            return exver;
        }

        void DumpMAC(SerialStream serialStream)
        {
        }

        void EraseFlash(SerialStream serialStream, Stream streamROM)
        {
            string eraseCmd;
            int eraseAddr;
            byte b;
            string result = "<b>";

            // The form's bar switches to a marquee for the length of the erase and is set back at
            // the end.
            if (m_frmPersist != null)
                m_frmPersist.updateProgress(1, 1, true, ProgressBarStyle.Marquee);

            // Nothing is erased on DataFlash or with NoErase, but the progress bar is still set
            // back to its normal style at the end of the method.
            if (m_eraseType != EraseType.NoErase && m_ft.StorageType != StorageType.DataFlash)
            {
                if (m_eraseType == EraseType.Erase3)  // a parallel flash erase
                {
                    // PREPARE DEVICE to receive ROM file. erase device

                    eraseAddr = 0x8000;
                    // The address is written as four hex digits, so 0x8000 becomes '8000'.
                    eraseCmd = "erase_pfall " + eraseAddr.ToString("X4");
                    eraseCmd += "\n";

                    WriteString("erase command = " + eraseCmd, false);
                    WriteString("Erasing parallel flash memory. This may take a while....\n", false);

                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Erasing parallel flash memory. This may take a while....", IconIndex, false, ProgressBarStyle.Continuous));

                    // A progress of -1 of -1 is reported before the single long erase.
                    if (OnProgress != null)
                        OnProgress(this, new ProgressEventArgs(-1, -1));

                    serialStream.Write(eraseCmd);
                    Thread.Sleep(1000);
                    WriteString("From Device:\n", false);
                    WriteString("<b>", true);
                    b = 0;

                    // Lines are logged as each LF arrives. The loop ends on '$', sends a newline
                    // after every read attempt, and has no limit other than cancel.
                    while (true)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel)
                        {
                            return;
                        }

                        try
                        {
                            b = Convert.ToByte(serialStream.ReadByte());

                            if (b == '\n')
                            {
                                result += "\n";
                                WriteString(result, false);
                                result = "";
                            }
                            else
                            {
                                result += Convert.ToChar(b).ToString();
                            }

                        }
                        catch { }

                        // On a timeout b keeps the last byte read, so this check sees the previous
                        // character again.
                        if (b == '$')
                        {
                            WriteString(result + "\n</b>", false);
                            break;
                        }

                        try
                        {
                            serialStream.Write("\n");
                        }
                        catch
                        {
                        }
                    }

                    Thread.Sleep(1000);
                    WriteString("Erase complete.\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Erase complete.", IconIndex, false, ProgressBarStyle.Continuous));
                }
                else if (m_eraseType == EraseType.Erase4)  
                {
                    //EVO erase
                    if (m_ft.RecoverType == RecoverType.EvolutionRom || m_ft.RecoverType == RecoverType.USBRom)
                    {

                        if (m_ft.ID == "Y1")
                        {
                            // For Y1 the "affirm off" command is sent before "flash clean"; if it
                            // reports a failure or is cancelled, nothing is erased and
                            // m_anErrorOccurred is set only in the failure case.
                            if (!sendAffirmOff(serialStream))
                            {
                                return;
                            }
                        }

                        // EvolutionRom and USBRom use 'flash clean', Y1 only after 'affirm off'
                        // succeeded. All other recover types use 'wipeflash'.
                        eraseCmd = "flash clean";
                    }
                    else
                    {
                        eraseCmd = "wipeflash";
                    }

                    // Erase4 commands end with CR, while the erase_pfall and erase_pfsec commands
                    // end with LF.
                    eraseCmd += "\r";


                    WriteString("erase command = " + eraseCmd, false);
                    WriteString("Erasing parallel flash memory. This may take a while....\n", false);

                    if (OnStatus != null)
                    {
                        OnStatus(this, new StatusEventArgs("Erasing parallel flash memory. This may take a while....", IconIndex, false, ProgressBarStyle.Continuous));
                    }


                    serialStream.Write(eraseCmd);
                    Thread.Sleep(1000);
                    WriteString("From Device:\n", false);
                    WriteString("<b>", true);
                    b = 0;
                    bool failed = false;

                    // Waits for m_bracket with no limit, apart from cancel and a FAILURE line.
                    do
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (m_cancel)
                        {
                            return;
                        }

                        try
                        {
                            b = Convert.ToByte(serialStream.ReadByte());
                            if (b == '\n')
                            {
                                result += "\n";
                                WriteString(result, false);
                                // A line that contains "FAILURE" sets m_anErrorOccurred, and Run
                                // checks that flag right after EraseFlash returns and stops
                                // recovery.
                                if (result.Contains("FAILURE"))
                                {
                                    WriteString("</b>" + "\nA Falure has occurred while erasing the flash.\nAborting the serial recovery session.\n", false);
                                    m_anErrorOccurred = true;
                                    failed = true;
                                    break;
                                }
                                result = "";
                            }
                            else
                            {
                                result += Convert.ToChar(b).ToString();
                            }

                        }
                        catch
                        {
                        }

                    } while (b != m_bracket);

                    // After a failure the line was already written, so only a finish without
                    // failure writes the remainder and the closing marker.
                    if (!failed)
                        WriteString(result + "\n</b>", false);

                    Thread.Sleep(1000);
                    WriteString("Erase complete.\n", false);
                    if (OnStatus != null)
                        OnStatus(this, new StatusEventArgs("Erase complete.", IconIndex, false, ProgressBarStyle.Continuous));

                }
                else if (m_loadType != LoadType.Type4)
                {
                    // MANUAL erase		
                    int count = (int)(streamROM.Length / 65536);	// 64k chunks
                    // Example: a 1,000,000-byte file is 15 full 64 KB pages plus a remainder, so
                    // count becomes 16, and Math.Max keeps 16. A 200,000-byte file gives 4, which
                    // is raised to 12.
                    if ((streamROM.Length % 65536) != 0)
                        count++;

                    count = Math.Max(count, 12);

                    WriteString(String.Format("File Length: {0}\n", streamROM.Length), false);
                    WriteString(String.Format("Number of Pages To Erase: {0}\n", count), false);
                    // With count 16 the bar total starts at 16 / 10 = 1 and is raised to 2 below,
                    // because 16 % 10 is 6.
                    int maxP = 10;
                    int maxRecoveryCount = count / maxP;

                    if (maxRecoveryCount == 0)
                        maxRecoveryCount = 1;

                    // This rounds the progress total up; with count 12, 12/10 is 1, and 12 % 10 is
                    // not 0, so the total becomes 2, which matches the two groups.
                    if ((count % maxP) != 0)
                        maxRecoveryCount++;


                    int recoverCount = 1;
                    eraseAddr = 0x8000;
                    // Pages are erased in groups of up to 10 per erase_pfsec command. Each sector
                    // address goes up by 0x100 from 0x8000, so 12 pages are sent as one command of
                    // 10 addresses and one of 2.
                    for (int n = 0; n < count; n += maxP)
                    {
                        //Update progress window
                        if (OnProgress != null)
                            OnProgress(this, new ProgressEventArgs(recoverCount++, maxRecoveryCount));

                        eraseCmd = "erase_pfsec";

                        // For count 16: n = 0 gives max 10, and 10 % 10 = 0 turns back into 10
                        // addresses, 8000 to 8900. n = 10 gives 16 % 10 = 6 addresses, 8A00 to
                        // 8F00.
                        int max = n + maxP;

                        if (max > count)
                            max = count;

                        // The modulo leaves the size of the last, partial group; a remainder of 0
                        // means a full group of 10.
                        max %= maxP;

                        if (max == 0)
                            max = 10;

                        for (int i = 0; i < max; i++)
                        {
                            eraseCmd += " " + eraseAddr.ToString("X4");
                            eraseAddr += 0x100;
                        }
                        eraseCmd += "\n";


                        WriteString("erase command = " + eraseCmd, false);
                        WriteString("Erasing parallel flash memory. This may take a while....\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs("Erasing parallel flash memory. This may take a while....", IconIndex, false, ProgressBarStyle.Continuous));


                        serialStream.Write(eraseCmd);
                        // Each group command gets 3 s before its reply is read, and 3 s more after
                        // the '$' prompt.
                        Thread.Sleep(3000);
                        WriteString("From Device:\n", false);
                        WriteString("<b>", true);
                        b = 0;
                        while (true)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (m_cancel)
                            {
                                return;
                            }

                            try
                            {
                                b = Convert.ToByte(serialStream.ReadByte());

                                if (b == '\n')
                                {
                                    result += "\n";
                                    WriteString(result, false);
                                    result = "";
                                }
                                else
                                {
                                    result += Convert.ToChar(b).ToString();
                                }

                            }
                            catch
                            {
                            }
                            
                            if (b == '$')
                            {
                                WriteString(result + "\n</b>", false);
                                break;
                            }

                            try
                            {
                                serialStream.Write("\n");
                            }
                            catch
                            {
                            }
                        }

                        int sec = 3;
                        string waitMessage = "Erase complete, Waiting " + sec + " seconds before continuing";
                        WriteString(waitMessage + "\n", false);
                        if (OnStatus != null)
                            OnStatus(this, new StatusEventArgs(waitMessage, IconIndex, false, ProgressBarStyle.Continuous));
                        System.Threading.Thread.Sleep(sec * 1000);
                    }

                }

                //Finalize the Progress window
                if (OnProgress != null)
                    OnProgress(this, new ProgressEventArgs(1, 1));

                // The final 1 of 1 progress and this 1.5 s pause run only when the NoErase and
                // DataFlash test let the erase block run.
                System.Threading.Thread.Sleep(1500);
            }

            if (m_frmPersist != null)
                m_frmPersist.updateProgress(0, 1, false, ProgressBarStyle.Continuous);

        }

        private bool sendAffirmOff(SerialStream serialStream)
        {
            bool success = false;
            byte b;
            string result = "<b>";

            WriteString("Sending 'affirm off' command\n", false);

            // The command ends with CR, like the Erase4 erase command that follows it.
            serialStream.Write("affirm off\r");
            Thread.Sleep(200);
            WriteString("From Device:\n", false);
            WriteString("<b>", false);


            b = 0;
            do
            {
                System.Windows.Forms.Application.DoEvents();
                if (m_cancel)
                {
                    return success;
                }

                try
                {
                    b = Convert.ToByte(serialStream.ReadByte());
                    if (b == '\n')
                    {
                        result += "\n";
                        WriteString(result, false);
                        // Each completed line is checked for 'fail' in any case. A match sets
                        // m_anErrorOccurred and returns false at once.
                        if (result.ToLower().Contains("fail"))
                        {
                            WriteString("</b>" + "\nA Failure has occurred after sending 'affirm off' command.\nAborting the serial recovery session.\n", false);
                            m_anErrorOccurred = true;
                            return success;
                        }
                        result = "";
                    }
                    else
                    {
                        result += Convert.ToChar(b).ToString();
                    }

                }
                catch
                {
                }

            } while (b != m_bracket);

            // Reaching this point means m_bracket arrived with no 'fail' line, which is the only
            // case that returns true.
            WriteString(result + "\n</b>", false);

            success = true;
            return success;
        }
        #endregion
    }
}
