/*
 * Application preferences contract that raises property change notifications. It covers
 * authentication, the backend and connection, localisation, result and layout sizes, comment
 * options, daemon files, sidebar state and usage counters. Get-only members can change, if at all,
 * only through the implementation or the methods below. Those methods record events such as
 * launches or opening the settings window, or switch options on and off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selberex.Preferences
{
    public interface IPreferences : INotifyPropertyChanged
    {
        bool IsAuthenticated { get; }

        string AccessToken { get; set; }
        bool NeedsAccessToken { get; }
        string AuthenticatedUser { get; set; }
        Uri BackendBaseUrl { get; }
        IFormatProvider DefaultFormatProvider { get; }
        int ListeningPort { get; }
        string SystemLanguage { get; }
        long BrowseMaxRows { get; }
        string ContentLanguage { get; set; }
        string Language { get; }
        bool DidChooseCommentSettings { get; }
        bool CommentSubmitAnonymously { get; set; }
        string CommentNickname { get; set; }
        string DaemonPidFile { get; }
        string DaemonLogFile { get; }
        int InitialResultsCount { get; }
        int ResultsCount { get; }
        int PictureMaxRow { get; }
        bool AlwaysStartWithVLC { get; set;  }
        string GetTempDirectory { get; }

        int LibraryBadgeCount { get; set; }

        int AllResultsCount { get; }
        int RowHeight { get; set; }

        bool HasCustomSpeedLimit { get; }
        int CustomSpeedLimit { get; set; }

        int LaunchCount { get; }
        bool EverOpenedSettingsWindow { get; }
        bool ShowedLibraryHintWindow { get; set; }
        IList<string> SavedSearches { get; set; }

        string ErrorReportUrl { get; set; }
        int InitialLiveSearchResultCount { get; }

        string AutoUpdateUrl { get; set; }

        void ChangeListeningPort();
        void ApplicationLaunched();
        void OpenedSettingsWindow();
        void SidebarSelected(object sidebarObject);
        /// <summary>
        /// Counterpart of SidebarSelected: takes the candidate sidebar objects and returns an
        /// object.
        /// </summary>
        object GetNextSidebarObject(IEnumerable<object> sidebarObjects);
        /// <summary>
        /// Query and setter methods for the password-required dialog and for whether downloading
        /// continues in that case.
        /// </summary>
        bool ShowDialogIfPasswordRequired();
        void DisableShowDialogIfPasswordRequired();
        bool ContinueDownloadingIfPasswordRequired();
        void SetContinueDownloadingIfPasswordRequires(bool continueDownloading);
        void EnableShowDialogIfPasswordRequired();
        bool IsSuperCCSpecialEnabled();
        void SetSuperCCSpecialEnabled(bool enabled);
    }
}
