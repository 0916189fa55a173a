/*
 * Writes the command dlbinpf, waits for the device to send 'C', sends the source stream with 1K
 * XMODEM, and then waits for 0x24. Both waits swallow read errors and return early once m_cancel
 * is set.
 */
using System;
using System.IO;
using Lormerio.Platforms;
using Lormerio.IO;

namespace Lormerio.Installer.SerialDeployment
{
    class TransferXMODEM : Task
    {
        SerialStream m_serial;
        Stream m_source;

        public override event ProgressEventHandler OnProgress;

        public override string ToString()
        {
            return "Transfer Firmware";
        }

        public TransferXMODEM(SerialStream target, Stream source)
        {
            this.m_serial = target;
            this.m_source = source;
        }

        public override void Run()
        {
            this.m_serial.WriteString("dlbinpf\n");

            byte c = 0;
            // 'C' is the byte an XMODEM-CRC receiver sends to request the transfer, so sending
            // starts only after the device asks for it.
            while (c != 'C')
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
            

            StreamConverter streamer = new StreamConverter();
            // Transfer progress is forwarded to this task's OnProgress subscribers.
            streamer.Progress += new ProgressEventHandler(this.OnProgress);
            // An exception from the transfer is passed on, so Run waits for 0x24 only after the
            // transfer completed.
            try
            {
            streamer.TransferXModem1K(m_serial, m_source);
            }
            catch(Exception)
            {
                throw;
            }

            c = 0;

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
