/*
 * Sends "!DL\n" over the serial stream repeatedly until the device replies with 'G'. Progress
 * flips between 0 and 100 on each try as a pulse, and a cancel ends the loop early.
 */
using Lormerio.Platforms;
using Lormerio.IO;
using Lormerio.Common;
using System.Windows.Forms;

namespace Lormerio.Installer.SerialDeployment
{
	class Connect : Task
	{
		private SerialStream m_serial;

		public Connect(SerialStream serial)
		{
			m_serial = serial;
		}

		public override event StatusEventHandler OnStatus;
		public override event ProgressEventHandler OnProgress;

		public override string ToString()
		{
			return "Establish Connection";
		}

		public override void Run()
		{
			if (OnStatus != null) OnStatus(this, new StatusEventArgs("Waiting for the device to be reset or powered on...", 3, false, ProgressBarStyle.Continuous));

			byte ack = 0;
			bool full=false;

			while (ack != 'G')
			{
				if (m_cancel)
					return;

				if (OnProgress!=null) 
				{
					full = !full;
					if (full)
						OnProgress(this, new ProgressEventArgs(100,100));
					else
						OnProgress(this, new ProgressEventArgs(0,100));
				}

				m_serial.WriteString("!DL\n");
				
				try 
				{
					// Read failures are ignored, so a missing reply just leads to another request
					// on the next pass.
					ack = (byte)m_serial.ReadByte();
				} 
				catch {}
			}
		}// Run
	}// class Connect
}
