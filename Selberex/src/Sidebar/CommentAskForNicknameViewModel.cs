/*
 * A validating view model for the nickname dialog. Each Nickname assignment records or clears a
 * length error and notifies both Nickname and IsValid, so the view re-reads validity as the user
 * types.
 */
namespace Selberex.Sidebar
{
    using Selberex.ViewModel;

    public class CommentAskForNicknameViewModel : ValidatingViewModelBase
    {
        private string _nickname;

        public string Title 
        {
            get
            {
                return "Nickname:";
            }
        }

        public string Nickname 
        {
            get { return _nickname; }
            set
            {
                _nickname = value;
                // Twelve characters or fewer passes and the null message clears any error;
                // thirteen or more records the message.
                this.SetValidationResult("Nickname", value.Length > 12 ? "Nickname too long." : null);
                this.RaisePropertyChanged("Nickname");
                this.RaisePropertyChanged("IsValid");
            }
        }

        public override bool IsValid
        {
            get
            {
                // An empty nickname is invalid even with no recorded error, because the setter
                // only checks length.
                if (string.IsNullOrEmpty(_nickname))
                {
                    return false;
                }

                return base.IsValid;
            }
        }
    }
}
