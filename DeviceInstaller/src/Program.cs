using System;
using System.Resources;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;

namespace DeviceInstaller
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			EvletixResource.ResourceManager = new ResourceManager("DeviceInstaller.Strings", typeof(Program).Assembly);
			// DeviceFinder writes its diagnostics to this form (only while it is shown).
			Mediator.Add("FormDiag", new FormDiag());
			Application.Run(new Form1());
		}
	}
}
