/*
 * Holds FirmwareType items in a CollectionBase list and finds them by ID, comparing IDs without
 * regard to case.
 */
using System;

namespace Lormerio.Common
{
	///<summary>Defines a collection of FirmwareType objects.</summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class FirmwareTypeList : System.Collections.CollectionBase
	{

		///<summary>Gets a specified item in the list.</summary>
		public FirmwareType this[int index]
		{
			get { return (FirmwareType)InnerList[index]; }
		}

		public FirmwareType GetFirmwareFromID(string ID)
		{
			for(int i=0; i<Count; ++i)
			{
				// Both IDs are upper-cased before comparing, and the first match in list order
				// wins when IDs repeat.
				if(this[i].ID.ToUpper().Equals(ID.ToUpper()))
					return this[i];
			}
			// Null means no entry has this ID, which is also the result for an empty list.
			return null;
		}
		
		public string GetNameFromID(string ID)
		{
			for(int i=0; i<Count; ++i)
			{
				// Same lookup rule as GetFirmwareFromID, returning only the Name.
				if(this[i].ID.ToUpper().Equals(ID.ToUpper()))
					return this[i].Name;
			}
			return null;
		}

		public void Insert(int index, FirmwareType type)
		{
			InnerList.Insert(index, type);
		}

		public int Add(FirmwareType type)
		{
			return InnerList.Add(type);
		}

		public void Remove(FirmwareType type)
		{
			InnerList.Remove(type);
		}

		public void RemoveAt(int index)
		{
			InnerList.RemoveAt(index);
		}

	}
}
