using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// An animated, rotating loading (progress) indicator.
    /// </summary>
    /// <example>
    /// To import: 
    /// <code class="example">
    /// &lt;UserControl xmlns:spinner="clr-namespace:ComponentArt.Silverlight.UI.Utils;assembly=ComponentArt.Silverlight.UI.Common" </code> 
    /// <para> </para>
    /// To use (simple): 
    /// <code class="example">
    /// &lt;spinner:Spinner Graphic="ArrowheadLarge" x:Name="mySpinner" /&gt;
    /// </code>
    /// <para> </para>
    /// To control: 
    /// <code class="example">
    /// mySpinner.Start();
    /// </code>
    /// <para> </para>
    /// To use (enhanced): 
    /// <code class="example">
    /// &lt;spinner:Spinner RotationLoopDuration="325" Graphic="ArrowheadMedium" x:Name="mySpinner" /&gt;
    /// </code>
    /// </example>
    public class Spinner : Control
    {
        // Storyboard to animate (rotate)
        private Storyboard _rotation;
        // Image that displays the spinner
        private Image _image;
        // Used to delay fading after Stop() and to then remove the spinner from display (control is collapsed)
        private DispatcherTimer _removeSpinner;
        // Set to false after Pause() or Stop(), to true after Start()
        private bool _running = true;
        // Milliseconds after Stop() when control is removed from display
        private int CollapseDelay { get; set; }

        #region Constructor, Overrides

        /// <summary>
        /// Constructor.
        /// </summary>
        public Spinner()
        {
            // The default template is looked up by this type key.
            this.DefaultStyleKey = typeof(Spinner);
            // One millisecond, so Stop() collapses the control almost at once.
            this.CollapseDelay = 1;
        }

        /// <summary>
        /// Overridden from base-class FrameworkElement.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // if no image is specified, load one upon instantiation
            if (Source == null)
            {
                ImageSourceConverter isc = new ImageSourceConverter();
                // The resource file name follows the Graphic enum member name. Renaming a member
                // requires a matching asset.
                Source = (ImageSource)isc.ConvertFromString("/ComponentArt.Silverlight.UI.Common;component/Assets/Spinner/" + this.Graphic.ToString() + ".png");
            }

            // for animation
            _rotation = (Storyboard)GetTemplateChild("Rotation");
            if (_rotation != null)
            {
                Timeline tl = Visual.FindAnimationByName(_rotation, "RotationAnimation");
                // The template duration is replaced so that RotationLoopDuration set before the
                // template applies still takes effect.
                if (tl != null) tl.Duration = new Duration(TimeSpan.FromMilliseconds(RotationLoopDuration));

                // Pause() called before the template existed had no storyboard to act on, so it is
                // applied here.
                if (!_running)
                {
                    _rotation.Pause();
                }
            }

            // The template must supply an Image named SpinnerImage. Without it this line throws.
            _image = (Image)GetTemplateChild("SpinnerImage");
            _image.SizeChanged += new SizeChangedEventHandler(image_SizeChanged);
        }

        /// <summary>
        /// Negative margins, half the overflow on each side, let the image grow past its slot while
        /// staying centred. For example, a new width of 40 against a desired width of 30 gives -5
        /// on the left and right.
        /// </summary>
        private void image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Image needs to be re-sized so it is not cropped. It has to be centered
            // on both X and Y; the SizeChanged event is used for this.
            double margin_x = Math.Max(0, e.NewSize.Width - _image.DesiredSize.Width);
            double margin_y = Math.Max(0, e.NewSize.Height - _image.DesiredSize.Height);

            if (margin_x > 0 || margin_y > 0)
                _image.Margin = new Thickness(-1 * margin_x / 2.0, -1 * margin_y / 2.0, -1 * margin_x / 2.0, -1 * margin_y / 2.0);
        }

        #endregion

        #region Public Properties and Events (methods and props)
        /// <summary>
        /// Starts, or resumes, the spinner animation
        /// </summary>
        public void Start()
        {
            // Resume only continues a paused storyboard, so a stopped one is begun again.
            // Visibility is restored because Stop() collapses the control.
            if (_rotation != null)
            {
                if (_rotation.GetCurrentState() == ClockState.Stopped) _rotation.Begin();
                else _rotation.Resume();
            }
            // A pending collapse from an earlier Stop() would hide the restarted spinner.
            if (_removeSpinner != null) _removeSpinner.Stop();
            this.Visibility = Visibility.Visible;
            this._running = true;
        }

        /// <summary>
        /// Pause the spinner animation
        /// </summary>
        public void Pause()
        {
            if (_rotation != null) _rotation.Pause();
            this._running = false;
        }
        
        /// <summary>
        /// Stop the spinner animation
        /// </summary>
        public void Stop()
        {
            if (_rotation != null) _rotation.Stop();

            // The timer is created once and reused, so repeated Stop() calls do not add more Tick
            // handlers.
            if (_removeSpinner == null)
            {
                _removeSpinner = new DispatcherTimer();
                _removeSpinner.Tick += new EventHandler(_removeSpinner_Tick);
            }
            _removeSpinner.Interval = TimeSpan.FromMilliseconds(CollapseDelay);
            _removeSpinner.Start();

            this._running = false;
        }

        /// <summary>
        /// Fires when the Stop() method has been called and the collapse delay has elapsed
        /// </summary>
        private void _removeSpinner_Tick(object sender, EventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
            _removeSpinner.Stop();
        }

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Spinner), null);
        /// <summary>
        /// Defaults to 600 ms per full turn.
        /// </summary>
        public static readonly DependencyProperty RotationLoopDurationProperty = DependencyProperty.Register("RotationLoopDuration", typeof(int), typeof(Spinner), 
                                            new PropertyMetadata(600, new PropertyChangedCallback(OnRotationLoopDurationPropertyChanged)));

        /// <summary>
        /// Accessor to identify if control is currently spinning
        /// </summary>
        public bool IsRunning { get { return _running; } }

        /// <summary>
        /// Graphic (image) of Spinner control. Normal or Large preferred at this point.
        /// </summary>
        public SpinnerGraphic Graphic { get; set; }

        /// <summary>
        /// The image source of the Spinner. Leave blank to view the spinner image corresponding to the Graphic member.
        /// </summary>
        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }

        /// <summary>
        /// Time (ms) a spinner should take to loop around one cycle (rotate around once)
        /// </summary>
        public int RotationLoopDuration { get { return (int)GetValue(RotationLoopDurationProperty); } set { SetValue(RotationLoopDurationProperty, value); } }
        private static void OnRotationLoopDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Spinner t = d as Spinner;
            if (t != null)
                t.OnRotationLoopDurationChanged();
        }
        private void OnRotationLoopDurationChanged()
        {
            // Unlike OnApplyTemplate, there is no null check here on the found animation.
            if (_rotation != null) Visual.FindAnimationByName(_rotation, "RotationAnimation").Duration = new Duration(TimeSpan.FromMilliseconds(RotationLoopDuration));
        }
        #endregion
    }
}
