using System.Windows.Media.Imaging;

namespace RatingControl
{
    /// <summary>
    /// One choice of a ChoseControl: the image shown for it and the name it is known by.
    /// </summary>
    public class Option
    {
        public Option(BitmapSource image, string optionName)
        {
            Image = image;
            OptionName = optionName;
        }

        public BitmapSource Image { get; private set; }

        public string OptionName { get; private set; }
    }
}
