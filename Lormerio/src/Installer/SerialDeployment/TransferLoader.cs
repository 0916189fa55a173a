/*
 * Sends a loader file over the serial stream, reporting status text and copy progress, then waits
 * for the device to send 0x24. The file is looked for first in the application base directory and,
 * if it is missing there, three levels up in an xnetlib folder. Cancelling takes effect only
 * during the wait.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Lormerio.Platforms;
using Lormerio.IO;

namespace Lormerio.Installer.SerialDeployment
{
    class TransferLoader : Task
    {
        SerialStream m_serial;

        public override event StatusEventHandler OnStatus;
        public override event ProgressEventHandler OnProgress;

        public override string ToString()
        {
            return "Transfer Loader";
        }

        public TransferLoader(SerialStream target)
        {
            this.m_serial = target;

        }

        public override void Run()
        {
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            if (this.OnStatus != null)
                this.OnStatus(this, new StatusEventArgs("Transferring Loader", 2, true, ProgressBarStyle.Continuous));

            // open file
            string loaderfilename = "dstloadrx.sdb";

            //for debug
            string fullfile = path + loaderfilename;

            if (!System.IO.File.Exists(fullfile))
            {
                fullfile = path + @"..\..\..\xnetlib\" + loaderfilename;
            }

            Stream file = new FileStream(fullfile, FileMode.Open, FileAccess.Read);




            // send the file
            StreamConverter streamer = new StreamConverter();
            // Copy progress goes to this task's own OnProgress subscribers.
            streamer.Progress += new ProgressEventHandler(this.OnProgress);
            try
            {
                streamer.Copy(m_serial, file);
            }
            finally
            {
                // Closing in finally releases the file handle even when the copy throws.
                file.Close();
            }

            // wait for boot loader to be ready
            if (this.OnStatus != null)
                this.OnStatus(this, new StatusEventArgs("Waiting for device command prompt", 2, false, ProgressBarStyle.Continuous));

            Thread.Sleep(100);
            byte c = 0;
            // Read errors such as timeouts are swallowed and leave c unchanged, so reading
            // continues until 0x24 arrives. Setting m_cancel makes Run return without an error.
            while (c != 0x24)
            {
                if (this.m_cancel)
                    return;

                try
                {
                    c = (byte)this.m_serial.ReadByte();
                }
                catch
                {
                }

            }

        }
    }
}
