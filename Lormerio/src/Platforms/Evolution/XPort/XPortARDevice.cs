using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.Evolution.XPort
{
	/// <summary>
	/// An Evolution device. Its configuration and status are XML documents served over HTTP
	/// (http://address:WebPort/config.xml and /status.xml).
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class XPortARDevice : CobOS.Device
	{
		// the configuration XML as last read, posted back by SetConfigurationViaXML
		private byte[] m_configXml;

		public XPortARDevice(IPAddress ipaddr, byte[] initdata, DeviceFinder finder) : base(ipaddr, initdata, finder)
		{
		}

		public MemoryStream GetConfigXMLMemoryStream(bool throwOnError)
		{
			MemoryStream stream = HttpTransfer("config.xml", null, throwOnError);
			if (stream != null)
				m_configXml = stream.ToArray();
			return stream;
		}

		public MemoryStream GetStatusXMLMemoryStream(bool throwOnError)
		{
			return HttpTransfer("status.xml", null, throwOnError);
		}

		/// <summary>
		/// Posts the configuration XML last read back to the device.
		/// </summary>
		public void SetConfigurationViaXML(bool throwOnError)
		{
			if (m_configXml != null)
				HttpTransfer("config.xml", m_configXml, throwOnError);
		}

		/// <summary>
		/// GET (post == null) or POST of one file; returns the response body, or null on failure.
		/// </summary>
		private MemoryStream HttpTransfer(string file, byte[] post, bool throwOnError)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					if (UserName != null || Password != null)
						client.Credentials = new NetworkCredential(UserName, Password);
					string url = string.Format("http://{0}:{1}/{2}", Address, WebPort, file);
					if (post == null)
						return new MemoryStream(client.DownloadData(url));
					client.Headers[HttpRequestHeader.ContentType] = "text/xml";
					return new MemoryStream(client.UploadData(url, "POST", post));
				}
			}
			catch
			{
				if (throwOnError)
					throw;
				return null;
			}
		}
	}
}
