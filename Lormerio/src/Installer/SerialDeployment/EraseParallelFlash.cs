using Lormerio.Platforms;
using Lormerio.IO;

namespace Lormerio.Installer.SerialDeployment
{
    class EraseParallelFlash : Task
    {
        SerialStream m_serial;

        public override event ProgressEventHandler OnProgress;

        public override string ToString()
        {
            return "Erase Firmware";
        }

        public EraseParallelFlash(SerialStream target)
        {
            this.m_serial = target;
        }

        public override void Run()
        {
            if (this.OnProgress != null)
                this.OnProgress(this, new ProgressEventArgs(0, 16));

            this.m_serial.WriteString("erase_pfall 8000\n");

            byte c = 0;
            int n = 0;
            // Reads at most 20 bytes and stops early on 0x24 or 'E'. A failed read still counts
            // toward the limit. Only 0x24 means the erase succeeded; 'E' or the limit throws.
            while (c != 0x24 && n < 20)
            {
                try
                {
                    n++;

                    if (this.OnProgress != null)
                        this.OnProgress(this, new ProgressEventArgs(n, 16));

                    c = (byte)this.m_serial.ReadByte();
                }
                catch
                {
                }

                if (c == 'E')
                    break;
            }

            if (c != 0x24)
                throw new System.Exception("Erasing the firmware failed.");

        }
    }
}
