using System.Net;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;

namespace DeviceInstaller.Tests
{
    /// <summary>
    /// Points the library at this machine as a run of the program does: the loopback adapter and the
    /// loopback broadcast address, with the diagnostics form registered for the finder.
    /// </summary>
    static class LoopbackNet
    {
        public static DeviceFinder Finder()
        {
            XToolResource.AdapterAddress = "127.0.0.1";
            XToolResource.BroadcastAddress = IPAddress.Parse("127.255.255.255");
            if (Mediator.GetForm("FormDiag") == null)
                Mediator.Add("FormDiag", new FormDiag());
            return new DeviceFinder(false);
        }
    }
}
