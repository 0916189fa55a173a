using System;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lormerio.Platforms;

namespace DeviceInstaller
{
	/// <summary>
	/// The Web Configuration tab: the device's web server (http://address:WebPort/) in a WebBrowser.
	/// </summary>
	public class WebConfig : UserControl
	{
		private readonly SynchronizationContext m_ui = SynchronizationContext.Current;
		private WebBrowser m_browser = new WebBrowser();
		private TextBox m_text;
		private Device m_device;

		public WebConfig()
		{
			m_browser.Dock = DockStyle.Fill;
			// Mono's WebBrowser draws pages only with a browser engine (Gecko through libgluezilla);
			// without one it runs a null engine that draws nothing, so the page is shown as text.
			FieldInfo host = typeof(WebBrowserBase).GetField("webHost", BindingFlags.NonPublic | BindingFlags.Instance);
			if (host != null && host.GetValue(m_browser).GetType().Namespace == "Mono.NullBrowser")
			{
				m_browser.Dispose();
				m_browser = null;
				m_text = new TextBox();
				m_text.Multiline = true;
				m_text.ReadOnly = true;
				m_text.ScrollBars = ScrollBars.Vertical;
				m_text.Dock = DockStyle.Fill;
				Controls.Add(m_text);
			}
			else
			{
				Controls.Add(m_browser);
			}
		}

		/// <summary>
		/// Setting it navigates to the device's web server; it may be set from a worker thread.
		/// </summary>
		public Device Device
		{
			get { return m_device; }
			set
			{
				m_device = value;
				m_ui.Post(delegate { Navigate(value); }, null);
			}
		}

		private async void Navigate(Device device)
		{
			if (device == null)
			{
				return;
			}
			string url = "http://" + device.Address + ":" + device.WebPort + "/";
			if (m_browser != null)
			{
				m_browser.Navigate(url);
				return;
			}
			m_text.Text = "Navigating to " + url;
			string html;
			try
			{
				html = await new WebClient().DownloadStringTaskAsync(url);
			}
			catch (WebException ex)
			{
				html = ex.Message;
			}
			if (device == m_device)
			{
				m_text.Text = "Navigating to " + url + "\r\n\r\n" + html;
			}
		}
	}
}
