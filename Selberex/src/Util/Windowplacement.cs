using System;
using System.Runtime.InteropServices;

namespace Selberex.Util
{
    /// <summary>
    /// The layout of a Win32 WINDOWPLACEMENT. Keep the field order; it must stay public so
    /// WindowPlacement can serialize it as XML.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Windowplacement
    {
        public int length;
        public int flags;
        public int showCmd;
        public Point minPosition;
        public Point maxPosition;
        public Rect normalPosition;
    }
}
