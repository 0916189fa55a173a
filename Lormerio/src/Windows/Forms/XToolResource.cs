using System;
using System.IO;
using System.Net;
using System.Threading;
using Lormerio.Common;

namespace Lormerio.Windows.Forms
{
	/// <summary>
	/// Settings shared by the program and the library, and the program's log file.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class XToolResource
	{
		private static object m_logLock = new object();
		private static Products m_products;

		public static string LogFile = "";
		/// <summary>Bytes; a log that grows past this is started again.</summary>
		public static int MaxLogFileSize = 1048576;
		public static bool LogUpgrade = false;
		public static bool LogSearch = false;
		public static string DocumentList = "";
		public static bool ShowDevicesImmediately = true;
		public static bool MarkAsUnreachable = false;
		public static bool Persist = false;
		public static bool HelpSupported = false;
		/// <summary>Comma list of product IDs to leave out of searches; "_UNK" means unknown ones.</summary>
		public static string ExcludedIds = "";
		public static bool AllowIPV6 = false;
		public static PibInformation PibInformation = new PibInformation();
		public static string PibCode = "0";
		/// <summary>Milliseconds.</summary>
		public static int FtpReadTimeout = 30000;
		public static int FtpWriteTimeout = 30000;
		/// <summary>Seconds to look for a rebooting device at its old address, then by broadcast.</summary>
		public static int UnicastWaitTime = 10;
		public static int BroadcastWaitTime = 10;
		/// <summary>
		/// The local address whose adapter the finder uses (its mask comes with it), loopback
		/// included; "" lets the finder choose among the machine's adapters.
		/// </summary>
		public static string AdapterAddress = "";
		/// <summary>Where searches and IP assignments are broadcast.</summary>
		public static IPAddress BroadcastAddress = IPAddress.Broadcast;

		public static Products Products
		{
			get
			{
				if (m_products == null)
				{
					m_products = new Products();
				}
				return m_products;
			}
		}

		/// <summary>
		/// Appends a line to LogFile when one is set; a failed write is ignored. With timestamp the
		/// line starts with the date and time.
		/// </summary>
		public static void WriteToLogFile(string text, bool timestamp = false)
		{
			if (LogFile == null || LogFile.Length == 0)
			{
				return;
			}
			lock (m_logLock)
			{
				try
				{
					if (MaxLogFileSize > 0 && File.Exists(LogFile) && new FileInfo(LogFile).Length > MaxLogFileSize)
					{
						File.Delete(LogFile);
					}
					if (timestamp)
					{
						text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text;
					}
					File.AppendAllText(LogFile, text + Environment.NewLine);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Gives the calling thread the culture the resource strings are read in.
		/// </summary>
		public static void SetThreadCulture()
		{
			if (EvletixResource.Culture != null)
			{
				Thread.CurrentThread.CurrentCulture = EvletixResource.Culture;
				Thread.CurrentThread.CurrentUICulture = EvletixResource.Culture;
			}
		}
	}
}
