/*
 * Reads and writes gzip-compressed files by passing calls straight through to zlib's gz functions
 * in the native zlib1.dll. Open returns a native handle that Read, Write and Close take, and the
 * caller must close it.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Lormerio
{
    public class Zlib
    {
        private const String ZLIB_DLL = "zlib1.dll";

        /// <summary>
        /// Cdecl matches zlib's C exports, and Ansi marshals path and mode as narrow strings.
        /// </summary>
        [DllImport(ZLIB_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr gzopen(String path, String mode);

        [DllImport(ZLIB_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 gzread(IntPtr fileHandle, Byte[] buf, uint len);

        [DllImport(ZLIB_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 gzwrite(IntPtr fileHandle, Byte[] buf, uint len);

        [DllImport(ZLIB_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 gzclose(IntPtr fileHandle);

        public Zlib()
        {
        }

        /// <summary>
        /// Returns IntPtr.Zero if the file cannot be opened.
        /// </summary>
        public IntPtr Open(String path, String mode)
        {
            return gzopen(path, mode);
        }

        /// <summary>
        /// Returns the count of decompressed bytes, 0 at end of file and -1 on error; len must not
        /// exceed buf.Length.
        /// </summary>
        public Int32 Read(IntPtr fileHandle, Byte[] buf, uint len)
        {
            return gzread(fileHandle, buf, len);
        }      

        public Int32 Write(IntPtr fileHandle, Byte[] buf, uint len)
        {
            return gzwrite(fileHandle, buf, len);
        }

        /// <summary>
        /// The handle is invalid after this call.
        /// </summary>
        public Int32 Close(IntPtr fileHandle)
        {
            return gzclose(fileHandle);
        }
    }
}
