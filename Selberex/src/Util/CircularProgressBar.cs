namespace Selberex.Util
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Default of 1000 means the spinner waits one second after becoming visible before it
        /// starts turning.
        /// </summary>
        public static readonly DependencyProperty StartupDelayProperty = DependencyProperty.Register("StartupDelay", typeof(int), typeof(CircularProgressBar), new PropertyMetadata(1000));

        /// <summary>
        /// Default of 60 gives one full rotation per second; ten ticks of 36 degrees make a
        /// rotation, so each tick is 100 ms.
        /// </summary>
        public static readonly DependencyProperty RotationsPerMinuteProperty = DependencyProperty.Register("RotationsPerMinute", typeof(double), typeof(CircularProgressBar), new PropertyMetadata(60d));

        private readonly DispatcherTimer _animationTimer;

        /// <summary>
        /// Circular Progress Bar - a spinning visual used to indicate activity
        /// </summary>
        public CircularProgressBar()
        {
            this.InitializeComponent();

            // The timer runs on this control's dispatcher, so Tick handlers run on the UI thread
            // and may touch SpinnerRotate and Opacity directly.
            _animationTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
        }

        /// <summary>
        /// Gets or sets the delay in milliseconds before the center spinner begins spinning
        /// </summary>
        public int StartupDelay
        {
            get { return (int)GetValue(StartupDelayProperty); }
            set { SetValue(StartupDelayProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number of Rotations Per Minute.
        /// </summary>        
        public double RotationsPerMinute
        {
            get { return (double)GetValue(RotationsPerMinuteProperty); }
            set { SetValue(RotationsPerMinuteProperty, value); }
        }

        /// <summary>
        /// Pauses before spinning to give impression of action when first requesting data.
        /// </summary>
        private void StartDelay()
        {
            // StartupDelay is read as milliseconds; a TimeSpan built from days, hours, minutes,
            // seconds and milliseconds accepts values above 999.
            _animationTimer.Interval = new TimeSpan(0, 0, 0, 0, this.StartupDelay);
            // The same timer first fires StartSpinning once, then is switched to
            // HandleAnimationTick, so only one handler should be attached at a time.
            _animationTimer.Tick += this.StartSpinning;

            _animationTimer.Start();
        }

        /// <summary>
        /// Begins the spinning animation
        /// </summary>
        private void StartSpinning(object sender, EventArgs e)
        {
            // Stop and detach before reusing the timer, otherwise StartSpinning would fire again
            // each interval and attach HandleAnimationTick repeatedly.
            _animationTimer.Stop();
            _animationTimer.Tick -= this.StartSpinning;

            // One tick per tenth of a rotation; at 60 RPM this is 60000 / 60 / 10 = 100 ms. A
            // RotationsPerMinute of zero divides to infinity and the int cast does not give a
            // usable interval.
            _animationTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)(60000 / this.RotationsPerMinute / 10));
            _animationTimer.Tick += this.HandleAnimationTick;

            _animationTimer.Start();

            this.Opacity = 1.0;
        }

        /// <summary>
        /// Stops the spinning animation
        /// </summary>
        private void StopSpinning()
        {
            _animationTimer.Stop();
            // Hidden before the startup delay ran out, StartSpinning is still attached.
            _animationTimer.Tick -= this.StartSpinning;
            _animationTimer.Tick -= this.HandleAnimationTick;

            this.Opacity = 0;
        }

        /// <summary>
        /// Updates the rotation transform to rotate the spinner
        /// </summary>
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Ten steps of 36 degrees complete a turn; the modulo keeps the angle within 0 to 359.
            this.SpinnerRotate.Angle = (this.SpinnerRotate.Angle + 36) % 360;
        }

        /// <summary>
        /// Initializes the spinner 
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            SetPosition(this.C0, 0);
            SetPosition(this.C1, 1);
            SetPosition(this.C2, 2);
            SetPosition(this.C3, 3);
            SetPosition(this.C4, 4);
            SetPosition(this.C5, 5);
            SetPosition(this.C6, 6);
            SetPosition(this.C7, 7);
            SetPosition(this.C8, 8);
        }

        /// <summary>
        /// Sets the position of each of the ellipses in the spinner relative to the center
        /// </summary>
        private void SetPosition(Ellipse ellipse, double sequence)
        {
            // The 120 by 120 canvas holds 20-wide ellipses, so a 50 radius around the point (50,
            // 50) keeps every ellipse inside it.
            const double radius = 50;

            // Positions are 0.2π radians (36 degrees) apart, matching the rotation step; sequence
            // 0 sits at the top because sin(π) = 0 and cos(π) = -1, giving Left 50 and Top 0.
            ellipse.SetValue(Canvas.LeftProperty, radius + (Math.Sin(Math.PI * ((.2 * sequence) + 1)) * radius));
            ellipse.SetValue(Canvas.TopProperty, radius + (Math.Cos(Math.PI * ((.2 * sequence) + 1)) * radius));
        }

        /// <summary>
        /// Stop the animation when unloaded.
        /// </summary>
        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            this.StopSpinning();
        }

        /// <summary>
        /// Start/Stop the animation when Visibile changes
        /// </summary>
        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The designer raises visibility changes too; returning here keeps the timer from
            // running at design time.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                // Each time the control becomes visible the one-off delay begins before spinning.
                this.StartDelay();
            }
            else
            {
                this.StopSpinning();
            }
        }
    }
}
