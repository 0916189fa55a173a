/*
 * Enumerates storage kinds, each with a fixed explicit integer value starting at one.
 */
namespace Lormerio.Platforms
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public enum StorageType
    {
        SerialFlash = 1,
        ParallelFlash = 2,
        DataFlash = 3,
        FlashPlusSDR = 4,
    }
}
