using System.Collections;
using System.IO;

namespace Lormerio.Platforms.CobOS
{
    /// <summary>
    /// Represents a CobOS file.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CobFile
    {
        /// <summary>
        /// Public fields with no checks: HeaderLength and ContentLength dereference m_relativePath
        /// and m_fileInfo, so both must be set before the archive's free space is read.
        /// </summary>
        public FileInfo m_fileInfo;
        public string m_mimeType;
        public string m_relativePath;
        public ulong m_offset;

        /// <summary>
        /// Gets the length of the header of this CobFile.
        /// </summary>
        /// <value>Length of the header.</value>
        public long HeaderLength
        {
            // Fixed 7 bytes of header plus one byte per path character; for example,
            // "web/index.html" (14 characters) gives 21.
            get { return 7 + m_relativePath.Length; }
        }

        /// <summary>
        /// Gets the total length of the content of this CobFile.
        /// </summary>
        /// <value>Length of the content.</value>
        public long ContentLength
        {
            get
            {
                long length = m_fileInfo.Length;
                if (m_mimeType != null)
                {
                    // A file with a MIME type carries extra bytes: the type text, one separator
                    // byte and 30 more. For "text/html" that adds 9 + 1 + 30 = 40 to the file
                    // length. A null type adds nothing.
                    length += m_mimeType.Length + 1 + 30;
                }
                return length;
            }
        }
    }

    /// <summary>
    /// Represents a CobOS Archive.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CobArchive : CollectionBase
    {
        /// <summary>
        /// Total archive size in bytes: 0xff00 = 65280. It is static and writable, so changing it
        /// affects every archive's FreeSpace.
        /// </summary>
        public static int Capacity = 0xff00;

        /// <summary>
        /// Adds a CobFile and returns its index.
        /// </summary>
        /// <param name="file">The new file.</param>
        /// <returns></returns>
        public int Add(CobFile file)
        {
            return InnerList.Add(file);
        }

        /// <summary>
        /// Gets an indexer of a <see cref="CobFile"/> in this archive.
        /// </summary>
        /// <value>The <see cref="CobFile"/>.</value>
        /// <remarks>The index ranges from zero to <see cref="System.Collections.CollectionBase.Count"/> minus one.</remarks>
        public CobFile this[int index]
        {
            get { return (CobFile)InnerList[index]; }
        }

        /// <summary>
        /// Gets the amount of free space in this archive, in bytes.
        /// </summary>
        /// <value>The free space.</value>
        public long FreeSpace
        {
            get
            {
                // Starts at 4 bytes, so an empty archive reports 65280 - 4 = 65276 free.
                long sizeUsed = 4; // We need to include the NOP marker at the start (0xffff 0xff01 0x0000)
                foreach (CobFile file in InnerList)
                {
                    sizeUsed += file.HeaderLength + file.ContentLength;
                }
                // Can go negative when the files exceed Capacity; callers must check the sign
                // before adding more.
                return Capacity - sizeUsed;
            }
        }
    }
}
