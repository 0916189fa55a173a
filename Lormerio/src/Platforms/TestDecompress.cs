/*
 * Reads a ROM file and writes an identical copy into the temp folder under a fixed name. It then
 * passes the bytes to DecompressRom's kernel and file system methods, ignoring anything they
 * return.
 */
using System.IO;

namespace Lormerio.Platforms
{
    class TestDecompress
    {
        public static void Decompress(string fileName)
        {
            byte[] compressedROM = File.ReadAllBytes(fileName);
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "compressedRom"), compressedROM);

            DecompressRom.GetKernelStream(compressedROM);
            DecompressRom.GetFileSystemStream(compressedROM);
        }
    }
}
