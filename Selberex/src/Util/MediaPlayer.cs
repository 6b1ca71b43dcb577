/*
 * Plays media files by handing a single playlist to VLC or to the shell's default handler. Start
 * reuses a lone .m3u file as it is. Otherwise it writes a temporary .m3u into the preferences temp
 * directory. It picks VLC only when asked and when the registry points to an existing executable,
 * and falls back to the shell otherwise. Exceptions from these steps are wrapped in
 * MediaPlayerException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Selberex.Preferences;
using Microsoft.Win32;
using log4net;

namespace Selberex.Util
{
    public class MediaPlayerException : Exception
    {
        public MediaPlayerException(Exception exception)
            : base("Media Player Exception", exception)
        {
        }
    }

    public class MediaPlayer
    {
        /// <summary>
        /// Reads the default value of the VLC key under HKLM, yielding null when the key is missing
        /// or the path does not name an existing file.
        /// </summary>
        private static string VLCPath {
            get {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VideoLAN\VLC");
                if (registryKey == null)
                {
                    // failed to look up install path
                    return null;
                }
                else
                {
                    string path = registryKey.GetValue(null).ToString();
                    if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
                    {
                        // empty or malformed path, or executable not there
                        return null;
                    }
                    else
                    {
                        return path;
                    }
                }
            }
        }

        /// <summary>
        /// The registry is queried on every read, and StartWithVLC reads VLCPath again after this
        /// check.
        /// </summary>
        private static bool IsVLCInstalled {
            get {
                return (VLCPath != null);
            }
        }

        public enum Mode
        {
            Normal,
            Broken
        }

        public enum PlayerMode
        {
            StartWithVLC,
            StartWithExplorer
        }

        public static void Start(PlayerMode playerMode, Mode mode, IList<string> files)
        {
            try
            {
                string playlist;
                // The extension check is case-sensitive, so "list.M3U" gets wrapped in a new
                // playlist; an empty list short-circuits before First and yields an empty
                // playlist.
                if (files.Count() == 1 && Path.GetExtension(files.First()) == ".m3u")
                {
                    playlist = files.First();
                }
                else
                {
                    playlist = PrepareTemporaryPlaylist(files);
                }

                // Short-circuit evaluation means the registry is consulted only when VLC is
                // requested.
                if (playerMode == PlayerMode.StartWithVLC && IsVLCInstalled)
                {
                    StartWithVLC(playlist, mode);
                }
                else
                {
                    StartWithExplorer(playlist);
                }
            }
            catch (Exception ex)
            {
                // one of the above threw an exception
                // wrap it and rethrow
                throw new MediaPlayerException(ex);
            }
        }

        private static string PrepareTemporaryPlaylist(IEnumerable<string> files)
        {
            // A GUID file name keeps concurrent calls from overwriting each other's playlists;
            // these files are not deleted here.
            string tempFilePath = Path.Combine(Preferences.Preferences.Instance.GetTempDirectory, Guid.NewGuid().ToString() + ".m3u");
            // One path is written per line; for example, ["a.avi", "b.avi"] becomes
            // "a.avi\r\nb.avi".
            System.IO.File.WriteAllText(tempFilePath, string.Join("\r\n", files));
            return tempFilePath;
        }

        private static void StartWithVLC(string playlist, Mode mode)
        {
            Process process = new Process();
            process.StartInfo.FileName = VLCPath;

            // ("--no-playlist-enqueue" makes the VLC player not add this
            // playlist to his playlist and each subsequent playlist adds up)
            process.StartInfo.Arguments = "--no-playlist-enqueue \"" + playlist + "\"";

            // under certain conditions, only avi index version 2 indices work correctly
            if (mode == Mode.Broken) {
                // The leading space separates this option from the quoted playlist path.
                process.StartInfo.Arguments += " --avi-index 2";
            }

            // start process
            process.Start();
        }

        private static void StartWithExplorer(string playlist)
        {
            // UseShellExecute makes Windows open the playlist with whatever application is
            // associated with .m3u.
            Process.Start(new ProcessStartInfo(playlist) { UseShellExecute = true });
        }
    }
}
