/*
 * Shows a spinning image while work is in progress. The template supplies a Storyboard named
 * Rotation, the Grid it animates and the image. Start, Pause and Stop drive the storyboard against
 * that grid, and Stop also arms a one-shot DispatcherTimer that collapses the control after
 * CollapseDelay milliseconds. The _running flag records the last call, so a template applied later
 * can restore a paused state, and RotationLoopDuration is copied onto the storyboard's first
 * timeline.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.IO.IsolatedStorage;


namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Spinner shows a rotating spinner image
    /// </summary>
    public class Spinner : Control
    {
        /// <summary>
        /// Identifies the DependencyProperty property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Spinner), null);

        /// <summary>
        /// Identifies the DependencyProperty property.
        /// </summary>
        public static readonly DependencyProperty RotationLoopDurationProperty =
            DependencyProperty.Register("RotationLoopDuration", typeof(int), typeof(Spinner), new PropertyMetadata(600, OnRotationLoopDurationPropertyChanged));
        
        private Storyboard _rotation;
        private Image _image;
        private Grid _rotatingPanel;
        private DispatcherTimer _removeSpinner;
        /// <summary>
        /// Starts true, so OnApplyTemplate leaves the animation alone unless Pause or Stop ran
        /// first.
        /// </summary>
        private bool _running = true;


        /// <summary>
        /// Initializes a new instance of the Spinner class.
        /// </summary>
        public Spinner() {
            DefaultStyleKey = typeof(Spinner);
            this.CollapseDelay = 1; // milliseconds
        }

        
        /// <summary>
        /// Called when the template is applied.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Falls back to an image embedded in this assembly only when no Source was set, so an
            // image the user supplied survives re-templating.
            if (this.Source == null)
            {
                var converter = new ImageSourceConverter();
                this.Source = converter.ConvertFromString("pack://application:,,,/ComponentArt.Win.DataVisualization.Common;component/Assets/images/spinner.png") as ImageSource;
            }
            _rotation = GetTemplateChild("Rotation") as Storyboard;
            // A direct cast, so a RotatingPanel part of another type throws, while a missing
            // Rotation part just leaves Start, Pause and Stop without effect on the animation.
            _rotatingPanel = (Grid)GetTemplateChild("RotatingPanel");
            if (_rotation != null) {
                if (_rotation.Children.Count > 0)
                {
                    _rotation.Children[0].Duration = new Duration(TimeSpan.FromMilliseconds(RotationLoopDuration));
                }
                // A Pause or Stop issued before the template existed is replayed as a pause. It is
                // queued on the dispatcher, so it runs after this template pass rather than during
                // it.
                if (!_running)
                    Dispatcher.BeginInvoke(new Action(() => { Pause(); } ));
            }

            _image = (Image)GetTemplateChild("SpinnerImage");
            _image.SizeChanged += image_SizeChanged;
        }

        private void image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double dx = Math.Max(0, e.NewSize.Width - _image.DesiredSize.Width);
            double dy = Math.Max(0, e.NewSize.Height - _image.DesiredSize.Height);
            if (dx > 0 || dy > 0)
            {
                _image.Margin = new Thickness(-dx / 2, -dy / 2, -dx / 2, -dy / 2);
            }
        }
        /// <summary>
        /// Starts spinning.
        /// </summary>
        public void Start() {

            if (_rotation != null) {
                // Begin restarts the storyboard controllably against the panel, which the Resume,
                // Pause and Stop calls require; Start therefore always begins again from the first
                // frame.
                _rotation.Begin(_rotatingPanel, true);
                _rotation.Resume(_rotatingPanel);
            }
            if (_removeSpinner != null)
                _removeSpinner.Stop();
            Visibility = Visibility.Visible;
            _running = true;
        }

        /// <summary>
        /// Pauses spinning.
        /// </summary>
        public void Pause() {
            if (_rotation != null) {
                // Restarting and then pausing leaves the rotation at its starting angle rather
                // than where it was.
                _rotation.Begin(_rotatingPanel, true);
                _rotation.Pause(_rotatingPanel);
            }
            _running = false;
        }

        /// <summary>
        /// Stops spinning and hides the control.
        /// </summary>
        public void Stop() {
            if (_rotation != null) {
                _rotation.Begin(_rotatingPanel, true);
                _rotation.Stop(_rotatingPanel);
            }
            // The timer is created once and reused. Each Stop resets its interval and restarts it,
            // and the tick handler stops it again, so it fires once per Stop.
            if (_removeSpinner == null)
            {
                _removeSpinner = new DispatcherTimer();
                _removeSpinner.Tick += _removeSpinner_Tick;
            }
            _removeSpinner.Interval = TimeSpan.FromMilliseconds(CollapseDelay);
            _removeSpinner.Start();
            _running = false;
        }


        /// <summary>
        /// Gets or sets how long to wait before making Visibility = Collapsed.  This
        /// is useful for ensuring that subsequent Starts occur before the minimal rotation of the spinner
        /// becomes visible, for instance during fast asynchronous operations.
        /// </summary>
        private int CollapseDelay
        {
            get; set;
        }

        void _removeSpinner_Tick(object sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
            _removeSpinner.Stop();    
        }

        /// <summary>
        /// Gets whether the rotation is running.
        /// </summary>
        public bool IsRunning {
            get { return _running; }
        }

        /// <summary>
        /// Gets or sets the Source for the spinner.
        /// </summary>
        public ImageSource Source {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }


        /// <summary>
        /// Gets or sets the length of time (msec) of the spinner rotation.
        /// </summary>
		public int RotationLoopDuration
		{
			get { return (int)GetValue(RotationLoopDurationProperty); }
			set { SetValue(RotationLoopDurationProperty, value); }
		}

		private static void OnRotationLoopDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var s = d as Spinner;
			if (s != null) s.OnRotationLoopDurationChanged();
		}

		/// <summary>
		/// Takes effect only when the storyboard has exactly one child, whereas OnApplyTemplate
		/// sets the first child whenever any exist. Before templating, the new value is picked up
		/// by OnApplyTemplate.
		/// </summary>
		private void OnRotationLoopDurationChanged()
		{
			if ((_rotation != null) && (_rotation.Children.Count == 1))
				_rotation.Children[0].Duration = new Duration(TimeSpan.FromMilliseconds(this.RotationLoopDuration));
		}

	}

}
