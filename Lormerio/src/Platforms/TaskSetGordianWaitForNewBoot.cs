/*
 * Defines a task that marks a device busy as soon as it is created and, when run, hands that
 * device to its finder's WaitForNewBoot call, showing the given description as its text.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Lormerio.Platforms
{
    [ComVisible(false)]
    public class TaskSetGordianWaitForNewBoot : Task
    {
        string m_description;

        public TaskSetGordianWaitForNewBoot(Device device, string description)
        {
            m_description = description;
            m_device = device;
            m_device.OnlineStatus = OnlineStatus.Busy;
            // Subscribing in the constructor rather than in Run lets finder progress reach this
            // task from creation on.
            device.m_finder.Progress += new ProgressEventHandler(OnExternalProgress);
        }

        public override string ToString()
        {
            return m_description;
        }

        public override int IconIndex
        {
            get { return 5; }
        }

        public override void Run()
        {
            m_device.m_finder.WaitForNewBoot(m_device);
        }
    }
}
