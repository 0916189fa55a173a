using System;
using System.ComponentModel;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Wraps a property of a GlobalizedObject so the grid can show it read-only when the object
	/// disables it. device is the owning device, or null; it is not needed here.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CustomPropertyDescriptor : PropertyDescriptor
	{
		private PropertyDescriptor m_pd;
		public bool m_IsWiPort;
		public bool m_readonly;

		public CustomPropertyDescriptor(PropertyDescriptor pd, Device device) : base(pd)
		{
			m_pd = pd;
		}

		public override Type ComponentType
		{
			get { return m_pd.ComponentType; }
		}

		public override bool IsReadOnly
		{
			get { return m_readonly || m_pd.IsReadOnly; }
		}

		public override Type PropertyType
		{
			get { return m_pd.PropertyType; }
		}

		public override bool CanResetValue(object component)
		{
			return !IsReadOnly && m_pd.CanResetValue(component);
		}

		public override object GetValue(object component)
		{
			return m_pd.GetValue(component);
		}

		public override void ResetValue(object component)
		{
			m_pd.ResetValue(component);
		}

		public override void SetValue(object component, object value)
		{
			m_pd.SetValue(component, value);
			OnValueChanged(component, EventArgs.Empty);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return m_pd.ShouldSerializeValue(component);
		}
	}
}
