/*
 * Models one rectangle of the tree map and the subtree beneath it, and carries it from data to
 * pixels. Layout depends on a fixed order. ComputeActualValue rolls values up from the leaves,
 * SortNodes orders siblings by descending magnitude, and ComputeIndicesAndDepth attaches the
 * TreeMap and sets Index, Depth and leaf Count. Assigning Rect then recursively splits each node's
 * area among its children, which needs all three in place. CreateVisual turns the laid-out tree
 * into nested WPF elements, ComputeBrush picks each fill, and GetLeafNodeAt maps a point back to a
 * leaf.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Common;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// TreeMapNode represents a node in the TreeMap
    /// </summary>
    public class TreeMapNode : FrameworkElement
    {
        /// <summary>
        /// Backing field for Rect; it is written only through the Rect setter, so every assignment
        /// also lays out the children.
        /// </summary>
        private Rect rect;
        /// <summary>
        /// The filled leaf rectangle from the latest CreateVisual. UpdateColor repaints it in
        /// place, so a highlight change needs no rebuild. It stays null for inner nodes and before
        /// the first CreateVisual.
        /// </summary>
        private Rectangle rectangle;
        
        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register("Value", typeof(double), typeof(TreeMapNode), new PropertyMetadata(0.0, OnValueChanged));
        
        /// <summary>
        /// Identifies the BackgroundValue dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundValueProperty = 
            DependencyProperty.Register("BackgroundValue", typeof(double), typeof(TreeMapNode), new PropertyMetadata(double.NaN, OnBackgroundValueChanged));
        
        /// <summary>
        /// Identifies the Brush dependency property.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = 
            DependencyProperty.Register("Brush", typeof(Brush), typeof(TreeMapNode), new PropertyMetadata(null, OnBrushChanged));
        
        /// <summary>
        /// Identifies the Group dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupProperty =
            DependencyProperty.Register("Group", typeof(string), typeof(TreeMapNode), new PropertyMetadata(null, OnGroupChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeMapNode"/> class. 
        /// </summary>
        public TreeMapNode()
        {
            Children = new TreeMapNodeCollection();
        }

        /// <summary>
        /// Gets or sets the value of the node.
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Handles change in the node value.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode ch = (TreeMapNode)o;
        }

        
        /// <summary>
        /// Gets or sets the background value. The value is used to generate
        /// the node color.
        /// </summary>
        /// <value>The background value.</value>
        public double BackgroundValue
        {
            // NaN, the default, means the node has no background value; ComputeBrush then ignores
            // the level's color scale and falls back to palette coloring.
            get { return (double)GetValue(BackgroundValueProperty); }
            set { SetValue(BackgroundValueProperty, value); }
        }

        /// <summary>
        /// Handles change in the background value.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnBackgroundValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode ch = (TreeMapNode)o;
        }

        /// <summary>
        /// Gets or sets the brush.
        /// </summary>
        /// <value>The brush.</value>
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }
        /// <summary>
        /// Handles change in the brush.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode ch = (TreeMapNode)o;
        }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>The group.</value>
        public string Group
        {
            get { return (string)GetValue(GroupProperty); }
            set { SetValue(GroupProperty, value); }
        }

        /// <summary>
        /// Handles change in the group.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnGroupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode ch = (TreeMapNode)o;
        }

        /// <summary>
        /// Identifies the Count dependency property.
        /// </summary>
        public static readonly DependencyProperty CountProperty =
            DependencyProperty.Register("Count", typeof(int), typeof(TreeMapNode), new PropertyMetadata(0, OnCountChanged));

        /// <summary>
        /// Gets or sets the number of leaf nodes.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            internal set { SetValue(CountProperty, value); }
        }

        /// <summary>
        /// Handles change in the number of leaf nodes.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnCountChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode ch = (TreeMapNode)o;
        }

        /// <summary>
        /// Identifies the Highlighted dependency property.
        /// </summary>
        public static readonly DependencyProperty HighlightedProperty =
            DependencyProperty.Register("Highlighted", typeof(bool), typeof(TreeMapNode), new PropertyMetadata(false, OnHighlightedChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the node is highlighted.
        /// </summary>
        /// <value><c>true</c> if highlighted; otherwise, <c>false</c>.</value>
        public bool Highlighted
        {
            get { return (bool)GetValue(HighlightedProperty); }
            set { SetValue(HighlightedProperty, value); }
        }

        /// <summary>
        /// Handles a change in the node Highlighted state.
        /// </summary>
        /// <param name="o">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnHighlightedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode ch = (TreeMapNode)o;
            ch.UpdateColor();
        }

        /// <summary>
        /// Gets the actual brush of the node. May be either the rendered brush or a brush that computes the color.
        /// </summary>
        /// <value>The actual brush.</value>
        public Brush ActualBrush 
        { 
            get 
            {
                // Computes the brush on first access; for a node at depth 3 or more with no
                // parent, the result is still null.
                if (Brush == null)
                {
                    ComputeBrush();
                }    
                return Brush; 
            } 
        }


        /// <summary>
        /// Gets the bounds rectangle of the node.
        /// </summary>
        /// <returns></returns>
        public Rect GetScreenRect()
        {
            return Rect;
        }

        /// <summary>
        /// Gets the bounds rectangle of the header of the node.
        /// </summary>
        /// <returns></returns>
        public Rect GetHeaderScreenRect()
        {
            // HeaderHeight is zero unless the level has a HeaderTemplate, and it is clipped to the
            // node height, so this strip never reaches below the node.
            if (HeaderHeight == 0)
            {
                return Rect.Empty;
            }
            return new Rect { X = Rect.X, Y = Rect.Y, Width = Rect.Width, Height = HeaderHeight };
        }

        /// <summary>
        /// Gets popup strings generated from the PopupNodeAnnotation.
        /// </summary>
        /// <returns></returns>
        public Collection<string> GetPopupStrings()
        {
            // Needs an attached tree map, at least one popup annotation entry and input data;
            // otherwise it returns null, not an empty collection.
            if (TreeMap != null && TreeMap.PopupNodeAnnotation != null && TreeMap.PopupNodeAnnotation.Count > 0 && InputData != null)
            {
                // The tree map's current number format is copied into its popup annotation on
                // every call, before strings are produced in the culture named by LanguageName.
                TreeMap.PopupNodeAnnotation.NumberFormat = TreeMap.NumberFormat;
                return TreeMap.PopupNodeAnnotation.GetStrings(InputData, new CultureInfo(TreeMap.LanguageName));
            }
            return null;
        }




        /// <summary>
        /// Gets or sets the depth of the node.
        /// Nodes at index 0 have depth 1.
        /// </summary>
        /// <value>The depth.</value>
        public int Depth { get; set; }

        /// <summary>
        /// Gets or sets the input data object of the TreeMapNode (not the leaf).
        /// </summary>
        /// <value>The input data.</value>
        public object InputData { get; set; }

        /// <summary>
        /// Gets or sets the parent node of this node.
        /// </summary>
        /// <value>The parent node.</value>
        public TreeMapNode ParentNode { get; set; }

        /// <summary>
        /// Gets the children nodes
        /// </summary>
        /// <value>The children.</value>
        public TreeMapNodeCollection Children
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the path from the root to this node.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get
            {
                // There is no need to display the root node path
                if (ParentNode == null || ParentNode.ParentNode == null)
                {
                    return Group;
                }
                // Recurses up through the parents. For root, then Europe, then France, France's
                // path is Europe followed by PathSeparator and France; the root's own group never
                // appears.
                return ParentNode.Path + TreeMap.PathSeparator + Group;
            }
        }

        /// <summary>
        /// Gets the value text from the root to this node.
        /// </summary>
        /// <value>The value text.</value>
        public string ValueText
        {
            get
            {
                // There is no need to display the root node path
                if (ParentNode == null || ParentNode.ParentNode == null)
                {
                    return FormattedValue;
                }
                // Built like Path but from formatted values: a parent worth 12 and a child worth
                // 2.5 give 12, the separator, then 2.5.
                return ParentNode.ValueText + TreeMap.PathSeparator + FormattedValue;
            }
        }

        /// <summary>
        /// Gets or sets the level at this node.
        /// </summary>
        /// <value>The level.</value>
        internal TreeMapLevel Level { get; set; }
         
        internal TreeMap TreeMap { get; set; }

        /// <summary>
        /// Gets or sets the index of the node in the list of siblings.
        /// </summary>
        /// <value>The index.</value>
        internal int Index { get; set; }

        internal string FormattedValue 
        { 
            get 
            { 
                // Shows up to five decimals and drops trailing zeros, in the current culture:
                // 3.14159265 becomes 3.14159 and 2.0 becomes 2.
                return String.Format("{0:0.#####}", Value); 
            } 
        }

        internal DataTemplate DataTemplate
        {
            get
            {
                if (Level == null)
                {
                    return null;
                }
                // A template set on the level always takes priority over the built-in annotation
                // templates.
                if (Level.DataTemplate != null)
                {
                    return Level.DataTemplate;
                }
                if (Level.ShowAnnotation)
                {
                    // Built-in annotation templates exist only for the first two levels; deeper
                    // levels with ShowAnnotation but no DataTemplate get null.
                    if (Level == TreeMap.Levels[0])
                    {
                        return TreeMap.firstLevelAnnotationTemplate;
                    }
                    else if (Level == TreeMap.Levels[1])
                    {
                        // If the first level already draws a template or annotation, the second
                        // level uses secondLevelAnnotationTemplate; otherwise it switches to
                        // secondLevelAnnotationTemplateFull.
                        if (TreeMap.Levels[0].DataTemplate != null ||
                            TreeMap.Levels[0].ShowAnnotation)
                        {
                            return TreeMap.secondLevelAnnotationTemplate;
                        }
                        else
                        {
                            return TreeMap.secondLevelAnnotationTemplateFull;
                        }
                    }
                }
                return null;
            }
        }

        internal bool Visible
        {
            get 
            {
                // A node without a level counts as hidden.
                return Level != null && Level.Visible;
            }
        }

        /// <summary>
        /// Sum of the absolute leaf values below this node, used as its area in layout, so negative
        /// values still get positive area: children 5 and -3 give Value 2 but AbsoluteValue 8.
        /// </summary>
        internal double AbsoluteValue { get; set; }


        /// <summary>
        /// Gets or sets the rectangle.
        /// </summary>
        /// <value>The rect.</value>
        public Rect Rect
        {
            get
            {
                return rect;
            }
            set
            {
                rect = value;
                // The level's header height is reserved at the top, clamped to the node height,
                // whether or not a header template exists. Height 100 with header 20 leaves a
                // child area 20 lower and 80 high; header 150 leaves height 0.
                double h = Level == null ? 0 : Level.HeaderHeight;
                Rect childRect = new Rect()
                    {
                        X = rect.X,
                        Y = rect.Y + Math.Min(h, rect.Height),
                        Width = rect.Width,
                        Height = Math.Max(0, rect.Height - h)
                    };
                // Each child's Rect is set inside this call, which recurses, so one assignment on
                // the root lays out the whole tree.
                ComputeRectanglePartition(childRect, Children);
            }
        }

        internal void ComputeActualValue()
        {
            if (Children.Count == 0)
            {
                AbsoluteValue = Math.Abs(Value);
                return;
            }
            AbsoluteValue = 0.0;
            // Inner nodes are recomputed only from their children, so any Value set on them
            // earlier is overwritten by the signed sum.
            Value = 0.0; // in case if this node was created to maintain grouping
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].ComputeActualValue();
                Value += Children[i].Value;
                AbsoluteValue += Children[i].AbsoluteValue;
            }
        }

        internal void SortNodes()
        {
            int count = Children.Count;
            if (count == 0)
            {
                return;
            }
            TreeMapNode[] nodes = new TreeMapNode[count];
            double[] values = new double[count];
            for (int i = 0; i < count; i++)
            {
                nodes[i] = Children[i];
                // Negated keys make Array.Sort's ascending order put the largest magnitude first:
                // magnitudes 2, 7, 5 give keys -2, -7, -5 and the order 7, 5, 2. Array.Sort is not
                // stable, so equal magnitudes may swap places.
                values[i] = -Children[i].AbsoluteValue;
            }
            Array.Sort(values, nodes);
            // Children is rebuilt in sorted order, and each child sorts its own subtree before it
            // is re-added, so the whole tree ends up sorted.
            Children.Clear();
            for (int i = 0; i < count; i++)
            {
                nodes[i].SortNodes();
                Children.Add(nodes[i]);
            }
        }

        internal void ComputeIndicesAndDepth(TreeMap treeMap)
        {
            // Index follows the current order of Children, so it matches the sorted order only
            // when this runs after SortNodes.
            int index = 0;
            this.TreeMap = treeMap;
            // Count is 1 for a leaf and the sum of the children's counts otherwise: a node with
            // one leaf child and one child holding two leaves gets 3.
            Count = Children.Count > 0 ? 0 : 1;
            foreach (TreeMapNode child in Children)
            {
                child.Index = index++;
                // Depth grows by one per level down; layout uses it to pick TreeMap.Levels[Depth]
                // for the gap between this node's children.
                child.Depth = Depth + 1;
                child.ComputeIndicesAndDepth(treeMap);
                Count += child.Count;
            }
        }

        internal void Dump(int depth)
        {
            string s = "";
            for (int i = 0; i < depth; i++)
            {
                s += "  ";
            }
            if (Children != null)
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    Children[i].Dump(depth + 1);
                }
            }
        }

        internal void ComputeRectanglePartition(Rect crect, TreeMapNodeCollection nodes)
        {
            // This checks the node's own Children, not the subset being split, so a leaf never
            // partitions anything.
            if (Children.Count == 0)
            {
                return;
            }
            // A single node takes the whole rectangle, and assigning its Rect starts the partition
            // of that node's own children.
            if (nodes.Count == 1)
            {
                nodes[0].Rect = crect;
                return;
            }

            double area = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                area += nodes[i].AbsoluteValue;
            }
            // The nodes arrive sorted by descending magnitude and are split into two consecutive
            // runs whose sums the greedy scan below brings close to half the total.
            double middle = area * 0.5;

            TreeMapNodeCollection firstHalf = new TreeMapNodeCollection();
            TreeMapNodeCollection secondHalf = new TreeMapNodeCollection();

            double firstArea = nodes[0].AbsoluteValue;
            double secondArea = 0;
            firstHalf.Add(nodes[0]);

            int i1 = 1;
            // The scan adds the next node while that moves the first sum closer to the middle. It
            // stops before the last node, so the second run is never empty. With magnitudes 6, 3,
            // 2, 1 (total 12, middle 6), the first run is just 6, because adding 3 would move it
            // from 0 to 3 away from the middle.
            for (; i1 < nodes.Count - 1; i1++)
            {
                if (Math.Abs(firstArea + nodes[i1].AbsoluteValue - middle) > Math.Abs(firstArea - middle))
                {
                    break;
                }
                firstArea += nodes[i1].AbsoluteValue;
                firstHalf.Add(nodes[i1]);
            }
            for (; i1 < nodes.Count; i1++)
            {
                secondArea += nodes[i1].AbsoluteValue;
                secondHalf.Add(nodes[i1]);
            }

            // r is the first run's share of the area. If every magnitude is zero, r is NaN, both
            // size checks below fail and no node in this subset gets a rectangle.
            double r = firstArea / (firstArea + secondArea);
            Rect childRect1 = new Rect();
            Rect childRect2 = new Rect();
            // The gap comes from the level at this node's depth, so Levels must hold at least
            // Depth + 1 entries whenever such a node has two or more children; otherwise the
            // indexer throws.
            int gap = TreeMap.Levels[Depth].Gap;
            
            // The cut runs across the longer side: a wider-than-tall area splits into left and
            // right, anything else, including a square, into top and bottom.
            if (crect.Width > crect.Height)
            {
                // Half the gap comes off the first piece and the rest off the second, rounded to
                // whole pixels with halves to even: width 200, r 0.5 and gap 4 give w1 = 98, then
                // 4 gap pixels and w2 = 98.
                double w1 = Math.Round(crect.Width * r - gap * 0.5);
                double w2 = crect.Width - w1 - gap;
                if (w1 > 0)
                {
                    childRect1 = new Rect(crect.Left, crect.Top, w1, crect.Height);
                }
                if (w2 > 0)
                {
                    childRect2 = new Rect(crect.Left + w1 + gap, crect.Top, w2, crect.Height);
                }
            }
            else
            {
                double h1 = Math.Round(crect.Height * r - gap * 0.5);
                double h2 = crect.Height - h1 - gap;
                if (h1 > 0)
                {
                    childRect1 = new Rect(crect.Left, crect.Top, crect.Width, h1);
                }
                if (h2 > 0)
                {
                    childRect2 = new Rect(crect.Left, crect.Top + h1 + gap, crect.Width, h2);
                }
            }
            // A piece with no positive size keeps the default Rect, so its nodes get no rectangle
            // on this pass and keep whatever Rect they had before.
            if (childRect1 != new Rect())
            {
                // The recursion stays on this node with a smaller subset, so the same gap and
                // Children guard apply at every split.
                ComputeRectanglePartition(childRect1, firstHalf);
            }
            if (childRect2 != new Rect())
            {
                ComputeRectanglePartition(childRect2, secondHalf);
            }
        }





        private void UpdateColor()
        {
            if (rectangle == null)
            {
                return;
            }
            ComputeBrush();
            rectangle.Fill = Brush;
        }

        private double HeaderHeight
        {
            get
            {
                // A header takes space only when the level has a header template, and never more
                // than the node's own height.
                if (Level != null && Level.HeaderTemplate != null)
                {
                    return Math.Min(Rect.Height, Level.HeaderHeight);
                }
                return 0.0;
            }
        }


        internal void CreateVisual(Canvas targetCanvas)
        {
            double hd = HeaderHeight;
            // Elements go into the parent's canvas, which sits at the parent's position, so
            // coordinates are taken relative to the parent's Rect; a root node uses its absolute
            // position.
            double rl = rect.Left - (ParentNode == null ? 0 : ParentNode.Rect.Left);
            double rt = rect.Top - (ParentNode == null ? 0 : ParentNode.Rect.Top);

            // Add header
            if (hd > 0)
            {
                // LoadContent creates a fresh header element for each node, and the height is
                // clamped again so it cannot overflow a short node.
                FrameworkElement headerElement = Level.HeaderTemplate.LoadContent() as FrameworkElement;
                headerElement.Width = rect.Width;
                headerElement.Height = Math.Min(rect.Height, hd);
                headerElement.SetValue(Canvas.LeftProperty, rl);
                headerElement.SetValue(Canvas.TopProperty, rt);
                targetCanvas.Children.Add(headerElement);
                // A grouping node created without data borrows the input of the first descendant
                // that has some, found by always following the first child, so bindings through
                // Node.InputData still find data.
                if (InputData == null)
                {
                    TreeMapNode tn = this;
                    while (tn.Children.Count > 0 && tn.InputData == null)
                    {
                        tn = tn.Children[0];
                    }
                    InputData = tn.InputData;
                }
                // Headers bind to a TreeMapNodeContext wrapper that adds the appearance brushes,
                // while cell templates below bind to the node itself.
                headerElement.DataContext = new TreeMapNodeContext { Node = this };
            }

            // The grid covers the whole node, header strip included; its contents are pushed below
            // the header with a top margin of hd instead.
            Grid grid = new Grid();
            targetCanvas.Children.Add(grid);
            grid.Width = rect.Width;
            grid.Height = Math.Max(0, rect.Height);
            grid.SetValue(Canvas.LeftProperty, rl);
            grid.SetValue(Canvas.TopProperty, rt);
            // The brush is recomputed on every CreateVisual, so palette or scale changes since the
            // last draw are picked up.
            ComputeBrush();

            // If the rect is very samll, we should render plain colored rect without annotation
            bool veryThin = rect.Width < TreeMap.MinimumCellSizeForAnnotation.Width ||
                rect.Height < TreeMap.MinimumCellSizeForAnnotation.Height;

            bool hasChildren = Children != null && Children.Count > 0;

            // Add background
            if (Brush != null)
            {
                // Only leaves get a background rectangle here.
                if (Children == null || Children.Count == 0)
                {
                    rectangle = new Rectangle { Fill = Brush };
                    grid.Children.Add(rectangle);
                }
            }


            if (Children != null && Children.Count > 0)
            {
                // All children draw into one canvas placed in this node's grid, which is why their
                // positions are relative to this node.
                Canvas childCanvas = new Canvas();
                foreach (TreeMapNode item in Children)
                {
                    item.CreateVisual(childCanvas);
                }
                if (childCanvas.Children.Count > 0)
                {
                    grid.Children.Add(childCanvas);
                }
            }

            // Add annotation
            if (veryThin)
            {
                // If the rect is thin, but it's the only leaf node, paint it.
                if (!hasChildren)
                {
                    // This second rectangle is offset below the header, and the rectangle field
                    // now points to it, so UpdateColor repaints this one.
                    rectangle = new Rectangle { Fill = Brush };
                    rectangle.Margin = new Thickness(0, hd, 0, 0);
                    grid.Children.Add(rectangle);
                }
                // Thin nodes stop here, so they never get annotation text or template content.
                return;
            }
            else if (Level != null && Level.NodeAnnotation != null && Level.NodeAnnotation.Count > 0)
            {
                if (!hasChildren)
                {
                    // The level's annotation object serves every node of the level, so the number
                    // format is copied in before each leaf's text block is built; inner nodes get
                    // no annotation text.
                    Level.NodeAnnotation.NumberFormat = Level.TreeMap.NumberFormat;
                    TextBlock annotation = Level.NodeAnnotation.GetTextBlock(InputData, rect.Width, TreeMap.LanguageName);
                    annotation.Margin = new Thickness(0, hd, 0, 0);
                    grid.Children.Add(annotation);
                }
            }
            else
            {
                // Unlike annotations, a data template applies to inner nodes as well as leaves,
                // using the template chosen by the DataTemplate property.
                DataTemplate dataTemplate = DataTemplate;
                if (dataTemplate != null)
                {
                    if (veryThin)
                    {
                        rectangle = new Rectangle { Fill = Brush };
                        rectangle.Margin = new Thickness(0, hd, 0, 0);
                        grid.Children.Add(rectangle);
                        return;
                    }
                    FrameworkElement cellElement = dataTemplate.LoadContent() as FrameworkElement;
                    if (cellElement != null)
                    {
                        cellElement.Margin = new Thickness(0, hd, 0, 0);
                        grid.Children.Add(cellElement);
                    }
                    // Cell templates bind directly to this node, so they can reach Value, Path,
                    // Group and its other public properties.
                    grid.DataContext = this;
                }
            }
        }

        private void AnnotationSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Collapses an element once its new size exceeds the node's rectangle in either
            // direction; nothing here makes it visible again.
            FrameworkElement element = sender as FrameworkElement;
            Size s = e.NewSize;
            if (s.Width > rect.Width || s.Height > rect.Height)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }

        private void ComputeBrush()
        {
            Color result = Colors.Transparent;
            // The level's value scale is used only when it has entries and the node has a
            // background value; NaN falls through to palette coloring.
            if (Level != null && Level.ValueToBackgroundColorMapping.Count > 0 && !double.IsNaN(BackgroundValue))
            {
                // The scale's range is reset from the tree map's background minimum and maximum on
                // every call, so all nodes of a level share one range.
                Level.ValueToBackgroundColorMapping.MinimumValue = Level.TreeMap.BackgroundValueMinimum;
                Level.ValueToBackgroundColorMapping.MaximumValue = Level.TreeMap.BackgroundValueMaximum;
                result = Level.ValueToBackgroundColorMapping.GetColorForValue(BackgroundValue);
                if (Level.ValueToBackgroundColorMapping.IsRelativeMapping)
                {
                    // For a relative scale the tree map's color scale is made symmetric around
                    // zero: a background range of -3 to 5 gives a scale of -5 to 5.
                    double currentMaximum = Math.Max(Math.Abs(Level.TreeMap.BackgroundValueMinimum), Math.Abs(Level.TreeMap.BackgroundValueMaximum));
                    if (TreeMap.BackgroundColorScaleValueMaximum != currentMaximum)
                    {
                        TreeMap.BackgroundColorScaleValueMaximum = currentMaximum;
                        TreeMap.BackgroundColorScaleValueMinimum = -currentMaximum;
                    }
                }
            }
            else
            {
                // Nodes at depth 3 and below reuse their parent's brush after recomputing it, so
                // the chain resolves at depth 2. They return before the highlight step, so a deep
                // node shows its parent's highlight state, not its own.
                if (Depth >= 3)
                {
                    if (ParentNode != null)
                    {
                        // Node colors below the 3rd level are inherited from the preceding level (depth 2)
                        ParentNode.ComputeBrush();
                        Brush = ParentNode.Brush;
                    }
                    else
                    {
                        Brush = null;
                    }
                    return;
                }
                else
                {
                    // Detached nodes, tree maps without palette colors and nodes at depth 0 all
                    // end up transparent.
                    if (TreeMap == null || TreeMap.PaletteColors == null)
                    {
                        result = Colors.Transparent;
                    }
                    // Node colors on top level are taken from the palette
                    else if (Depth == 1)
                    {
                        result = TreeMap.PaletteColors[Index];
                    }
                    else if (Depth == 2)
                    {
                        // Second and level major color is the color from the same color from the previous level
                        // indexed by the index of the group
                        result = TreeMap.PaletteColors[ParentNode.Index];
                        // Each group is shifted in hue
                        result = ColorShift.ShiftBrightness(result, 0.5 * Index / ParentNode.Children.Count);
                    }
                }
            }
            if (Highlighted)
            {
                // Highlighting shifts the final color's brightness by 0.3, on top of either the
                // scale color or the palette color.
                result = ColorShift.ShiftBrightness(result, 0.3);
            }
            Brush = new SolidColorBrush(result);
        }



        internal TreeMapNode GetLeafNodeAt(Point point)
        {
            // Bounds are inclusive on all sides, so a point on a shared edge hits the earlier
            // sibling first.
            if (rect.Left <= point.X && point.X <= rect.Right &&
                rect.Top <= point.Y && point.Y <= rect.Bottom)
            {
                if (Children == null || Children.Count == 0)
                {
                    return this;
                }
                // Children are tried in order and the first hit wins; a point inside an inner node
                // but in a gap between its children returns null.
                foreach (TreeMapNode item in Children)
                {
                    TreeMapNode n = item.GetLeafNodeAt(point);
                    if (n != null)
                    {
                        return n;
                    }
                }
            }
            return null;
        }
    }
}
