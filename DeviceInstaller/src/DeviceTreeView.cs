using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Lormerio.Platforms;

namespace DeviceInstaller
{
	/// <summary>
	/// A tree node that holds one device; its text and colour follow the device.
	/// </summary>
	public class DeviceTreeNode : TreeNode
	{
		private Device m_device;

		public DeviceTreeNode(Device device)
		{
			Device = device;
		}

		public Device Device
		{
			get { return m_device; }
			set
			{
				m_device = value;
				if (m_device == null)
				{
					return;
				}
				string name = string.IsNullOrEmpty(m_device.Name) ? m_device.FirmwareType.Name : m_device.Name;
				Text = string.Format("{0} ({1})", name, m_device.Address);
				// Image indexes of the tree's image list: 2 online, 3 offline, 4 other states.
				ImageIndex = SelectedImageIndex = m_device.OnlineStatus == OnlineStatus.Online ? 2 : m_device.OnlineStatus == OnlineStatus.Offline ? 3 : 4;
				ForeColor = m_device.OnlineStatus == OnlineStatus.Offline ? Color.Gray :
					(m_device.OnlineStatus == OnlineStatus.Unreachable || m_device.OnlineStatus == OnlineStatus.Reachable) ? Color.Red : Color.Empty;
			}
		}
	}

	/// <summary>
	/// The device tree: a root node, a node per device family (FirmwareType.Category) and the
	/// family's devices under it.
	/// </summary>
	public class DeviceTreeView : UserControl
	{
		/// <summary>
		/// Raised with the selected TreeNode as sender.
		/// </summary>
		public event EventHandler DeviceTreeAfterSelect;
		public event EventHandler DeviceTreeDoubleClick;
		public event EventHandler RefreshDevice;

		private TreeView m_tree;
		private TreeNode m_root;

		public DeviceTreeView()
		{
			ImageList images = new ImageList();
			images.Images.Add(Graphics.connect);
			images.Images.Add(Graphics.device);
			images.Images.Add(Graphics.online);
			images.Images.Add(Graphics.offline);
			images.Images.Add(Graphics.warning);

			m_tree = new TreeView();
			m_tree.Dock = DockStyle.Fill;
			m_tree.HideSelection = false;
			m_tree.ImageList = images;
			m_tree.AfterSelect += delegate(object sender, TreeViewEventArgs e)
			{
				if (DeviceTreeAfterSelect != null)
				{
					DeviceTreeAfterSelect(e.Node, EventArgs.Empty);
				}
			};
			m_tree.DoubleClick += delegate(object sender, EventArgs e)
			{
				if (DeviceTreeDoubleClick != null)
				{
					DeviceTreeDoubleClick(this, e);
				}
			};
			// A right click selects the node under the mouse, so the context menu acts on it.
			m_tree.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
			{
				if (e.Button == MouseButtons.Right)
				{
					m_tree.SelectedNode = e.Node;
				}
			};
			m_tree.ContextMenuStrip = new ContextMenuStrip();
			m_tree.ContextMenuStrip.Items.Add("Refresh", Graphics.ping.ToBitmap(), delegate(object sender, EventArgs e)
			{
				if (RefreshDevice != null && m_tree.SelectedNode is DeviceTreeNode)
				{
					RefreshDevice(this, e);
				}
			});
			m_root = new TreeNode("Devices", 0, 0);
			m_tree.Nodes.Add(m_root);
			Controls.Add(m_tree);
		}

		public TreeView DeviceTree
		{
			get { return m_tree; }
		}

		/// <summary>
		/// When set, each family is split further by firmware version.
		/// </summary>
		public bool UseCategoryVersion { get; set; }

		/// <summary>
		/// All device nodes under the given nodes, at any depth.
		/// </summary>
		public static IEnumerable<DeviceTreeNode> DeviceNodes(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node is DeviceTreeNode)
				{
					yield return (DeviceTreeNode)node;
				}
				foreach (DeviceTreeNode child in DeviceNodes(node.Nodes))
				{
					yield return child;
				}
			}
		}

		public DeviceTreeNode FindDeviceTreeNodeByHwAddress(TreeNodeCollection nodes, string hardwareAddress)
		{
			foreach (DeviceTreeNode node in DeviceNodes(nodes))
			{
				if (node.Device != null && node.Device.HardwareAddress == hardwareAddress)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Raises DeviceTreeAfterSelect again for the selected node.
		/// </summary>
		public void ProcessSelected()
		{
			if (m_tree.SelectedNode != null && DeviceTreeAfterSelect != null)
			{
				DeviceTreeAfterSelect(m_tree.SelectedNode, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Adds a device under its family node, creating the family node if needed.
		/// </summary>
		public DeviceTreeNode AddDevice(Device device)
		{
			TreeNode parent = GroupNode(m_root, device.FirmwareType.Category);
			if (UseCategoryVersion)
			{
				parent = GroupNode(parent, device.FirmwareVersion.ToString());
			}
			DeviceTreeNode node = new DeviceTreeNode(device);
			parent.Nodes.Add(node);
			parent.Expand();
			return node;
		}

		/// <summary>
		/// Replaces the tree's devices and selects the previously selected device or group again
		/// (the root if it is gone), which raises DeviceTreeAfterSelect.
		/// </summary>
		public void SetDevices(Device[] devices)
		{
			TreeNode selected = m_tree.SelectedNode;
			string selectedHw = selected is DeviceTreeNode && ((DeviceTreeNode)selected).Device != null ? ((DeviceTreeNode)selected).Device.HardwareAddress : null;
			string selectedPath = selected != null ? selected.FullPath : null;

			m_tree.BeginUpdate();
			m_root.Nodes.Clear();
			TreeNode reselect = m_root;
			foreach (Device device in devices)
			{
				DeviceTreeNode node = AddDevice(device);
				if (device.HardwareAddress == selectedHw)
				{
					reselect = node;
				}
			}
			if (selectedHw == null && selectedPath != null)
			{
				foreach (TreeNode family in m_root.Nodes)
				{
					if (family.FullPath == selectedPath)
					{
						reselect = family;
					}
				}
			}
			m_root.Expand();
			m_tree.EndUpdate();
			m_tree.SelectedNode = null;
			m_tree.SelectedNode = reselect;
		}

		private static TreeNode GroupNode(TreeNode parent, string text)
		{
			foreach (TreeNode node in parent.Nodes)
			{
				if (!(node is DeviceTreeNode) && node.Text == text)
				{
					return node;
				}
			}
			TreeNode group = new TreeNode(text, 1, 1);
			parent.Nodes.Add(group);
			return group;
		}
	}
}
