using System;
using System.Reflection;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// This element represents the style for a tree map level.
    /// </summary>
    public class TreeMapLevel : DependencyObject
    {
        #region Group dependency property

        /// <summary>
        /// TreeMapLevel.GroupPath dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupPathProperty =
            DependencyProperty.Register("GroupPath",
            typeof(string), typeof(TreeMapLevel),
            new PropertyMetadata(OnGroupPathChanged));

        /// <summary>
        /// Gets or sets the GroupPath of this TreeMapLevel.
        /// </summary>
        public string GroupPath
        {
            get
            {
                return (string)GetValue(GroupPathProperty);
            }

            set
            {
                SetValue(GroupPathProperty, value);
            }
        }

        /// <summary>
        /// GroupPath, Visible, DataTemplate, HeaderTemplate, Gap and HeaderHeight all route their
        /// changes through UpdateVusual, so any of them redraws the owning control and the tree
        /// map.
        /// </summary>
        private static void OnGroupPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel level = (TreeMapLevel)o;
            level.UpdateVusual();
        }

        #endregion

        #region Visible dependency property

        /// <summary>
        /// TreeMapLevel.Visible dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible",
            typeof(bool), typeof(TreeMapLevel),
            new PropertyMetadata(true, OnVisibleChanged));

        /// <summary>
        /// Gets or sets the Visible of this TreeMapLevel.
        /// </summary>
        public bool Visible
        {
            // Defaults to true. A node with no Level counts as not visible, whatever this is set
            // to.
            get
            {
                return (bool)GetValue(VisibleProperty);
            }

            set
            {
                SetValue(VisibleProperty, value);
            }
        }

        private static void OnVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel level = (TreeMapLevel)o;
            level.UpdateVusual();
        }

        #endregion

        #region DataTemplate dependency property

        /// <summary>
        /// TreeMapLevel.DataTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("DataTemplate",
            typeof(DataTemplate), typeof(TreeMapLevel),
            new PropertyMetadata(OnTemplateChanged));

        /// <summary>
        /// Gets or sets the Template of this TreeMapLevel.
        /// </summary>
        public DataTemplate DataTemplate
        {
            // The property is registered under the name "DataTemplate", not the field name
            // TemplateProperty. Bindings and styles must use "DataTemplate".
            get
            {
                return (DataTemplate)GetValue(TemplateProperty);
            }

            set
            {
                SetValue(TemplateProperty, value);
            }
        }

        private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel level = (TreeMapLevel)o;
            level.UpdateVusual();
        }

        #endregion

        #region HeaderTemplate dependency property

        /// <summary>
        /// TreeMapLevel.HeaderTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate",
            typeof(DataTemplate), typeof(TreeMapLevel),
            new PropertyMetadata(OnHeaderTemplateChanged));

        /// <summary>
        /// Gets or sets the HeaderTemplate of this TreeMapLevel.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get
            {
                return (DataTemplate)GetValue(HeaderTemplateProperty);
            }

            set
            {
                SetValue(HeaderTemplateProperty, value);
            }
        }

        private static void OnHeaderTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel level = (TreeMapLevel)o;
            level.UpdateVusual();
        }

        #endregion

        #region Gap dependency property

        /// <summary>
        /// TreeMapLevel.Gap dependency property.
        /// </summary>
        public static readonly DependencyProperty GapProperty =
            DependencyProperty.Register("Gap",
            typeof(int), typeof(TreeMapLevel),
            new PropertyMetadata(OnGapChanged));

        /// <summary>
        /// Gets or sets the Gap of this TreeMapLevel.
        /// </summary>
        public int Gap
        {
            // No default is given, so this starts at 0. ComputeRectanglePartition reads it through
            // TreeMap.Levels indexed by the splitting node's Depth. It removes this many units
            // between the two halves at each split.
            get
            {
                return (int)GetValue(GapProperty);
            }

            set
            {
                SetValue(GapProperty, value);
            }
        }

        private static void OnGapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel level = (TreeMapLevel)o;
            level.UpdateVusual();
        }

        #endregion

        #region ShowAnnotation dependency property

        /// <summary>
        /// TreeMapLevel.ShowAnnotation dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAnnotationProperty =
            DependencyProperty.Register("ShowAnnotation",
            typeof(bool), typeof(TreeMapLevel),
            new PropertyMetadata(OnShowAnnotationChanged));

        /// <summary>
        /// Gets or sets the ShowAnnotation dependency property.
        /// </summary>
        public bool ShowAnnotation
        {
            get
            {
                return (bool)GetValue(ShowAnnotationProperty);
            }

            set
            {
                SetValue(ShowAnnotationProperty, value);
            }
        }

        private static void OnShowAnnotationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel level = (TreeMapLevel)o;
        }

        #endregion

        #region HeaderHeight dependency property

        /// <summary>
        /// TreeMapLevel.HeaderHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight",
            typeof(double), typeof(TreeMapLevel),
            new PropertyMetadata(0.0, OnHeaderHeightChanged));

        /// <summary>
        /// Gets or sets the HeaderHeight dependency property.
        /// </summary>
        public double HeaderHeight
        {
            // The node's Rect setter reserves this much at the top before laying out children,
            // even when HeaderTemplate is null. The header itself is drawn only when a template is
            // set. It is clamped to the node's height in both places.
            get
            {
                return (double)GetValue(HeaderHeightProperty);
            }

            set
            {
                SetValue(HeaderHeightProperty, value);
            }
        }

        private static void OnHeaderHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel level = (TreeMapLevel)o;
            level.UpdateVusual();
        }

        #endregion

        /// <summary>
        /// Raised before the tree map is invalidated, so listeners see the change first.
        /// </summary>
        internal EventHandler UpdateControlVisual;

        internal PropertyInfo CategoryPropertyInfo { get; set; }
        /// <summary>
        /// While this is null, level changes only raise UpdateControlVisual and do not invalidate
        /// any tree map.
        /// </summary>
        internal TreeMap TreeMap { get; set; }

        /// <summary>
        /// Both targets are null-checked, so a level that is not yet attached can change without
        /// side effects beyond the event.
        /// </summary>
        private void UpdateVusual()
        {
            if (UpdateControlVisual != null)
            {
                UpdateControlVisual(this, EventArgs.Empty);
            }
            if (TreeMap != null)
            {
                TreeMap.InvalidateTreeVisual();
            }
        }
    }
}
