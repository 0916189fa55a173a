namespace Lormerio.Platforms
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class EvletixDocument
	{
		internal string m_hardwareAddress;
		internal string m_name;
		internal string m_group;
		internal string m_comment;

		public EvletixDocument(string hardwareAddress, string name, string group, string comment)
		{
			m_hardwareAddress = hardwareAddress;
			m_name = name;
			m_group = group;
			m_comment = comment;
		}

		public override string ToString()
		{
			return m_name;
		}

		/// <summary>
		/// Hashes the hardware address, the field Equals compares.
		/// </summary>
		public override int GetHashCode()
		{
			return (m_hardwareAddress == null) ? 0 : m_hardwareAddress.GetHashCode ();
		}

		/// <summary>
		/// This need to be overriden in order to compare docs by an individual field.
		/// </summary>
		/// <param name="otherObj"></param>
		/// <returns></returns>
		public override bool Equals(object otherObj)
		{
			EvletixDocument other = otherObj as EvletixDocument;
			return other != null && other.m_hardwareAddress == m_hardwareAddress;
		}

		public string HardwareAddress
		{
			get
			{
				return m_hardwareAddress;
			}
			set
			{
				m_hardwareAddress = value;
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public string Group
		{
			get
			{
				return m_group;
			}
			set
			{
				m_group = value;
			}
		}

		public string Comment
		{
			get
			{
				return m_comment;
			}
			set
			{
				m_comment = value;
			}
		}
	}
}
