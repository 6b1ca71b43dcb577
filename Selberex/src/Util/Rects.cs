/*
 * Saves and restores a window's position and state as an XML string. GetPlacement reads the Win32
 * placement of a window handle and serializes the Windowplacement value with XmlSerializer.
 * SetPlacement deserializes such a string and applies it through user32. The Window overloads get
 * the handle from WindowInteropHelper, so they depend on the window already having a native
 * handle. Rect and Point are plain serializable integer structs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace Selberex.Util {
    [Serializable]
    public struct Rect {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect(int left, int top, int right, int bottom) {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    [Serializable]
    public struct Point {
        public int X;
        public int Y;

        public Point(int x, int y) {
            X = x;
            Y = y;
        }
    }

    public static class WindowPlacement {
        /// <summary>
        /// UTF-8 is used both to turn incoming XML into bytes and to turn serialized bytes back
        /// into a string.
        /// </summary>
        private static readonly Encoding Encoding = new UTF8Encoding();
        /// <summary>
        /// One serializer instance is shared by both directions.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof (Windowplacement));

        #region GetSetPlacement

        //http://msdn.microsoft.com/en-us/library/ms632611.aspx
        private const int SwShownormal = 1;
        /// <summary>
        /// The minimized show state, which SetPlacement replaces on restore.
        /// </summary>
        private const int SwShowminimized = 2;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref Windowplacement lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out Windowplacement lpwndpl);

        public static void SetPlacement(Window window, string placementXml) {
            SetPlacement(new WindowInteropHelper(window).Handle, placementXml);
        }

        public static void SetPlacement(IntPtr windowHandle, string placementXml) {
            // A null or empty string leaves the window's placement unchanged.
            if (string.IsNullOrEmpty(placementXml)) {
                return;
            }

            var wp = Encoding.GetBytes(placementXml);

            try {
                Windowplacement w;
                using (var memoryStream = new MemoryStream(wp)) {
                    w = (Windowplacement) Serializer.Deserialize(memoryStream);
                }
                // Win32 requires length to be the native size of the structure, so it is reset
                // rather than trusted from the XML.
                w.length = Marshal.SizeOf(typeof (Windowplacement));
                // Any saved flags are cleared before applying.
                w.flags = 0;
                // A saved showCmd of 2 becomes 1, so a window closed while minimized reopens
                // normally; any other value is kept.
                w.showCmd = (w.showCmd == SwShowminimized ? SwShownormal : w.showCmd);
                SetWindowPlacement(windowHandle, ref w);
            }
            catch (InvalidOperationException) {
                // Could happen if the Window was open when the app was exited and therefore the XmlSerializer didn't get
                // a chance to close - doesn't appear to cause problems.
            }
        }

        public static string GetPlacement(Window window) {
            return GetPlacement(new WindowInteropHelper(window).Handle);
        }

        public static string GetPlacement(IntPtr windowHandle) {
            Windowplacement placement;
            // Fills the structure from the live window before it is serialized.
            GetWindowPlacement(windowHandle, out placement);
            using (var memoryStream = new MemoryStream()) {
                using (var xmlTextWriter = new System.Xml.XmlTextWriter(memoryStream, Encoding.UTF8)) {
                    Serializer.Serialize(xmlTextWriter, placement);
                    var xmlBytes = memoryStream.ToArray();
                    return Encoding.GetString(xmlBytes);
                }
            }
        }

        #endregion
    }
}
