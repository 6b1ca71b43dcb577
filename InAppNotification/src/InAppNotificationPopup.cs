/*
 * A WPF control that shows its text, button text, command and arrow margin inside a Popup laid
 * over a parent panel. Show sizes the control to the panel, derives ArrowMargin from the target
 * point, hooks the owning window's move, resize and activation events, and opens a new popup that
 * hosts this control. Those window handlers keep the popup's width, visibility and position in
 * step with the window. Close unhooks them and detaches the control from the popup so Show can be
 * called again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace InAppNotification
{
    public class InAppNotificationPopup : Control
    {

        static InAppNotificationPopup()
        {
            // Makes WPF look up a default style keyed by this type, so the control's visuals come
            // from a theme style rather than from this class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InAppNotificationPopup), new FrameworkPropertyMetadata(typeof(InAppNotificationPopup)));
        }

        /// <summary>
        /// Each Show creates a new popup and Close sets it back to null; the window handlers
        /// dereference it, so they rely on Show having run and Close not yet.
        /// </summary>
        private Popup _popup;

        #region Text Property
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(InAppNotificationPopup), new PropertyMetadata(default(string)));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        } 
        #endregion

        #region ButtonText
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(
            "ButtonText", typeof (string), typeof (InAppNotificationPopup), new PropertyMetadata(default(string)));

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        } 
        #endregion

        #region Command
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InAppNotificationPopup), new PropertyMetadata(default(ICommand)));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        } 
        #endregion

        #region ArrowMargin
        public static readonly DependencyProperty ArrowMarginProperty = DependencyProperty.Register(
            "ArrowMargin", typeof(Thickness), typeof(InAppNotificationPopup), new PropertyMetadata(default(Thickness)));

        public Thickness ArrowMargin
        {
            get { return (Thickness)GetValue(ArrowMarginProperty); }
            set { SetValue(ArrowMarginProperty, value); }
        }
        #endregion

        #region Public Methods
        private Panel _popupParent = null;
        public void Show(Panel parent, Point pointAt)
        {
            _popupParent = parent;

            this.Width = _popupParent.ActualWidth;
            this.Height = 100;

            // The left margin is pointAt.X minus 15, so X = 115 gives 100, and it goes negative
            // when X is below 15; the top margin is always 3.
            ArrowMargin = new Thickness(pointAt.X - 15, 3, 0, 0);

            // Show requires the panel to sit inside a Window, because the handlers are attached to
            // the result of GetWindow without a null check.
            var win = Window.GetWindow(_popupParent);
            win.LocationChanged += OnWindowOnLocationChanged;
            win.SizeChanged += OnWindowOnSizeChanged;
            win.Deactivated += OnWindowOnDeactivated;
            win.Activated += OnWindowOnActivated;

            _popup = new Popup();
            _popup.AllowsTransparency = true;
            _popup.PlacementTarget = parent;
            // With relative placement the popup's top-left is the panel's top-left plus the
            // offsets, so it starts at the panel's left edge and pointAt.Y below its top.
            _popup.Placement = PlacementMode.Relative;
            _popup.HorizontalOffset = 0;

            _popup.VerticalOffset = pointAt.Y;

            _popup.Width = this.Width;
            _popup.Height = this.Height;
            _popup.PopupAnimation = PopupAnimation.Fade;
            // A control can have only one logical parent, which is why Close clears Child before
            // the control can go into another popup.
            _popup.Child = this;
            _popup.IsOpen = true;
        }

        /// <summary>
        /// Only the width follows the panel on resize; the height stays at the 100 set in Show.
        /// </summary>
        private void OnWindowOnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Width = _popupParent.ActualWidth;
            _popup.Width = _popupParent.ActualWidth;
        }

        private void OnWindowOnActivated(object sender, EventArgs e)
        {
            _popup.IsOpen = true;
        }

        private void OnWindowOnDeactivated(object sender, EventArgs e)
        {
            // A Popup is its own top-level window, so it is hidden while the owning window is
            // inactive and reopened when that window is activated.
            _popup.IsOpen = false;
        }

        private void OnWindowOnLocationChanged(object sender, EventArgs e)
        {
            // A popup does not move with its window by itself; moving the offset by one and back
            // makes it recompute its position while leaving the offset unchanged.
            var offset = _popup.HorizontalOffset;
            _popup.HorizontalOffset = offset + 1;
            _popup.HorizontalOffset = offset;
        }

        public void Close()
        {
            // Close works before any Show and when called twice, because both steps first check
            // for null.
            if (_popupParent != null)
            {
                var win = Window.GetWindow(_popupParent);
                if (win != null)
                {
                    win.LocationChanged -= OnWindowOnLocationChanged;
                    win.SizeChanged -= OnWindowOnSizeChanged;
                    win.Deactivated -= OnWindowOnDeactivated;
                    win.Activated -= OnWindowOnActivated;
                }
            }
            if (_popup != null)
            {
                _popup.IsOpen = false;
                // The control is taken out of the old popup, so the next Show can host it again.
                _popup.Child = null;
                _popup = null;
            }
        } 
        #endregion
    }
}
