using System;
using System.ComponentModel.Design;

namespace Lormerio.Platforms
{
	/// <summary>
	/// Edits the items of a device's fixed collections (recipients, triggers, pins) in place; the
	/// collections are read-only, so items can be changed but not added or removed.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class EnhancedCollectionEditor : CollectionEditor
	{
		public EnhancedCollectionEditor(Type type) : base(type)
		{
		}

		protected override bool CanRemoveInstance(object value)
		{
			return false;
		}
	}
}
