/*
 * Extends the XPort device with a CPU performance setting held in the third configuration record.
 * LoadConfiguration3 lets the base class read its part of the stream first, then reads 4 bytes,
 * one byte whose top bit is the CPU mode, and 9 more bytes. SaveConfiguration3 writes the same
 * fields in the same order, so the two methods must change together. Setting CpuPerformance marks
 * that record as modified. XPort485Device makes IsPropertyVisible return true for RS485_TXEN and
 * defers to the base for everything else.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using Lormerio.Platforms;
using Lormerio.Platforms.CobOS;

namespace Lormerio.Platforms.CobOS.XPort
{
	/// <summary>
	/// XPort ether device product class.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class XPortExDevice : XPortDevice
	{
		/// <summary>
		/// Bytes read before the CPU byte, kept so SaveConfiguration3 can write them back.
		/// </summary>
		private byte[] m_rec3_112_115;
		private CPUPerformance m_cpuPerformance;
		private byte[] m_rec3_117_125;

		/// <summary>
		/// Constructs a new device object.
		/// </summary>
		/// <param name="ipaddr">The IP address of the device unit.</param>
		/// <param name="initdata">The data collected from the device unit discovery process.</param>
		public XPortExDevice(IPAddress ipaddr, byte[] initdata, DeviceFinder finder) : base(ipaddr, initdata, finder)
		{
			m_cpuPerformance = CPUPerformance.Standard;
			m_modified3 = false;

			m_rec3_112_115 = new byte[4];
			m_rec3_117_125 = new byte[9];
			m_920BaudAvailable = true;
		}

		/// <summary>
		/// The CPU performance mode of the unit.
		/// </summary>
		[Category("5. XPort")]
		[Description("CPU Performance Mode.")]
		[DefaultValue(CPUPerformance.Standard)]
		public CPUPerformance CpuPerformance
		{
			get { return m_cpuPerformance; }
			set
			{
				m_cpuPerformance = value;
				m_modified3 = true; 
			}
		}
		public override void LoadConfiguration3(Stream stream)
		{
			base.LoadConfiguration3(stream);

			BinaryReader br = new BinaryReader(stream);
			br.Read(m_rec3_112_115, 0, 4);
			// Only bit 7 is kept, so a byte of 0x80 gives High and 0x7F gives Standard.
			m_cpuPerformance = (CPUPerformance)((br.ReadByte() >> 7) & 1);
			br.Read(m_rec3_117_125, 0, 9);
		}
		public override void SaveConfiguration3(Stream stream)
		{
			base.SaveConfiguration3(stream);

			BinaryWriter bw = new BinaryWriter(stream);
			// The mode goes into bit 7 and the other bits are written as zero, so High gives 0x80.
			byte cpu = (byte) ((byte)m_cpuPerformance << 7);
			bw.Write(m_rec3_112_115, 0, 4);
			bw.Write(cpu);
			bw.Write(m_rec3_117_125, 0, 9);
		}
	}

	[Serializable]
	[ComVisible(false)]
	public class XPort485Device : XPortExDevice
	{
		public XPort485Device(IPAddress ipaddr, byte[] initdata, DeviceFinder finder) : base(ipaddr, initdata, finder)
		{
		}

		public override bool IsPropertyVisible(PropertyDescriptor pd)
		{
			if (pd.Name == "RS485_TXEN")
				return true;

			return base.IsPropertyVisible(pd);
		}
	}
}
