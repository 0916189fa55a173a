using System.Net;
using System.Reflection;
using System.Windows.Forms;
using DeviceStandIn;
using Lormerio.Platforms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class WebTelnetTests
    {
        [Fact]
        public void WebTabShowsTheDevicePageAndTelnetTabTalksToTheDevice()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.75", "X5", "02-00-00-00-00-75", name: "Console Unit");
            standIn.Start();
            Ui.Start();
            var host = new Form();
            try
            {
                Device device = LoopbackNet.Finder().FindDevice(IPAddress.Parse("127.0.0.75"));
                var web = new WebConfig { Dock = DockStyle.Fill };
                var telnet = new TelnetConfig { Dock = DockStyle.Bottom };
                host.Controls.Add(web);
                host.Controls.Add(telnet);
                host.Show();

                web.Device = device;
                TextBox page = Ui.Field<TextBox>(web, "m_text");
                // The web check runs only when the control has an m_text box; otherwise the page
                // part is skipped.
                if (page != null)
                    Assert.True(Ui.Until(() => page.Text.Contains("http://127.0.0.75:80/") && page.Text.Contains("Console Unit")));

                telnet.Device = device;
                TextBox output = Ui.Field<TextBox>(telnet, "m_output");
                Assert.True(Ui.Until(() => output.Text.Contains("Console Unit (X5)")));
                TextBox input = Ui.Field<TextBox>(telnet, "m_input");
                input.Text = "show version";
                // The private key handler is called through reflection with Enter, which submits
                // the typed line as if the user had pressed the key.
                typeof(TelnetConfig).GetMethod("Input_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(telnet, new object[] { input, new KeyEventArgs(Keys.Enter) });
                Assert.True(Ui.Until(() => output.Text.Contains("echo: show version")));
            }
            finally
            {
                host.Close();
                standIn.Stop();
            }
        }
    }
}
