/*
 * Ends a serial deployment by closing the serial stream; nothing is written to the device first.
 */
using Lormerio.Platforms;
using Lormerio.IO;

namespace Lormerio.Installer.SerialDeployment
{
    class Reboot : Task
    {
        SerialStream m_serial;

        public override string ToString()
        {
            return "Reboot";
        }

        public Reboot(SerialStream target)
        {
            this.m_serial = target;
        }

        public override void Run()
        {
            // close the port
            this.m_serial.Close();
        }
    }
}
