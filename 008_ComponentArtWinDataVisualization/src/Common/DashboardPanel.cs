/*
 * Adds a loading state to the dashboard panel: IsContentLoaded drives both a spinner from the
 * template and two visual state groups. Whenever IsContentLoaded or IsEnabled changes,
 * ChangeVisualState moves the control to Normal or Disabled and to ContentLoaded or
 * ContentNotLoaded. OnApplyTemplate looks up the spinner part and replays the current load state,
 * so a new template starts in step with the property.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Context for <see cref="DashboardPanel"/>.
    /// </summary>
    public class DashboardPanelContext : DashboardPanelBaseContext
    {
        
    }

    /// <summary>
    /// Main panel class for representing data. 
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "ContentLoaded", GroupName = "ContentLoadStates")]
    [TemplateVisualState(Name = "ContentNotLoaded", GroupName = "ContentLoadStates")]
    [ContentProperty("Content")]
    public class DashboardPanel : DashboardPanelBase
    {
        #region Public Static Fields

        /// <summary>
        /// Identifies the <see cref="IsContentLoaded"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsContentLoadedProperty = System.Windows.DependencyProperty.Register("IsContentLoaded", typeof(bool), typeof(DashboardPanel), new System.Windows.PropertyMetadata(true, OnIsContentLoadedChanged));

        #endregion

        #region Private Fields

        /// <summary>
        /// Null until a template supplies an element named Spinner of this type; every spinner call
        /// checks for null first.
        /// </summary>
        private Spinner spinner;

        #endregion

        #region Static Methods

        /// <summary>
        /// Initializes the <see cref="DashboardPanel"/> type.
        /// </summary>
        static DashboardPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DashboardPanel), new FrameworkPropertyMetadata(typeof(DashboardPanel)));
        }

        #endregion

        #region Life cycle
        public DashboardPanel()
        {
            // Enabled changes only switch visual states; they never touch the spinner.
            this.IsEnabledChanged += new System.Windows.DependencyPropertyChangedEventHandler(OnIsEnabledChanged);
            context = new DashboardPanelContext();
            // This runs before any template exists, when there are no template states to reach;
            // OnApplyTemplate applies the states again once the template is in place.
            ChangeVisualState(true);

   
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether the content has completed loading or not.
        /// </summary>
        public bool IsContentLoaded
        {
            get
            {
                return (bool)GetValue(IsContentLoadedProperty);
            }
            set
            {
                SetValue(IsContentLoadedProperty, value);
            }
        }

        private static void OnIsContentLoadedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanel oIsContentLoaded = (DashboardPanel)o;
            oIsContentLoaded.OnIsContentLoadedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void OnIsContentLoadedChanged(bool oldValue, bool newValue)
        {
            // Only newValue is read. False starts the spinner unless it is already running, and
            // true pauses it.
            if (spinner != null)
            {
                if (newValue == false)
                {
                    if (!spinner.IsRunning)
                        spinner.Start();
                }
                else
                {
                    spinner.Pause();
                }
            }

            // Visual states are updated even without a spinner, so templates that lack one still
            // switch between ContentLoaded and ContentNotLoaded.
            ChangeVisualState(true);
        }

        #region Data Bindings

        private DashboardPanelContext Context
        {
            get { return context as DashboardPanelContext; }
        }
        #endregion

        #region Visual States

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template swap drops the old spinner reference and picks up the new one, or null.
            spinner = GetTemplateChild("Spinner") as Spinner;

            // Replays the current value so a freshly applied template matches it. With
            // IsContentLoaded false, the first template makes the call (true, false) and the
            // spinner starts; later templates pass the same value twice, and since only newValue
            // is read the result is the same.
            OnIsContentLoadedChanged(firstTemplate ? !IsContentLoaded : IsContentLoaded, IsContentLoaded);
            firstTemplate = false;
        }

        #region Private Methods
        private bool firstTemplate = true;
        private void ChangeVisualState(bool useTransitions)
        {
            // Update the visual state of the control.
            if (IsEnabled)
                VisualStateManager.GoToState(this, "Normal", useTransitions);
            else
                VisualStateManager.GoToState(this, "Disabled", useTransitions);

            // The two state groups are independent, so both GoToState calls run every time; a
            // disabled panel that is still loading ends in Disabled and ContentNotLoaded.
            if (IsContentLoaded)
                VisualStateManager.GoToState(this, "ContentLoaded", useTransitions);
            else
                VisualStateManager.GoToState(this, "ContentNotLoaded", useTransitions);
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChangeVisualState(true);
        }
        #endregion


        #endregion

        #region IDisposable Members

        public override void Dispose()
        {
            
        }

        #endregion
    }
}
