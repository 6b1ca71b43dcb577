/*
 * Stores one error string per property name for WPF's IDataErrorInfo validation.
 * SetValidationResult records an error, or clears it with null, and raises a change for IsValid.
 * IsValid is true when every stored value is null, and also when nothing has been stored. Error
 * for the whole object is always null, so only per-property messages appear.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;

namespace Selberex.ViewModel
{
    public class ValidatingViewModelBase : ViewModelBase, IDataErrorInfo
    {
        private readonly IDictionary<string, string> _validationResults = new Dictionary<string, string>();

        public virtual bool IsValid
        {
            get { return _validationResults.Values.All(x => x == null); }
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                // A property that has never been given a result reads as null, which WPF treats as
                // no error.
                if (!_validationResults.ContainsKey(columnName))
                {
                    return null;
                }

                return _validationResults[columnName];
            }
        }

        public string Error
        {
            get { return null; }
        }

        #endregion

        protected void SetValidationResult(string property, string error)
        {
            _validationResults[property] = error;
            RaisePropertyChanged("IsValid");
        }
    }
}
