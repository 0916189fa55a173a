using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Lormerio.Platforms.CobOS.FileSystem {
	[ComVisible( false )]
	public class FileSystem : ReadOnlyCollectionBase {

		private Device m_device;
		private Archive[] m_partitions;

		internal FileSystem (Device device) {
			m_device = device;
			m_partitions = new Archive[6];
			m_partitions.Initialize();
			for (int i = 0; i < m_partitions.Length; i++)
				m_partitions[i] = new Archive();
			InnerList.AddRange(m_partitions);
		}

		public Archive this[int index] {
			get {
				return (Archive)InnerList[index];
			}
		}

		public void Load() {
			IEnumerator enumerator = m_partitions.GetEnumerator();
			int index = 0;
			while (enumerator.MoveNext()) {
				Archive partition = (Archive)enumerator.Current;
				// Counting starts before use, so the names are WEB1 to WEB6.
				index++;
				string fileName = "WEB" + index;
				Stream fileStream = m_device.m_finder.GetFile(m_device.Address, fileName);
				if (fileStream != null) {
					partition.Load(fileStream);
				}
			}
		}
		
		public void AddFile(Lormerio.Platforms.CobOS.FileSystem.File file) {
		}

		public static Lormerio.Installer.InstallationItem[] CreateFilePartitions( Lormerio.Installer.File[] files ) {

			ArrayList partitions = new ArrayList();
			ArrayList partition = null;
			// Starting at zero forces the first file to open a partition, since every file needs
			// at least 7 bytes. Before that, partition is null.
			uint remainingPartitionSize = 0;

			// Allot available file space into a list of partitions
			//
			// For each file:
			// Create a file type header.
			// If the file alone will not fit into an empty partition, stop.
			// If the file will not fit into the current partition, create a new partition.
			// Add the file to the current partition.
			// Decrement the remaining free space in the current partition by the data size of our file.
			for( int i = 0; i < files.Length; i++ ) {

				Lormerio.Installer.File sourceFile = files[i];
				MemoryStream ms = new MemoryStream();	
				String extension = Path.GetExtension( sourceFile.Path );
				RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey( extension );
				
				if( extensionKey != null ) {
					string contentType = (string)extensionKey.GetValue( "Content Type" );
					if( contentType != null ) {
						// Files whose extension has no registered content type are stored without
						// a header.
						string header = "HTTP/1.1 200\r\n" + "Content-type: " + contentType + "\r\n\r\n";
						BinaryWriter writer = new BinaryWriter( ms );
						writer.Write( header.ToCharArray() );
					}
					extensionKey.Close();
				}
				
				ms.Write( sourceFile.Data, 0, sourceFile.Data.Length );
				// The 7 counts the file's table entry: a 1-byte name length, a 2-byte size and a
				// 4-byte offset. The name bytes are added on top. A file too large even for an
				// empty partition ends packing, so every later file is dropped too.
				if( ms.Length + sourceFile.Path.Length + 7 > 0xffff - 4 )//subtract four to avoid 0xffff boundaries.
				{
					// error file is too large to fit in any partition.
					break;
				}
				else if( ms.Length + sourceFile.Path.Length + 7 > remainingPartitionSize ) {
					partition = new ArrayList();
					partitions.Add( partition );
					remainingPartitionSize = 0xffff - 4;
				}
				Lormerio.Installer.File destinationFile = new Lormerio.Installer.File( ms.ToArray(), sourceFile.Path );
				partition.Add( destinationFile );
				remainingPartitionSize -= (uint)(ms.Length + sourceFile.Path.Length + 7);
			}

			//Create installation items for each partition
			int partitionIndex = 0;
			ArrayList archives = new ArrayList();
			foreach( ArrayList partitionFiles in partitions ) {
			
				// Data starts after the 4-byte signature, every table entry and the terminating
				// zero byte. That is 5 plus the sum of (7 + name length). For one file "a.htm": 5
				// + 12 = 17.
				int headerOffset = 5 + 4;
				
				foreach( Lormerio.Installer.File file in partitionFiles)
					headerOffset += 7 + file.Path.Length;

				headerOffset -= 4;
				
				MemoryStream ms = new MemoryStream();
				BinaryWriter partitionStream = new BinaryWriter( ms );
				partitionStream.Write( 'C' );
				partitionStream.Write( 'o' );
				partitionStream.Write( 'B' );
				partitionStream.Write( '1' );
				foreach( Lormerio.Installer.File file in partitionFiles ) {
					partitionStream.Write( (byte)file.Path.Length );
					partitionStream.Write( (ushort)file.Size );
					partitionStream.Write( (uint)headerOffset );
					partitionStream.Write( file.Path.ToCharArray() );
					// Offsets follow the order of the data writes below, so each entry points at
					// its own data.
					headerOffset += file.Data.Length;
				}
				partitionStream.Write( (byte)(0) );
				foreach( Lormerio.Installer.File file in partitionFiles ) {
					partitionStream.Write( file.Data );
				}
				// Partition numbers start at 1.
				partitionIndex++;
				archives.Add( new Lormerio.Installer.InstallationItem( Lormerio.Installer.SectionType.FlashPartition, (ushort)partitionIndex, ms.ToArray() ));
				
			}

			//Output installation items ( one for each partition )
			return (Lormerio.Installer.InstallationItem[])archives.ToArray( typeof( Lormerio.Installer.InstallationItem ) );
		}
	}
}
