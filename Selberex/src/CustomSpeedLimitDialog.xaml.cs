using System.Windows;

namespace Selberex
{
    /// <summary>
    /// Asks for a custom speed limit in kB/s.
    /// </summary>
    public partial class CustomSpeedLimitDialog : Window
    {
        public CustomSpeedLimitDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The entered limit in kB/s; only meaningful when ShowDialog returned true.
        /// </summary>
        public int SpeedLimit { get; private set; }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open until a whole number above zero is entered.
            int speedLimit;
            if (int.TryParse(speedLimitTextBox.Text, out speedLimit) && speedLimit > 0)
            {
                SpeedLimit = speedLimit;
                DialogResult = true;
            }
        }
    }
}
