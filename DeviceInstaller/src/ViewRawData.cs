using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace DeviceInstaller
{
	/// <summary>
	/// A dialog with read-only, fixed-width text: the raw data behind the Setup/Status Records grid.
	/// </summary>
	public class ViewRawDataForm : Form
	{
		protected TextBox textBoxRawData = new TextBox();

		public ViewRawDataForm(string text)
		{
			textBoxRawData.Multiline = true;
			textBoxRawData.ReadOnly = true;
			textBoxRawData.WordWrap = false;
			textBoxRawData.ScrollBars = ScrollBars.Both;
			textBoxRawData.Font = new Font(FontFamily.GenericMonospace, 9F);
			textBoxRawData.Dock = DockStyle.Fill;
			textBoxRawData.Text = text;
			Controls.Add(textBoxRawData);
			Text = "View Raw Data";
			Size = new Size(700, 500);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
		}
	}

	/// <summary>
	/// The config or status XML as fetched from the device.
	/// </summary>
	public class ARDeviceViewRawData : ViewRawDataForm
	{
		public ARDeviceViewRawData(XmlDocument doc)
			: base(GetXmlText(doc))
		{}

		private static string GetXmlText(XmlDocument doc)
		{
			if (doc.DocumentElement == null)
				return "";
			StringBuilder sb = new StringBuilder();
			using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, NewLineChars = Environment.NewLine }))
			{
				doc.Save(w);
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// The CobOS records as read: per record a hex dump, 16 bytes a line with their offset and
	/// characters. Command 0xFF with no data stands for "status records not supported".
	/// </summary>
	public class CobosViewRawData : ViewRawDataForm
	{
		public CobosViewRawData(List<Tuple<byte, byte[]>> cobosData)
			: base(GetHexText(cobosData))
		{}

		private static string GetHexText(List<Tuple<byte, byte[]>> cobosData)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Tuple<byte, byte[]> record in cobosData)
			{
				byte[] buf = record.Item2;
				if (buf == null)
				{
					sb.AppendLine("This device does not support status records!");
					continue;
				}
				sb.AppendFormat("Record 0x{0:X2} ({1} bytes){2}", record.Item1, buf.Length, Environment.NewLine);
				for (int i = 0; i < buf.Length; i += 16)
				{
					StringBuilder chars = new StringBuilder();
					sb.AppendFormat("{0:X4}: ", i);
					for (int j = i; j < i + 16; j++)
					{
						sb.Append(j < buf.Length ? buf[j].ToString("X2") + " " : "   ");
						if (j < buf.Length)
							chars.Append(buf[j] >= 0x20 && buf[j] < 0x7f ? (char)buf[j] : '.');
					}
					sb.AppendLine(" " + chars);
				}
				sb.AppendLine();
			}
			return sb.ToString();
		}
	}
}
