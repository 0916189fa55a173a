/*
 * Typed list of DeviceImportItem entries built on CollectionBase and read by index, plus a
 * DisplayWarnings flag that starts as true.
 */
using System;

namespace Lormerio.Platforms
{
	[Serializable()]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DeviceImportCollection : System.Collections.CollectionBase
	{
		public DeviceImportItem this[int index] 
		{
			get {return((DeviceImportItem) InnerList[index]);}
		}
		
		public void Add(DeviceImportItem item) 
		{InnerList.Add(item);}

		/// <summary>
		/// Warnings stay on unless a caller clears this.
		/// </summary>
		private bool m_displayWarnings = true;

		public bool DisplayWarnings
		{
			get
			{
				return m_displayWarnings;
			}
			set
			{
				m_displayWarnings = value;
			}
		}

	}
}
