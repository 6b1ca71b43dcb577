/*
 * Holds a quota number together with a StatusEnum value and raises PropertyChanged whenever either
 * one changes, so that bound views can update. Each setter returns early when the new value equals
 * the stored one, so assigning the same value again raises no event.
 */
using System.ComponentModel;
namespace Selberex.Util
{
    public class QuotaT : INotifyPropertyChanged
    {
        public enum StatusEnum
        {
            Invalid,
            Authorative,
            Calculated
        }

        private long _quota;
        private StatusEnum _status;

        public StatusEnum Status
        {
            get { return _status; }
            set
            {
                if (_status == value) return;
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public long Quota
        {
            get { return _quota; }
            set
            {
                if (_quota == value) return;
                _quota = value;
                OnPropertyChanged("Quota");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
