using System;
namespace Lormerio.Platforms
{
	/// <summary>
	/// Wrapper for CollectionBase
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class EvletixDocumentList : System.Collections.CollectionBase
	{
		public EvletixDocument this[int index] 
		{
			get {return (EvletixDocument) InnerList[index]; }
		}

		/// <summary>
		/// Returns EvletixDocument with a MAC address specified by the caller.
		/// </summary>
		/// <param name="hardwareAddress">Individual hardware address of the EvletixDocument</param>
		/// <returns></returns>
		public EvletixDocument GetEvletixDocumentFromHW(string hardwareAddress)
		{
			for(int x=0; x< Count ; x++)
			{
				if(this[x].HardwareAddress.Equals(hardwareAddress))
				{
					return this[x];
				}
			}
			return null;
		}

		public int Add(EvletixDocument evletixDocument) 
		{
			return InnerList.Add(evletixDocument);
		}

		/// <summary>
		/// Removes the first document equal by hardware address, not necessarily this same
		/// instance.
		/// </summary>
		public void Remove(EvletixDocument evletixDocument)
		{
			InnerList.Remove(evletixDocument);
		}
	}
}
