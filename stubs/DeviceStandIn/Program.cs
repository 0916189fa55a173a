// DeviceStandIn: a stand-in for serial-to-Ethernet device servers, not a device (see StandIn.cs).
// Usage: mono DeviceStandIn.exe ADDR=ID[/g][:NAME[:MAC[:VERSION]]] ...
//   ADDR     a loopback address 127.0.0.2 and up; ID two characters (X5, W1, A1, ...);
//   /g       the device is a Gordian one (UDP 43282 instead of 30718);
//   NAME     device name (default "StandIn ADDR"); MAC "XX-XX-XX-XX-XX-XX" (default 02-00-00-a1-a2-a3);
//   VERSION  "M.NN" (default 6.10). Empty fields take the default.
//   e.g. mono DeviceStandIn.exe 127.0.0.2=X5 127.0.0.3=W1:MyName 127.0.0.4=G1/g 127.0.0.5=A1::02-00-00-00-00-55:1.02
//   COMn     also answers firmware recovery for an XPort on serial port n (SerialRecoveryStandIn).
// Runs until killed (Ctrl-C).
using System;
using System.Threading;

namespace DeviceStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: DeviceStandIn.exe ADDR=ID[/g][:NAME[:MAC[:VERSION]]] ...");
				return 1;
			}
			StandIn standIn = new StandIn();
			foreach (string arg in args)
			{
				if (arg.StartsWith("COM"))
				{
					SerialRecoveryStandIn serial = new SerialRecoveryStandIn(int.Parse(arg.Substring(3)));
					serial.Start();
					Console.WriteLine("{0} on {1}", arg, serial.PortPath);
					continue;
				}
				int eq = arg.IndexOf('=');
				string[] f = arg.Substring(eq + 1).Split(':');
				string id = f[0];
				bool gordian = id.EndsWith("/g");
				if (gordian)
					id = id.Substring(0, id.Length - 2);
				standIn.Add(arg.Substring(0, eq), id, Field(f, 2), Field(f, 3), Field(f, 1), gordian);
			}
			standIn.Start();
			foreach (StandInDevice d in standIn.Devices)
				Console.WriteLine("{0} {1}{2} MAC {3} version {4} \"{5}\"", d.Address, d.ID, d.Gordian ? " (Gordian)" : "", d.MAC, d.Version, d.Name);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		static string Field(string[] f, int i)
		{
			return i < f.Length && f[i].Length > 0 ? f[i] : null;
		}
	}
}
