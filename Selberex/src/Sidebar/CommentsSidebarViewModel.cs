/*
 * Shows the comments for one filegroup in a sidebar and lets the user post new ones. On
 * construction it asks a ProtocolConnection, taken from the Ninject kernel, for the filegroup's
 * comments and appends each returned nick and message. Loading and ErrorOnLoading follow that
 * request. The SendComment command is enabled only while Message is non-empty and passes
 * validation. If the user has not yet chosen comment settings, a task dialog and possibly a
 * nickname dialog run first and store the choice in Preferences. A successful send puts the
 * comment at the top of the list and clears Message.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Preferences;
using Selberex.Protocol;
using Selberex.Resources;
using Selberex.Sidebar;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Selberex.ViewModel;
using TaskDialogInterop;

namespace Selberex.Sidebar
{
    public class CommentsSidebarViewModel : ValidatingViewModelBase
    {
        private readonly Filegroup _filegroup;
        private readonly IKernel _kernel;

        public CommentsSidebarViewModel(Filegroup filegroup, IKernel kernel)
        {
            this.Comments = new ObservableCollection<Comment>();
            this._filegroup = filegroup;
            this._kernel = kernel;

            this.LoadCommentsCommand = new RelayCommand(LoadComments);
            // The can-execute check ignores the command's string argument and looks only at
            // IsValid, which reads the bound Message property.
            this.SendComment = new RelayCommand<string>(ExecuteSendComment, delegate(string comment) { return IsValid; });

            // The load starts at once, so the sidebar shows its loading state as soon as it is
            // created.
            this.LoadComments();
        }

        public ObservableCollection<Comment> Comments { get; private set; }

        public bool Loading
        {
            get { return _loading; }
            set { _loading = value; RaisePropertyChanged("Loading"); }
        }
        private bool _loading;

        public bool ErrorOnLoading
        {
            get { return _errorOnLoading; }
            set { _errorOnLoading = value; RaisePropertyChanged("ErrorOnLoading"); }
        }
        private bool _errorOnLoading;

        public string Title { get { return Strings.CommentsSidebarViewModel_Title_Comments; } }

        public ICommand LoadCommentsCommand { get; private set; }

        public ICommand SendComment { get; private set; }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message == value)
                    return;

                _message = value;

                // The limit is strict: a 100-character message passes, while a 101-character one
                // records the error. A null result clears any earlier error.
                SetValidationResult("Message", Message.Length > 100 ? "Message too long." : null);

                RaisePropertyChanged("Message");
                RaisePropertyChanged("IsValid");
                // IsValid depends on Message, so WPF is told to re-query CanExecute and enable or
                // disable the send command.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        private string _message;

        /// <summary>
        /// This is used only to find the owner window for the nickname dialog.
        /// </summary>
        public CommentsSidebarPage View { get; set; }

        public override bool IsValid
        {
            get
            {
                if (String.IsNullOrEmpty(Message))
                    return false;

                return base.IsValid;
            }
        }

        private void LoadComments()
        {
            this.ErrorOnLoading = false;
            this.Loading = true;

            // The connection is resolved from the kernel for each request rather than kept in a
            // field.
            var conn = _kernel.Get<ProtocolConnection>();
            conn.QueueRequest(new ProtocolRequest("comment", "request_comments", new Dictionary<string, object>
                {
                    { "filegroup_id", _filegroup.Id }
                }), delegate(ProtocolResponse response)
                {
                    // The response must carry "comments" as a sequence of items indexable by
                    // "nick" and "message"; each value is cast to string.
                    foreach (var comment in response.Parameter["comments"])
                    {
                        this.Comments.Add(new Comment((string)comment["nick"], (string)comment["message"]));
                    }
                    this.Loading = false;
                }, delegate
                {
                    this.Loading = false;
                    this.ErrorOnLoading = true;
                }, 300000);
        }

        private void ExecuteSendComment(string comment)
        {
            if (!Preferences.Preferences.Instance.DidChooseCommentSettings)
                AskForCommentSettings(comment);
            else
                SendAndAddComment(comment);
        }

        private void AskForCommentSettings(string comment)
        {
            var options = new TaskDialogOptions
            {
                Title = Strings.CommentsSidebarViewModel_AskForCommentSettings_Send_Comment,
                MainInstruction = Strings.CommentsSidebarViewModel_AskForCommentSettings_Description,
                Content = Strings.CommentsSidebarViewModel_AskForCommentSettings_Hint,
                CommandButtons = new [] {
                    Strings.CommentsSidebarViewModel_AskForCommentSettings_Use_Nickname,
                    Strings.CommentsSidebarViewModel_AskForCommentSettings_Submit_Anonymously
                }
            };

            var result = TaskDialog.Show(options);
            // The value 1 is the second entry in CommandButtons, the anonymous option. Any other
            // outcome, including closing the dialog, leads to the nickname prompt.
            if (result.CommandButtonResult == 1 && result.CommandButtonResult != null)
            {
                Preferences.Preferences.Instance.CommentSubmitAnonymously = true;
                SendAndAddComment(comment);
            }
            else
            {
                AskForNickname(comment);
            }
        }

        private void AskForNickname(string comment)
        {
            var wnd = new CommentAskForNicknameDialog { Owner = Window.GetWindow(this.View) };
            var result = wnd.ShowDialog();
            // A false result goes back to the settings dialog, so the user can still switch to
            // anonymous. The two dialogs alternate until one choice is confirmed.
            if (!result.GetValueOrDefault() && result != null)
            {
                AskForCommentSettings(comment);
            }
            else
            {
                Preferences.Preferences.Instance.CommentNickname = wnd.Nickname;
                Preferences.Preferences.Instance.CommentSubmitAnonymously = false;
                SendAndAddComment(comment);
            }
        }

        private void SendAndAddComment(string comment)
        {
            var parameters = new Dictionary<string, object>();
            parameters["filegroup_id"] = _filegroup.Id;
            parameters["message"] = comment;

            // The nick is sent only when posting under a name and a non-empty nickname is stored;
            // otherwise the request has no "nick" key.
            if (!Preferences.Preferences.Instance.CommentSubmitAnonymously && !String.IsNullOrEmpty(Preferences.Preferences.Instance.CommentNickname))
                parameters["nick"] = Preferences.Preferences.Instance.CommentNickname;

            var conn = _kernel.Get<ProtocolConnection>();
            conn.QueueRequest(new ProtocolRequest("comment", "send_comment", parameters), delegate(ProtocolResponse response)
            {
                // The list entry is built from the sent parameters, not from the response. Index 0
                // keeps the newest comment first, with a null nick when none was sent.
                Comments.Insert(0, new Comment(parameters.ContainsKey("nick") ? (string)parameters["nick"] : null, (string)parameters["message"]));
                // Clearing through the setter re-runs validation and disables sending until new
                // text is typed.
                Message = "";
            }, delegate(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response)
            {
                // On failure the typed Message is left in place, and the connection's message is
                // passed on as the error detail through the messenger.
                var msg = new ErrorMessage(Strings.CommentsSidebarViewModel_SendAndAddComment_ErrorTitle, Strings.CommentsSidebarViewModel_SendAndAddComment_ErrorMessage, message);
                Messenger.Default.Send(msg);
            }, 300000);
        }
    }
}
