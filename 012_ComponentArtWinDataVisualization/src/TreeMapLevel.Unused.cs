/*
 * Describes one nesting level of the tree map: its grouping path, visibility, cell and header
 * templates, annotation, gap between children, header height and the value-to-color scale for node
 * backgrounds. Property changes go back to the owning tree map at three strengths. A new GroupPath
 * reprocesses the data source, and Visible invalidates the tree structure. Template, annotation,
 * gap and header height changes go through UpdateVusual, which raises UpdateControlVisual and then
 * invalidates only the visual. TreeMap stays null until the owner sets it, and every notification
 * checks for that, so a detached level can be configured without side effects.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;
using System.Security.AccessControl;
using System.Collections.Generic;



namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// TreeMapLevel defines how a group of nodes is displayed.
    /// TreeMapLevel can define the colors of nodes using DefaultGradientColors or ValueToColors
    /// TreeMapLevel can define cell and header appearance using DataTemplate and HeaderTemplate
    /// </summary>
    public class TreeMapLevel : FrameworkElement
    {
        /// <summary>
        /// UpdateVusual raises this before invalidating the tree map's visual, so a listener sees
        /// template, annotation, gap and header height changes even while TreeMap is null.
        /// </summary>
        internal EventHandler UpdateControlVisual;

        /// <summary>
        /// Identifies the GroupPath dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupPathProperty =
            DependencyProperty.Register("GroupPath", typeof(string), typeof(TreeMapLevel), new PropertyMetadata(null, OnGroupPathChanged));

        /// <summary>
        /// Identifies the Visible dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(bool), typeof(TreeMapLevel), new PropertyMetadata(true, OnVisibleChanged));

        /// <summary>
        /// Identifies the DataTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("DataTemplate", typeof(DataTemplate), typeof(TreeMapLevel), new PropertyMetadata(null, OnTemplateChanged));

        /// <summary>
        /// Identifies the HeaderTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(TreeMapLevel), new PropertyMetadata(null, OnHeaderTemplateChanged));

        /// <summary>
        /// Identifies the NodeAnnotation dependency property.
        /// </summary>
        public static readonly DependencyProperty NodeAnnotationProperty =
            DependencyProperty.Register("NodeAnnotation", typeof(TreeMapNodeAnnotation), typeof(TreeMapLevel), new PropertyMetadata(null, OnNodeAnnotationChanged));

        /// <summary>
        /// Identifies the Gap dependency property.
        /// </summary>
        public static readonly DependencyProperty GapProperty =
            DependencyProperty.Register("Gap", typeof(int), typeof(TreeMapLevel), new PropertyMetadata(0, OnGapChanged));
        /// <summary>
        /// Identifies the ShowAnnotation dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAnnotationProperty =
            DependencyProperty.Register("ShowAnnotation", typeof(bool), typeof(TreeMapLevel), new PropertyMetadata(false, OnShowAnnotationChanged));

        /// <summary>
        /// Identifies the HeaderHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(TreeMapLevel), new PropertyMetadata(0.0, OnHeaderHeightChanged));


        /// <summary>
        /// Backs UseDefaultGradientColorMapping; the setter only stores the flag and triggers
        /// nothing itself.
        /// </summary>
        private bool useDefaultGradientColorMapping;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeMapLevel"/> class. 
        /// </summary>
        public TreeMapLevel()
        {
            // The scale starts with no entries, and TreeMapNode.ComputeBrush uses it only once
            // Count is above zero, so nodes take palette colors until entries are added.
            ValueToBackgroundColorMapping = new ValueToColorMappings();
            ValueToBackgroundColorMapping.InterpolationMode = ValueToColorInterpolationMode.Linear;
            
            // Assigning here gives every level its own annotation object instead of one shared
            // through the property default. The change callback has no effect yet, because neither
            // UpdateControlVisual nor TreeMap is set.
            NodeAnnotation = new TreeMapNodeAnnotation();
        }

        /// <summary>
        /// Gets or sets the group path. Single dimensional groups are defined by the group name.
        /// /// while multidimensional groups can be defined by the path of the collection name
        /// and the name of the group in the collection. If the collection is not specified, 
        /// the members argument is used. If no members argument is specified, the path is assumed
        /// to be a group name that occurs in the root level of the data.
        /// </summary>
        /// <value>The group path.</value>
        public string GroupPath
        {
            get { return (string)GetValue(GroupPathProperty); }
            set { SetValue(GroupPathProperty, value); }
        }

        /// <summary>
        /// Handles a change in GroupPath
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnGroupPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // A new grouping path changes how input data is split into nodes, so an attached level
            // asks the tree map to reprocess its whole data source rather than just redraw.
            TreeMapLevel tml = (TreeMapLevel)o;
            if (tml.TreeMap != null)
            {
                tml.TreeMap.ProcessDataSource();
            }
            else
            {
                // With no tree map attached, UpdateTreeStructure checks TreeMap again and returns
                // without doing anything.
                tml.UpdateTreeStructure();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the level is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }
        /// <summary>
        /// Handles a change in Visible
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Visibility counts as a structural change, so the tree map rebuilds its node
            // structure instead of only refreshing visuals.
            TreeMapLevel tml = (TreeMapLevel)o;
            tml.UpdateTreeStructure();
        }

        /// <summary>
        /// Gets or sets the data template used to render nodes.
        /// </summary>
        /// <value>The data template.</value>
        public DataTemplate DataTemplate
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        /// <summary>
        /// Handles a change in the node data template.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // A template change only needs new elements, not new nodes, so the lighter visual
            // refresh is used.
            TreeMapLevel tml = (TreeMapLevel)o;
            tml.UpdateVusual();
        }

        /// <summary>
        /// Gets or sets the header template used to render nodes.
        /// </summary>
        /// <value>The data template.</value>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Handles a change in the node header template.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnHeaderTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel tml = (TreeMapLevel)o;
            // Whether a header template exists also decides TreeMapNode.HeaderHeight, so removing
            // it sets drawn headers and header hit rectangles to zero height.
            tml.UpdateVusual();
        }

        /// <summary>
        /// Gets or sets the node annotation.
        /// </summary>
        /// <value>The node annotation.</value>
        public TreeMapNodeAnnotation NodeAnnotation
        {
            get { return (TreeMapNodeAnnotation)GetValue(NodeAnnotationProperty); }
            set { SetValue(NodeAnnotationProperty, value); }
        }

        /// <summary>
        /// Handles a change in the node annotation.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnNodeAnnotationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel tml = (TreeMapLevel)o;
            tml.UpdateVusual();
        }

        /// <summary>
        /// Gets or sets the gap.
        /// </summary>
        /// <value>The gap.</value>
        public int Gap
        {
            get { return (int)GetValue(GapProperty); }
            set { SetValue(GapProperty, value); }
        }
        /// <summary>
        /// Handles a change in the Gap property.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnGapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel tml = (TreeMapLevel)o;
            // A parent at this level's depth reads the gap each time it splits its children,
            // leaving this many pixels between the two halves of every split.
            tml.UpdateVusual();
        }


        /// <summary>
        /// Gets or sets a value indicating whether to show node annotation.
        /// </summary>
        /// <value><c>true</c> if [show node annotation]; otherwise, <c>false</c>.</value>
        public bool ShowAnnotation
        {
            get { return (bool)GetValue(ShowAnnotationProperty); }
            set { SetValue(ShowAnnotationProperty, value); }
        }
        /// <summary>
        /// Handles a change in the ShowAnnotation property.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShowAnnotationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapLevel tml = (TreeMapLevel)o;
        }

        /// <summary>
        /// Gets or sets the height of the header.
        /// </summary>
        /// <value>The height of the header.</value>
        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }
        /// <summary>
        /// Handles a change in the header height.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnHeaderHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Besides the drawn header, TreeMapNode.Rect reserves this many pixels at the top of
            // each node before it divides the rest among the children.
            TreeMapLevel tml = (TreeMapLevel)o;
            tml.UpdateVusual();
        }




        /// <summary>
        /// Gets or sets the value to background color mapping.
        /// </summary>
        /// <value>The value to background color mapping.</value>
        public ValueToColorMappings ValueToBackgroundColorMapping { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to use the default gradient color mapping.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to use the default gradient color mapping; otherwise, <c>false</c>.
        /// </value>
        public bool UseDefaultGradientColorMapping
        {
            get { return useDefaultGradientColorMapping; }
            set { useDefaultGradientColorMapping = value; }
        }

        /// <summary>
        /// Creates the default gradient color mapping based on Palette.GaugesStops.
        /// </summary>
        public void CreateDefaultGradientColorMapping()
        {
            // Uses the owning tree map's palette when there is one and falls back to
            // Palette.GetPalette(null) while detached or when the tree map has none.
            Palette p;
            if (TreeMap != null && TreeMap.Palette != null)
            {
                p = TreeMap.Palette;
            }
            else
            {
                p = Palette.GetPalette(null);
            }
            // The cast yields null when GaugesStops is not an IList<Color>, which sends the code
            // to the fixed red and green fallback below.
            IList<Color> stops = p.GaugesStops as IList<Color>;

            Color negativeColor, positiveColor;
            // At least three stops are required because entries 0 and 2 are read; entry 1 is
            // skipped, since the middle of this scale is always white.
            if (stops != null && stops.Count > 2)
            {
                negativeColor = stops[0];
                positiveColor = stops[2];
            }
            else
            {
                positiveColor = Colors.Red;
                negativeColor = Colors.Green;
            }

            // Horizontal value orientation swaps the two end colors. With the fallback colors, the
            // -1 end then becomes green and the +1 end red, instead of the reverse.
            if (TreeMap != null && TreeMap.ValueOrientation == ValueOrientation.Horizontal)
            {
                Color temp = positiveColor;
                positiveColor = negativeColor;
                negativeColor = temp;
            }

            // A new mappings object replaces the old one, so entries added to the previous scale
            // are discarded and only its CenterValue carries over.
            ValueToColorMappings mappings = new ValueToColorMappings();
            if (ValueToBackgroundColorMapping != null)
            {
                mappings.CenterValue = ValueToBackgroundColorMapping.CenterValue;
            }
            // With relative mapping, TreeMapNode.ComputeBrush also sets the tree map's color scale
            // to plus and minus the larger of the absolute background minimum and maximum.
            mappings.IsRelativeMapping = true;
            mappings.InterpolationMode = ValueToColorInterpolationMode.Linear;
            // Without horizontal orientation, -1 gets the third palette stop (or red) and +1 the
            // first stop (or green), with white at 0 and linear blending in between.
            mappings.Add(new ValueToColorMapping { Color = positiveColor, Value = -1 });
            mappings.Add(new ValueToColorMapping { Color = Colors.White, Value = 0 });
            mappings.Add(new ValueToColorMapping { Color = negativeColor, Value = 1 });
            ValueToBackgroundColorMapping = mappings;
        }

        internal GenericPropertyInfo CategoryPropertyInfo { get; set; }


        /// <summary>
        /// The owning tree map assigns this; it is null while the level is detached, and every use
        /// in this class checks for that.
        /// </summary>
        internal TreeMap TreeMap { get; set; }






        /// <summary>
        /// Asks for a rebuild of the node tree, not just the visuals; Visible and a detached
        /// GroupPath change come through here.
        /// </summary>
        internal void UpdateTreeStructure()
        {
            if (TreeMap != null)
            {
                TreeMap.InvalidateTreeStructure();
            }
        }

        

        /// <summary>
        /// Notifies the event listener first and the tree map second, and skips each step on its
        /// own when its target is null.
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
