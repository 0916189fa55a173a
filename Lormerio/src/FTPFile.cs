using System;

namespace Lormerio
{
    /// <summary>
    /// Name starts as null and is kept exactly as set, with no check or trimming.
    /// </summary>
    public class FTPFile
    {
        private String name;
       
        #region Constructor
        public FTPFile()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the Name value.  Name of file.
        /// </summary>
        public String Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }
        #endregion
    }
}
