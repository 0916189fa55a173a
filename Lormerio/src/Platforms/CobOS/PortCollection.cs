/*
 * Holds Port objects in an ordered list that callers can read by index but can only add to through
 * Add.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Lormerio.IO.Tunnel;

namespace Lormerio.Platforms.CobOS
{
    #region Port Collection

    //***********************Port Collection*****************************///
    /// <summary>
    /// A collection that stores Port objects
    /// </summary>
    [Serializable()]
    [ComVisible(false)]
    public class PortCollection : ReadOnlyCollectionBase
    {
        public Port this[int index]
        {
            get
            {
                return((Port) InnerList[index]);
            }
        }

        /// <summary>
        /// Appends with no checks, so null and duplicate ports are stored and index order follows
        /// call order.
        /// </summary>
        public void Add(Port port)
        {
            InnerList.Add(port);
        }
    }

    #endregion
}
