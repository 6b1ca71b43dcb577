/*
 * Static helpers that open a folder through the shell and send a folder to the recycle bin,
 * logging expected failures instead of throwing. The Visual Basic FileSystem call shows only error
 * dialogs and does nothing when the user cancels.
 */
using System.ComponentModel;
using System.IO;
using log4net;
using Microsoft.VisualBasic.FileIO;

namespace Selberex.Util {
    internal class File {
        private static readonly ILog logger = LogManager.GetLogger(typeof (File));

        public static void OpenDirectory(string directory) {
            if (!Directory.Exists(directory)) {
                logger.Error("OpenDirectory: Is not a directory or doesn't exist: " + directory);
                return;
            }
            // With UseShellExecute the directory path itself is launched, so the shell opens it
            // with its default handler.
            var start = new System.Diagnostics.Process {
                StartInfo = {FileName = directory, UseShellExecute = true}
            };

            try {
                start.Start();
            } catch (Win32Exception e) {
                logger.Error("OpenDirectory: Couldn't open directory " + directory, e);
            }
        }

        public static void MoveDirectoryToTrash(string directory) {
            try {
                // Only DirectoryNotFoundException is caught here; any other exception reaches the
                // caller.
                FileSystem.DeleteDirectory(directory, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin,
                    UICancelOption.DoNothing);
            } catch (DirectoryNotFoundException e) {
                logger.WarnFormat("Directory {0} not found while trying to delete it: {1}", directory, e.Message);
            }
        }
    }
}
