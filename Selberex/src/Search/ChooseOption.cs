/*
 * Pairs a display name with an option value; both properties can still be changed after
 * construction.
 */
namespace Selberex.Search
{
    public class ChooseOption
    {
        public ChooseOption(string localizedName, string option)
        {
            LocalizedName = localizedName;
            Option = option;
        }

        public string LocalizedName { get; set; }
        public string Option { get; set; }
    }
}
