/*
 * Typed list of installation items over CollectionBase. Add appends an item, and the indexer casts
 * each stored element back to InstallationItem.
 */
using System;
using System.Runtime.InteropServices;

namespace Lormerio.Installer
{
	[Serializable]
	[ComVisible(false)]
	public class InstallationItemCollection: System.Collections.CollectionBase
	{
		public void Add(InstallationItem item)
		{
			this.InnerList.Add(item);
		}

		public InstallationItem this[int index]
		{
			get { return (InstallationItem)this.InnerList[index]; }
		}
	}
}
