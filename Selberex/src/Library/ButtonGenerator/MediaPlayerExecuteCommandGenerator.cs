using System;
using System.Collections.Generic;
using System.Linq;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Resources;
using Selberex.Util;
using GalaSoft.MvvmLight.Messaging;

namespace Selberex.Library.ButtonGenerator
{
    /// <summary>
    /// Returns an the Action of a media player execution.
    /// </summary>
    class MediaPlayerExecuteCommandGenerator : IButtonGeneratorCommandGenerator
    {
        /// <summary>
        /// Delegate for loading the chosen media player mode.
        /// </summary>
        /// <returns>Current player mode</returns>
        public delegate MediaPlayer.PlayerMode GetWantedMediaPlayerModeDelegate();

        /// <summary>
        /// Read on every execution rather than at construction, so a change in settings applies to
        /// commands already generated.
        /// </summary>
        private readonly GetWantedMediaPlayerModeDelegate _getWantedMediaPlayerModeDelegate;

        /// <summary>
        /// Initializes the class.
        /// </summary>
        /// <param name="getWantedMediaPlayerModeDelegate">Delegate for reading the wanted media player mode from settings</param>
        public MediaPlayerExecuteCommandGenerator(GetWantedMediaPlayerModeDelegate getWantedMediaPlayerModeDelegate)
        {
            _getWantedMediaPlayerModeDelegate = getWantedMediaPlayerModeDelegate;
        }

        /// <summary>
        /// Generates an Action from a list of LibraryFiles.
        /// </summary>
        /// <param name="files">Files to play in the player.</param>
        /// <returns>Action to execute a media player command.</returns>
        public Action GenerateCommand(IList<LibraryFile> files)
        {
            // Files are captured by the closure; later changes to the passed list show up when the
            // action runs.
            return () =>
                       {
                           try
                           {
                               // Only MediaPlayerException is caught; any other exception
                               // propagates to the caller of the action.
                               MediaPlayer.Start(_getWantedMediaPlayerModeDelegate(), MediaPlayer.Mode.Normal, files.Select(x => x.Filename).ToList());
                           }
                           catch (MediaPlayerException ex)
                           {
                               // Failure is reported through the messenger instead of throwing, so
                               // the UI can show it; the detail text comes from the inner
                               // exception, which this code expects to be set.
                               Messenger.Default.Send(new ErrorMessage(
                                   Strings.MediaPlayerExecuteCommandGenerator_GenerateCommand_Title,
                                   Strings.MediaPlayerExecuteCommandGenerator_Message,
                                   ex.InnerException.Message));
                           }
                       };
        }
    }
}
