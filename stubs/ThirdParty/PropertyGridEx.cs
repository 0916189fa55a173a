// Stand-in for the third-party PropertyGridEx control (a PropertyGrid that lists a collection of
// CustomProperty rows). Holds only the members DeviceInstaller calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace PropertyGridEx
{
	public class PropertyGridEx : PropertyGrid
	{
		private bool m_showCustomProperties;
		private readonly List<CustomProperty> m_item = new List<CustomProperty>();
		private Label m_docCommentTitle;
		private Label m_docCommentDescription;
		private ToolStrip m_toolStrip;
		// Buttons the program puts on the toolbar; Mono's grid clears its toolbar when the selected
		// object changes, so they are put back then.
		private readonly List<ToolStripItem> m_addedItems = new List<ToolStripItem>();

		public PropertyGridEx()
		{
			// The grid's own doc-comment labels, found by type: the first Label field is the title,
			// the second the description (in the grid itself or one of its child controls).
			var labels = new List<Label>();
			FindLabels(this, labels);
			foreach (Control c in Controls)
			{
				FindLabels(c, labels);
				if (m_toolStrip == null)
					m_toolStrip = c as ToolStrip;
			}
			m_docCommentTitle = labels.Count > 1 ? labels[0] : new Label();
			m_docCommentDescription = labels.Count > 1 ? labels[1] : new Label();
			if (m_toolStrip == null)
			{
				m_toolStrip = new ToolStrip();
				Controls.Add(m_toolStrip);
			}
			// Callers lay the toolbar out by hand (Dock None) as on .NET; Mono's grid view would then
			// cover it, so it stays docked at the top.
			m_toolStrip.DockChanged += (sender, e) =>
			{
				if (m_toolStrip.Dock == DockStyle.None)
					m_toolStrip.Dock = DockStyle.Top;
			};
			int own = m_toolStrip.Items.Count;
			m_toolStrip.ItemAdded += (sender, e) =>
			{
				if (own == 0 && !m_addedItems.Contains(e.Item))
					m_addedItems.Add(e.Item);
			};
			own = 0;
		}

		protected override void OnSelectedObjectsChanged(EventArgs e)
		{
			base.OnSelectedObjectsChanged(e);
			foreach (ToolStripItem item in m_addedItems)
				if (!m_toolStrip.Items.Contains(item))
					m_toolStrip.Items.Add(item);
		}

		private static void FindLabels(object owner, List<Label> labels)
		{
			for (Type t = owner.GetType(); t != null && t != typeof(Control); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (typeof(Label).IsAssignableFrom(f.FieldType) && f.GetValue(owner) is Label l)
						labels.Add(l);
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<CustomProperty> Item
		{
			get { return m_item; }
		}

		/// <summary>When true the grid shows the Item rows as its properties.</summary>
		public bool ShowCustomProperties
		{
			get { return m_showCustomProperties; }
			set
			{
				m_showCustomProperties = value;
				SelectedObject = value ? new CustomPropertyHolder(m_item) : null;
			}
		}

		public override void Refresh()
		{
			// Re-reads the Item rows (added or renamed since the last look).
			if (m_showCustomProperties)
				SelectedObject = new CustomPropertyHolder(m_item);
			base.Refresh();
		}

		[Browsable(false)]
		public Label DocCommentTitle
		{
			get { return m_docCommentTitle; }
		}

		[Browsable(false)]
		public Label DocCommentDescription
		{
			get { return m_docCommentDescription; }
		}

		[Browsable(false)]
		public Image DocCommentImage { get; set; }

		[Browsable(false)]
		public ToolStrip ToolStrip
		{
			get { return m_toolStrip; }
		}
	}

	/// <summary>
	/// One row of a PropertyGridEx.
	/// </summary>
	public class CustomProperty
	{
		public CustomProperty(string name, object value, bool isReadOnly, string category, string description, bool visible)
		{
			Name = name;
			Value = value;
			IsReadOnly = isReadOnly;
			Category = category;
			Description = description;
			Visible = visible;
		}

		public string Name { get; set; }
		public object Value { get; set; }
		public bool IsReadOnly { get; set; }
		public string Category { get; set; }
		public string Description { get; set; }
		public bool Visible { get; set; }
	}

	/// <summary>
	/// The object the grid is given: it describes itself as the visible rows of the list.
	/// </summary>
	internal class CustomPropertyHolder : CustomTypeDescriptor
	{
		private readonly List<CustomProperty> m_item;

		public CustomPropertyHolder(List<CustomProperty> item)
		{
			m_item = item;
		}

		public override PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(null);
		}

		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			var list = new List<PropertyDescriptor>();
			for (int i = 0; i < m_item.Count; i++)
				if (m_item[i].Visible)
					list.Add(new CustomPropertyDescriptor(m_item[i], i));
			return new PropertyDescriptorCollection(list.ToArray());
		}

		public override object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
	}

	internal class CustomPropertyDescriptor : PropertyDescriptor
	{
		private readonly CustomProperty m_cp;

		// Rows may share a name in different categories, so the descriptor name carries the index.
		public CustomPropertyDescriptor(CustomProperty cp, int index)
			: base(cp.Name + "#" + index, new Attribute[] { new CategoryAttribute(cp.Category), new DescriptionAttribute(cp.Description ?? ""),
				new ReadOnlyAttribute(cp.IsReadOnly) })
		{
			m_cp = cp;
		}

		public override string DisplayName
		{
			get { return m_cp.Name; }
		}

		public override Type ComponentType
		{
			get { return typeof(CustomPropertyHolder); }
		}

		public override bool IsReadOnly
		{
			get { return m_cp.IsReadOnly; }
		}

		public override Type PropertyType
		{
			get { return m_cp.Value == null ? typeof(string) : m_cp.Value.GetType(); }
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override object GetValue(object component)
		{
			return m_cp.Value;
		}

		public override void ResetValue(object component)
		{}

		public override void SetValue(object component, object value)
		{
			m_cp.Value = value;
			OnValueChanged(component, EventArgs.Empty);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
