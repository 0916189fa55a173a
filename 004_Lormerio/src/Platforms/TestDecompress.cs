using System.IO;

namespace Lormerio.Platforms
{
    class TestDecompress
    {
        public static void Decompress(string fileName)
        {
            byte[] compressedROM = File.ReadAllBytes(fileName);
            File.WriteAllBytes(@"C:\tmp\Nuevo Files\output_R18\compressedRom", compressedROM);

            DecompressRom.GetKernelStream(compressedROM);
            DecompressRom.GetFileSystemStream(compressedROM);
        }
    }
}
