// Stand-in for the third-party SynapticEffect TreeListView control (a tree with a name column and
// a value column), built on TreeView: each node shows "name: value". Holds only the members
// DeviceInstaller calls.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SynapticEffect.Forms
{
	/// <summary>
	/// With LabelEdit on, a node's value column is edited in place: the edit box starts with the
	/// value, and the new value comes to AfterLabelEdit handlers as the label and then stands in
	/// SubItems[0] (the name column is kept).
	/// </summary>
	public class TreeListView : TreeView
	{
		protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
		{
			base.OnBeforeLabelEdit(e);
			TreeListNode node = e.Node as TreeListNode;
			if (e.CancelEdit || node == null || node.SubItems.Count == 0)
				return;
			// The tree's edit box is its TextBox child, filled with the whole node text.
			foreach (TextBox box in Controls.OfType<TextBox>())
			{
				box.Text = node.SubItems[0].Text;
				box.SelectAll();
			}
		}

		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			base.OnAfterLabelEdit(e);
			TreeListNode node = e.Node as TreeListNode;
			if (node == null || node.SubItems.Count == 0)
				return;
			if (!e.CancelEdit && e.Label != null)
				node.SubItems[0].Text = e.Label;
			e.CancelEdit = true;
		}
	}

	public class TreeListNode : TreeNode
	{
		private string m_text = "";

		public TreeListNode()
		{
			SubItems = new SubItemCollection(this);
		}

		public TreeListNode(string text, string value) : this()
		{
			Text = text;
			SubItems.Add(value);
		}

		/// <summary>The name column.</summary>
		public new string Text
		{
			get { return m_text; }
			set { m_text = value ?? ""; UpdateText(); }
		}

		/// <summary>The value columns; [0] is the value column.</summary>
		public SubItemCollection SubItems { get; private set; }

		internal void UpdateText()
		{
			base.Text = SubItems.Count == 0 || SubItems[0].Text.Length == 0 ? m_text : m_text + ": " + SubItems[0].Text;
		}

		public class SubItem
		{
			private readonly TreeListNode m_owner;
			private string m_text = "";

			internal SubItem(TreeListNode owner)
			{
				m_owner = owner;
			}

			public string Text
			{
				get { return m_text; }
				set { m_text = value ?? ""; m_owner.UpdateText(); }
			}
		}

		public class SubItemCollection
		{
			private readonly TreeListNode m_owner;
			private readonly List<SubItem> m_items = new List<SubItem>();

			internal SubItemCollection(TreeListNode owner)
			{
				m_owner = owner;
			}

			public int Count
			{
				get { return m_items.Count; }
			}

			public SubItem this[int index]
			{
				get { return m_items[index]; }
			}

			public SubItem Add(string text)
			{
				var item = new SubItem(m_owner);
				m_items.Add(item);
				item.Text = text;
				return item;
			}
		}
	}
}
