/*
 * Bindable state for an inline error panel: a title, description, details text, a retry command
 * and the panel's visibility. SetError fills the texts and command and then shows the panel, and
 * Clear sets them to null and hides it again. Every setter raises PropertyChanged under the
 * property's own name, even when the value is unchanged, so bound controls refresh on every
 * assignment.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Selberex.Util
{
    public class InlineErrorControlHandler : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        private string _details;

        public string Details
        {
            get { return _details; }
            set
            {
                _details = value;
                OnPropertyChanged("Details");
            }
        }

        private ICommand _retryAction;
        public ICommand RetryAction
        {
            get { return _retryAction; }
            set
            {
                _retryAction = value;
                OnPropertyChanged("RetryAction");
            }
        }

        /// <summary>
        /// Starts Hidden, which in WPF keeps the panel's layout space reserved while nothing is
        /// drawn.
        /// </summary>
        private Visibility _visibility = Visibility.Hidden;

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        public void SetError(string title, string description, string details, ICommand retryCommand)
        {
            Title = title;
            Description = description;
            Details = details;
            RetryAction = retryCommand;

            // Visibility is set after the content, so anything reacting to the panel appearing
            // already sees the new texts and command.
            Visibility = Visibility.Visible;
        }

        public void Clear()
        {
            Title = null;
            Description = null;
            Details = null;
            RetryAction = null;

            Visibility = Visibility.Hidden;
        }
    }
}
