using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// base class for elements placed in the main chart area (shapes, axes)
    /// </summary>
    public abstract class MainChartAreaMember : ChartAreaMember, INotifyPropertyChanged
    {
        /// <summary>
        /// Subclasses can write this field directly, which skips the Context setter and its
        /// PropertyChanged notification.
        /// </summary>
        protected IMainChartAreaMemberContext context; // context is needed for all shapes

        #region contructor

        /// <summary>
        /// Only intended for internal use.
        /// </summary>
        protected MainChartAreaMember()
        {
        }

        #endregion

        #region axes controlled by this shape

        #region y axis

        /// <summary>
        /// YAxisId dependency property, used to maintain the YAxisId value.
        /// </summary>
        public static readonly DependencyProperty YAxisIdProperty =
            DependencyProperty.Register(
                 "YAxisId",
                 typeof(string),                
                 typeof(MainChartAreaMember),
                 new PropertyMetadata("YAxis", OnYAxisIdChanged));

        /// <summary>
        /// Gets or sets the ID of the y axis that handles the mapping of values.
        /// </summary>
        public string YAxisId
        {
            // Defaults to "YAxis" when never set; the id is looked up through Context.GetAxis on
            // every read of YAxis, so a change takes effect the next time the axis is prepared.
            get { return (string)GetValue(YAxisIdProperty); }
            set { SetValue(YAxisIdProperty, value); }
        }

        /// <summary>
        /// Callback during the YAxisIdProperty for the MainChartAreaMember. Doesnt do anything.
        /// </summary>
        /// <param name="o">The invoking object.</param>
        /// <param name="e">Event argument that contains old and new value for the PropertyChanged.</param>
        private static void OnYAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {                
        }
        #endregion

        #endregion

        #region context

        /// <summary>
        /// Gets or sets the context in which to render.
        /// </summary>
        public virtual IMainChartAreaMemberContext Context
        {
            get { return context; }
            // PropertyChanged is raised on every set, even when the same context is assigned
            // again.
            set { context = value;
                RaisePropertyChangedEvent("Context");
            }
        }

        #endregion

        #region Mapping

        /// <summary>
        /// Gets the coordinates mapping object for this chart area member (may be null). 
        /// Will return null until the <see cref="Context"/> is set.
        /// </summary>
        public ChartCoordinatesMapping CoordinatesMapping
        {
            get
            {
                // Stays null until a context is supplied through CreateVisual or the Context
                // setter.
                if (Context != null)
                {
                    return Context.CoordinatesMapping;
                }
                return null;
            }
        }
        #endregion

        #region property change

        /// <summary>
        /// Raised when a property of the element changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event when called.
        /// </summary>
        /// <param name="propertyName">The property that has changed.</param>
        protected void RaisePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region mouse interaction

        /// <summary>
        /// Responds when the mouse enters the area of this element.
        /// </summary>
        /// <param name="position">The position of the mouse relative to the chart area.</param>
        public virtual void OnMouseEnter(Point position)
        {
        }

        /// <summary>
        /// Responds when the mouse leaves the area of this element.
        /// </summary>
        /// <param name="position">position of the mouse relative to the chart area.</param>
        public virtual void OnMouseLeave(Point position)
        {
        }

        /// <summary>
        /// Responds when the mouse is moved over this element.
        /// </summary>
        /// <param name="position">position of the mouse relative to the chart area</param>
        public virtual void OnMouseMove(Point position)
        {
        }

        /// <summary>
        /// Responds when the left mouse button is pressed on this element.
        /// </summary>
        /// <param name="position">position of the mouse relative to the chart area</param>
        public virtual void OnMouseLeftButtonDown(Point position)
        {
        }

        /// <summary>
        /// Responds when the left mouse button is released on this element.
        /// </summary>
        /// <param name="position">position of the mouse relative to the chart area</param>
        public virtual void OnMouseLeftButtonUp(Point position)
        {
        }

        /// <summary>
        /// Responds when the right mouse button is pressed on this element.
        /// </summary>
        /// <param name="position">position of the mouse relative to the chart area</param>
        public virtual void OnMouseRightButtonDown(Point position)
        {
        }

        /// <summary>
        /// Responds when the right mouse button is released on this element.
        /// </summary>
        /// <param name="position">position of the mouse relative to the chart area</param>
        public virtual void OnMouseRightButtonUp(Point position)
        {
        }
        #endregion

        #region build visual

        /// <summary>
        /// Creates the visual for this element.
        /// </summary>
        internal override void BuildVisual()
        {
        }

        /// <summary>
        /// true if all preconditions for correctly building the visual of this member are met.
        /// </summary>
        protected bool CanBuildVisual
        {
            get
            {
                // Chart is checked before its MeasuringGrid is read, so a detached member yields
                // false instead of failing.
                return Context != null && this.Chart != null && this.Chart.MeasuringGrid != null;
            }
        }

        #endregion

        #region fast acess stuff

        /// <summary>
        /// Shortcut to the x axis.
        /// </summary>
        internal Axis XAxis { get { return Context.Chart.XAxis; } }
        
        /// <summary>
        /// Shortcut to the y axis.
        /// </summary>
        internal Axis YAxis { get { return Context.GetAxis(YAxisId); } }

        #endregion

        /// <summary>
        /// Creates the visual for the main chart area member.
        /// </summary>
        /// <param name="context">The context in which to render.</param>
        public override void CreateVisual(object context)
        {
            // The as cast leaves Context null when the argument is not an
            // IMainChartAreaMemberContext, instead of throwing; assigning through the property
            // also raises PropertyChanged.
            this.Context = context as IMainChartAreaMemberContext;

            // The y axis mapping is set before building, so the visual maps values through the
            // axis named by YAxisId.
            PrepareYAxis();
            BuildVisual();
        }

        /// <summary>
        /// Checks whether the axis that handles the mapping for y values for this member exists or not.
        /// Also initialize the properties of that axis and set the axis mapping for the coordinate mapping container.
        /// </summary>
        protected void PrepareYAxis()
        {
            // The axis is resolved by id each time this runs, so members with different YAxisId
            // values can share one chart with separate y axes.
            Axis yAxis = this.YAxis;
            if (yAxis == null)
            {
                // A missing axis is reported through the shared exception handler, with a message
                // naming the member's type and the requested axis id.
                Utils.ExceptionHandler(this, new Exception("Cannot draw a(n) '" + this.GetType().Name + "' because y-Axis '" + this.YAxisId + "' doesn't exist"));
            }
            
            // Points this member's coordinate mapping at the chosen axis, so its y values are
            // placed according to that axis's range.
            this.CoordinatesMapping.YAxisMapping = yAxis.AxisMapping;            
        }

    }
}
