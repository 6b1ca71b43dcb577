using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.CommandWpf;

namespace Selberex.Panes
{
    public class CopyrightPopup
    {
        private readonly Popup _popup;

        public CopyrightPopup()
        {
            Grid grid = new Grid
                        {
                            Margin = new Thickness(10)
                        };
            grid.Children.Add(new Selberex.Util.CopyrightPopup());

            _popup = new Popup
                          {
                              Width = 300,
                              Height = 200,
                              AllowsTransparency = true,
                              Placement = PlacementMode.Mouse,
                              PopupAnimation = PopupAnimation.Fade,
                              Child = grid
                          };


            Show = new RelayCommand(() => { _popup.IsOpen = true; });
            Hide = new RelayCommand(() => { _popup.IsOpen = false; });
        }

        public RelayCommand Hide { get; private set; }
        public RelayCommand Show { get; private set; }
    }
}
