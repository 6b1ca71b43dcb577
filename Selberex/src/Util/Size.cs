/*
 * Formats a byte count as a short size string through the Windows shell function
 * StrFormatByteSize, writing into an 11-character buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Selberex.Util
{
    internal class Size
    {
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern Int64 StrFormatByteSize(
            Int64 fileSize,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer,
            Int32 bufferSize);

        public static String FormatSize(Int64 filesize)
        {
            var sb = new StringBuilder(11);
            // The buffer's capacity is passed as its size, so the text is cut to fit.
            StrFormatByteSize(filesize, sb, sb.Capacity);
            return sb.ToString();
        }
    }
}
