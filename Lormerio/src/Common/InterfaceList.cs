using System;

namespace Lormerio.Common
{
	///<summary>Defines a collection of string objects.</summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class InterfaceList : System.Collections.CollectionBase
	{

		///<summary>Gets the string value at the specified item in the list.</summary>
		public string this[int index]
		{
			get { return (string)InnerList[index]; }
		}

		public void Insert(int index, string iface)
		{
			InnerList.Insert(index, iface);
		}

		public int Add(string iface)
		{
			return InnerList.Add(iface);
		}

		public void Remove(string iface)
		{
			InnerList.Remove(iface);
		}

		public void RemoveAt(int index)
		{
			InnerList.RemoveAt(index);
		}

		/// <summary>
		/// Order matters: the same names in a different order are not equal. Comparison is ordinal
		/// and case-sensitive per entry.
		/// </summary>
		public bool ListEqual(InterfaceList iFaceList)
		{
			// A count mismatch ends early, so the loop below never indexes past either list.
			if (this.InnerList.Count != iFaceList.Count)
			{
				return false;
			}

			for (int i = 0; i < this.InnerList.Count; ++i)
			{
				if ((string)this.InnerList[i] != iFaceList[i])
				{
					return false;
				}
			}
			return true;
		}

		///<summary>Gets the items in the list as an array.</summary>
		///<returns>Returns the elements in this list as a string array. Returns
		///null if no elements in the InnerList.</returns>
		public string[] AsArray()
		{
			string[] ifaces = null;

			try
			{
				int size = this.InnerList.Count;
				if ( size > 0 )
				{
					ifaces = new string[size];
					for(int i = 0; i < size; ifaces[i] = (string)this.InnerList[i], ++i);
				}
			}
			catch
			{
			}
			return ifaces;
		}
	}
}
