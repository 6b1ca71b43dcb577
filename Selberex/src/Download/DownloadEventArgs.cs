/*
 * Event argument that carries one Models.Download, set at construction and exposed read-only to
 * event handlers.
 */
using System;
using Selberex.Models;

namespace Selberex.Download
{
    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs(Models.Download download)
        {
            _download = download;
        }

        readonly Models.Download _download;
        public Models.Download Download
        {
            get { return _download; }
        }
    }
}
