using System.Windows.Forms;

namespace DeviceInstaller
{
	using PropertyGridEx = global::PropertyGridEx.PropertyGridEx;
	using CustomProperty = global::PropertyGridEx.CustomProperty;

	/// <summary>
	/// A data source for ConfigRecords: fetches a device's records and lists them in the grid.
	/// </summary>
	public interface IPropertyGridData
	{
		object GetDevice();
		bool GetDataFromDevice();
		bool PopulatePropertyGrid(PropertyGridEx propertyGrid);
		void ShowData(UserControl owner);
	}

	public delegate void ProcessAddToPropertyGrid(CustomProperty cp, PropertyGridEx propertyGrid);

	/// <summary>
	/// For device types that have no setup or status records: the grid shows one notice row.
	/// </summary>
	public class UnSupportedPropertyGridData : IPropertyGridData
	{
		private Lormerio.Platforms.Device m_device;
		private bool m_statusRecords;

		public UnSupportedPropertyGridData(Lormerio.Platforms.Device device, bool statusRecords)
		{
			m_device = device;
			m_statusRecords = statusRecords;
		}

		public object GetDevice()
		{
			return m_device;
		}

		public bool GetDataFromDevice()
		{
			return true;
		}

		public bool PopulatePropertyGrid(PropertyGridEx propertyGrid)
		{
			propertyGrid.Item.Clear();
			propertyGrid.Item.Add(new CustomProperty("This device does not support " + (m_statusRecords ? "status" : "setup") + " records!", "", true, "Not Supported", "", true));
			return true;
		}

		public void ShowData(UserControl owner)
		{
			MessageBox.Show(owner, "This device has no raw data to show.");
		}
	}
}
