using System.Collections;
using System.IO;

namespace Lormerio.Platforms.CobOS.FileSystem
{
    /// <summary>
    /// Represents a CobOS file.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class File
    {
        public string m_mimeType;
        public string m_relativePath;
        /// <summary>
        /// Holds the whole file in memory; ContentLength is taken from this array rather than from
        /// disk.
        /// </summary>
        private byte[] m_content;
        public ulong m_offset;

        /// <summary>
        /// Back-reference set only by Archive.Add, so it stays null until the file is added to an
        /// archive.
        /// </summary>
        internal Archive m_archive;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="devicePath">The relative path, in POSIX format using '/' as a separator.</param>
        /// <param name="localPath">The local path.</param>
        public File(string devicePath, string localPath)
        {
            m_relativePath = devicePath;
            // The file is read fully at construction, so later changes to the local file are not
            // seen.
            System.IO.Stream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read);
            Load(stream);
            stream.Close();
        }

        /// <summary>
        /// Builds a file from bytes already in memory, with the same sizing rules as a file loaded
        /// from disk.
        /// </summary>
        internal File(string devicePath, byte[] content)
        {
            m_relativePath = devicePath;
            System.IO.Stream stream = new MemoryStream(content);
            Load(stream);
        }

        public void Load(System.IO.Stream stream)
        {
            // The buffer is sized from stream.Length, so the stream must be seekable. Lengths
            // above int.MaxValue do not fit the cast below.
            m_content = new byte[stream.Length];
            stream.Read(m_content, 0, (int)stream.Length);
        }

        /// <summary>
        /// Gets the partition that contains this file.
        /// </summary>
        public Archive Partition
        {
            get { return m_archive; }
        }

        /// <summary>
        /// Gets the length of the header of this CobFile.
        /// </summary>
        /// <value>Length of the header.</value>
        public long HeaderLength
        {
            // Same header sizing as CobFile: 7 bytes plus the path length, so "a/b.txt" gives 14.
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
                long length = m_content.Length;
                if (m_mimeType != null)
                {
                    // Adds the MIME text length plus 1 plus 30 bytes, matching CobFile. For
                    // example, "image/png" adds 9 + 1 + 30 = 40.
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
    public class Archive : CollectionBase
    {
        public static int Capacity = 0xff00;

        /// <summary>
        /// Constructor for an empty archive.
        /// </summary>
        public Archive()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Archive(string localCobFile)
        {
            System.IO.Stream stream = new FileStream(localCobFile, FileMode.Open, FileAccess.Read);
            Load(stream);
            stream.Close();
        }

        /// <summary>
        /// Adds a CobFile and returns its index.
        /// </summary>
        /// <param name="file">The new file.</param>
        /// <returns></returns>
        public int Add(File file)
        {
            // The owner is set before the file is stored, so Partition is valid as soon as Add
            // returns. Adding the same file to a second archive repoints Partition to that
            // archive.
            file.m_archive = this;
            return InnerList.Add(file);
        }

        /// <summary>
        /// Gets an indexer of a <see cref="File"/> in this archive.
        /// </summary>
        /// <value>The <see cref="File"/>.</value>
        /// <remarks>The index ranges from zero to <see cref="System.Collections.CollectionBase.Count"/> minus one.</remarks>
        public File this[int index]
        {
            get { return (File)InnerList[index]; }
        }

        /// <summary>
        /// Gets the amount of free space in this archive, in bytes.
        /// </summary>
        /// <value>The free space.</value>
        public long FreeSpace
        {
            get
            {
                // The 4-byte starting marker is counted even when the archive holds no files.
                long sizeUsed = 4; // We need to include the NOP marker at the start (0xffff 0xff01 0x0000)
                foreach (File file in InnerList)
                {
                    sizeUsed += file.HeaderLength + file.ContentLength;
                }
                // Negative when the contents exceed Capacity (65280 bytes).
                return Capacity - sizeUsed;
            }
        }

        public void Load(System.IO.Stream stream)
        {
        }

        public void Save(System.IO.Stream stream)
        {
        }
    }
}
