/*
 * Message carrying one Models.Download passed in at construction; its Download property stays
 * publicly settable.
 */
using Selberex.Models;

namespace Selberex.Messages
{
    class DownloadFinishedMessage
    {

        public DownloadFinishedMessage(Models.Download download)
        {
            Download = download;
        }

        public Models.Download Download { get; set; }
    }
}
