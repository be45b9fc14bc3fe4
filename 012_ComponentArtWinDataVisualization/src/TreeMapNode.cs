using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// This element represents a Node in the TreeMap.
    /// </summary>
    public class TreeMapNode: FrameworkElement {

        /// <summary>
        /// Backing field for Rect. CreateVisual and GetLeafNodeAt read it directly, which bypasses
        /// the layout done in the Rect setter.
        /// </summary>
        private Rect rect;
        /// <summary>
        /// Created only for leaves that have a brush. Until then UpdateColor returns without
        /// recomputing the brush.
        /// </summary>
        private Rectangle rectangle;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeMapNode"/> class.
        /// </summary>
        public TreeMapNode()
        {
            // The setter is private, so this collection instance is the same for the node's whole
            // lifetime.
            Children = new TreeMapNodeCollection();
        }

        #region Value dependency property

        /// <summary>
        /// TreeMapNode.Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
            typeof(double), typeof(TreeMapNode),
            new PropertyMetadata(OnValueChanged));

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode node = (TreeMapNode)o;
        }

        #endregion

        #region Brush dependency property

        /// <summary>
        /// TreeMapNode.Brush dependency property.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush",
            typeof(Brush), typeof(TreeMapNode),
            new PropertyMetadata(OnBrushChanged));

        /// <summary>
        /// Gets or sets the Brush.
        /// </summary>
        public Brush Brush
        {
            get
            {
                return (Brush)GetValue(BrushProperty);
            }

            set
            {
                SetValue(BrushProperty, value);
            }
        }

        private static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode node = (TreeMapNode)o;
        }

        #endregion

        #region Group dependency property

        /// <summary>
        /// TreeMapNode.Group dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupProperty =
            DependencyProperty.Register("Group",
            typeof(string), typeof(TreeMapNode),
            new PropertyMetadata(OnGroupChanged));

        /// <summary>
        /// Gets or sets the Group.
        /// </summary>
        public string Group
        {
            get
            {
                return (string)GetValue(GroupProperty);
            }

            set
            {
                SetValue(GroupProperty, value);
            }
        }

        private static void OnGroupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode node = (TreeMapNode)o;
        }

        #endregion

        #region Count dependency property

        /// <summary>
        /// TreeMapNode.Count dependency property.
        /// </summary>
        public static readonly DependencyProperty CountProperty =
            DependencyProperty.Register("Count",
            typeof(int), typeof(TreeMapNode),
            new PropertyMetadata(OnCountChanged));

        /// <summary>
        /// Gets or sets the Count.
        /// </summary>
        public int Count
        {
            get
            {
                return (int)GetValue(CountProperty);
            }

            internal set
            {
                SetValue(CountProperty, value);
            }
        }

        private static void OnCountChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode node = (TreeMapNode)o;
        }

        #endregion

        #region Highlighted dependency property

        /// <summary>
        /// TreeMapNode.Highlighted dependency property.
        /// </summary>
        public static readonly DependencyProperty HighlightedProperty =
            DependencyProperty.Register("Highlighted",
            typeof(bool), typeof(TreeMapNode),
            new PropertyMetadata(OnHighlightedChanged));

        /// <summary>
        /// Gets or sets the Highlighted dependency property.
        /// </summary>
        public bool Highlighted
        {
            get
            {
                return (bool)GetValue(HighlightedProperty);
            }

            set
            {
                SetValue(HighlightedProperty, value);
            }
        }

        private static void OnHighlightedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMapNode node = (TreeMapNode)o;
            node.UpdateColor();
        }

        #endregion

        /// <summary>
        /// Gets the rectangle occupied by this node.
        /// </summary>
        public Rect GetScreenRect()
        {
            return Rect;
        }

        /// <summary>
        /// Gets the rectangle occupied by the header of this node.
        /// </summary>
        public Rect GetHeaderScreenRect()
        {
            // HeaderHeight is 0 unless the level has a HeaderTemplate. Without one, this returns
            // Rect.Empty rather than a zero-height rect.
            if (HeaderHeight == 0.0)
            {
                return Rect.Empty;
            }
            Rect headerRect = new Rect();
            headerRect.X = Rect.X;
            headerRect.Y = Rect.Y;
            headerRect.Width = Rect.Width;
            headerRect.Height = HeaderHeight;
            return headerRect;
        }

        /// <summary>
        /// Gets or sets the depth of this node.
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// Gets or sets the input data item of this node.
        /// </summary>
        public object InputData { get; set; }

        /// <summary>
        /// Gets or sets the parent node.
        /// </summary>
        public TreeMapNode ParentNode { get; set; }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public TreeMapNodeCollection Children { get; private set; }

        /// <summary>
        /// Gets the group path of this node.
        /// </summary>
        public string Path
        {
            get
            {
                // The root and its direct children return Group alone, so the root's Group never
                // appears in a path. For example, root → "A" → "B" gives "A", the separator, then
                // "B".
                if (ParentNode == null || ParentNode.ParentNode == null)
                {
                    return Group;
                }
                return ParentNode.Path + TreeMap.PathSeparator + Group;
            }
        }

        /// <summary>
        /// Gets the formatted values along the path of this node.
        /// </summary>
        public string ValueText
        {
            get
            {
                // Built the same way as Path: one formatted value per level, starting below the
                // root.
                if (ParentNode == null || ParentNode.ParentNode == null)
                {
                    return FormattedValue;
                }
                return ParentNode.ValueText + TreeMap.PathSeparator + FormattedValue;
            }
        }

        internal TreeMapLevel Level { get; set; }
        internal TreeMap TreeMap { get; set; }
        internal int Index { get; set; }

        internal string FormattedValue
        {
            get
            {
                // Up to five decimals with trailing zeros dropped, using the current culture. For
                // example, 3.0 gives "3" and 1.234567 gives "1.23457".
                return string.Format("{0:0.#####}", Value);
            }
        }

        internal DataTemplate DataTemplate
        {
            get
            {
                // Precedence: the level's own template, then the built-in annotation templates.
                // The built-in ones apply only to the first two levels and only when
                // ShowAnnotation is set.
                if (Level == null)
                {
                    return null;
                }
                if (Level.DataTemplate != null)
                {
                    return Level.DataTemplate;
                }
                if (Level.ShowAnnotation)
                {
                    if (Level == TreeMap.Levels[0])
                    {
                        return TreeMap.firstLevelAnnotationTemplate;
                    }
                    if (Level == TreeMap.Levels[1])
                    {
                        // The full second-level template is chosen only when the first level shows
                        // no annotation of its own.
                        if (TreeMap.Levels[0].DataTemplate != null || TreeMap.Levels[0].ShowAnnotation)
                        {
                            return TreeMap.secondLevelAnnotationTemplate;
                        }
                        return TreeMap.secondLevelAnnotationTemplateFull;
                    }
                }
                return null;
            }
        }

        internal bool Visible
        {
            get
            {
                return Level != null && Level.Visible;
            }
        }

        internal double ActualValue { get; set; }

        /// <summary>
        /// Gets or sets the rectangle of this node; setting it lays out the children.
        /// </summary>
        public Rect Rect
        {
            get
            {
                return rect;
            }
            set
            {
                rect = value;
                // The header offset is clamped to the rect, and the child height is floored at 0.
                // For example, height 30 with header 20 gives children Y+20 and height 10. A
                // header of 40 gives Y+30 and height 0.
                double headerHeight = Level == null ? 0.0 : Level.HeaderHeight;
                Rect childrenRect = new Rect()
                {
                    X = rect.X,
                    Y = rect.Y + Math.Min(headerHeight, rect.Height),
                    Width = rect.Width,
                    Height = Math.Max(0.0, rect.Height - headerHeight)
                };
                // Assigning Rect lays out the whole subtree. ActualValue, Depth and TreeMap must
                // already be computed, because partitioning reads them.
                ComputeRectanglePartition(childrenRect, Children);
            }
        }

        /// <summary>
        /// Leaves keep their Value. An inner node's Value is overwritten with the sum of its
        /// leaves, so children of 3 and 5 make the parent 8.
        /// </summary>
        internal double ComputeActualValue()
        {
            if (Children.Count == 0)
            {
                ActualValue = Value;
            }
            else
            {
                ActualValue = 0.0;
                for (int i = 0; i < Children.Count; i++)
                {
                    ActualValue += Children[i].ComputeActualValue();
                }
                Value = ActualValue;
            }
            return ActualValue;
        }

        internal void SortNodes()
        {
            int count = Children.Count;
            if (count == 0)
            {
                return;
            }
            TreeMapNode[] nodes = new TreeMapNode[count];
            double[] keys = new double[count];
            for (int i = 0; i < count; i++)
            {
                nodes[i] = Children[i];
                // Keys are negated so the ascending Array.Sort yields largest-first order. The
                // sort is not stable, so equal values may swap.
                keys[i] = -Children[i].ActualValue;
            }
            Array.Sort(keys, nodes);
            // Children are re-added in sorted order, and each child's own subtree is sorted first.
            Children.Clear();
            for (int i = 0; i < count; i++)
            {
                nodes[i].SortNodes();
                Children.Add(nodes[i]);
            }
        }

        internal void ComputeIndicesAndDepth(TreeMap treeMap)
        {
            int index = 0;
            TreeMap = treeMap;
            // Count ends up as the number of leaves in the subtree. A leaf counts 1, and an inner
            // node sums its children.
            Count = Children.Count > 0 ? 0 : 1;
            foreach (TreeMapNode child in Children)
            {
                // ComputeBrush picks palette colours by Index, so colours follow the children's
                // order at the time this runs.
                child.Index = index++;
                child.Depth = Depth + 1;
                child.ComputeIndicesAndDepth(treeMap);
                Count += child.Count;
            }
        }

        internal void Dump(int depth)
        {
            if (Children != null)
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    Children[i].Dump(depth + 1);
                }
            }
        }

        /// <summary>
        /// Splits nodes into a prefix and the rest, giving each a share of crect proportional to
        /// its value, then recurses. For example, values 6,3,2,1 (half = 6) split into {6} and
        /// {3,2,1}. With width 100 and gap 2, each side gets 49.
        /// </summary>
        internal void ComputeRectanglePartition(Rect crect, TreeMapNodeCollection nodes)
        {
            // This tests this node's Children, not the nodes argument. Recursive calls always pass
            // a non-empty subset.
            if (Children.Count == 0)
            {
                return;
            }
            if (nodes.Count == 1)
            {
                // Assigning Rect also lays out that node's own children through the setter.
                nodes[0].Rect = crect;
                return;
            }

            double total = 0.0;
            for (int i = 0; i < nodes.Count; i++)
            {
                total += nodes[i].ActualValue;
            }
            double half = total * 0.5;

            TreeMapNodeCollection firstNodes = new TreeMapNodeCollection();
            TreeMapNodeCollection secondNodes = new TreeMapNodeCollection();
            double firstSum = nodes[0].ActualValue;
            double secondSum = 0.0;
            firstNodes.Add(nodes[0]);

            int n = 1;
            // The loop stops one short of the end, so the second half always keeps at least one
            // node.
            for (; n < nodes.Count - 1; n++)
            {
                if (Math.Abs(firstSum + nodes[n].ActualValue - half) > Math.Abs(firstSum - half))
                {
                    break;
                }
                firstSum += nodes[n].ActualValue;
                firstNodes.Add(nodes[n]);
            }
            for (; n < nodes.Count; n++)
            {
                secondSum += nodes[n].ActualValue;
                secondNodes.Add(nodes[n]);
            }

            // If the values sum to zero, ratio is NaN. Both size checks below then fail and
            // neither half is laid out.
            double ratio = firstSum / (firstSum + secondSum);
            Rect firstRect = Rect.Empty;
            Rect secondRect = Rect.Empty;
            // TreeMap.Levels needs an entry at this node's Depth for every node that has children.
            int gap = TreeMap.Levels[Depth].Gap;

            // The longer side is cut, which keeps the pieces closer to square.
            if (crect.Width > crect.Height)
            {
                double firstWidth = Math.Round(crect.Width * ratio - gap * 0.5);
                double secondWidth = crect.Width - firstWidth - gap;
                // A piece whose size rounds to zero or below stays Rect.Empty, and its nodes are
                // not given a new Rect.
                if (firstWidth > 0.0)
                {
                    firstRect = new Rect(crect.Left, crect.Top, firstWidth, crect.Height);
                }
                if (secondWidth > 0.0)
                {
                    secondRect = new Rect(crect.Left + firstWidth + gap, crect.Top, secondWidth, crect.Height);
                }
            }
            else
            {
                double firstHeight = Math.Round(crect.Height * ratio - gap * 0.5);
                double secondHeight = crect.Height - firstHeight - gap;
                if (firstHeight > 0.0)
                {
                    firstRect = new Rect(crect.Left, crect.Top, crect.Width, firstHeight);
                }
                if (secondHeight > 0.0)
                {
                    secondRect = new Rect(crect.Left, crect.Top + firstHeight + gap, crect.Width, secondHeight);
                }
            }

            if (!firstRect.IsEmpty)
            {
                ComputeRectanglePartition(firstRect, firstNodes);
            }
            if (!secondRect.IsEmpty)
            {
                ComputeRectanglePartition(secondRect, secondNodes);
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
                if (Level != null && Level.HeaderTemplate != null)
                {
                    return Math.Min(Rect.Height, Level.HeaderHeight);
                }
                return 0.0;
            }
        }

        internal void CreateVisual(Canvas targetCanvas)
        {
            double headerHeight = HeaderHeight;
            // Positions are relative to the parent, because each child is placed on its parent's
            // child canvas.
            double left = rect.Left - (ParentNode == null ? 0.0 : ParentNode.Rect.Left);
            double top = rect.Top - (ParentNode == null ? 0.0 : ParentNode.Rect.Top);

            if (headerHeight > 0.0)
            {
                FrameworkElement header = Level.HeaderTemplate.LoadContent() as FrameworkElement;
                header.Width = rect.Width;
                header.Height = Math.Min(rect.Height, headerHeight);
                header.SetValue(Canvas.LeftProperty, left);
                header.SetValue(Canvas.TopProperty, top);
                targetCanvas.Children.Add(header);
                // An inner node borrows the first descendant's InputData found by following first
                // children. This is stored on the node, so it persists after drawing.
                if (InputData == null)
                {
                    TreeMapNode node = this;
                    while (node.Children.Count > 0 && node.InputData == null)
                    {
                        node = node.Children[0];
                    }
                    InputData = node.InputData;
                }
                // Headers bind to a TreeMapNodeContext, while the annotation below binds to the
                // node itself.
                header.DataContext = new TreeMapNodeContext() { Node = this };
            }

            Grid grid = new Grid();
            targetCanvas.Children.Add(grid);
            grid.Width = rect.Width;
            grid.Height = Math.Max(0.0, rect.Height);
            grid.SetValue(Canvas.LeftProperty, left);
            grid.SetValue(Canvas.TopProperty, top);

            ComputeBrush();
            // Only leaves get a filled rectangle. Inner nodes display only their children and
            // annotation.
            if (Brush != null && (Children == null || Children.Count == 0))
            {
                rectangle = new Rectangle() { Fill = Brush };
                grid.Children.Add(rectangle);
            }

            if (Children != null && Children.Count > 0)
            {
                Canvas childCanvas = new Canvas();
                foreach (TreeMapNode child in Children)
                {
                    child.CreateVisual(childCanvas);
                }
                if (childCanvas.Children.Count > 0)
                {
                    grid.Children.Add(childCanvas);
                }
            }

            DataTemplate template = DataTemplate;
            if (template != null)
            {
                FrameworkElement annotation = template.LoadContent() as FrameworkElement;
                if (annotation != null)
                {
                    annotation.Margin = new Thickness(0.0, headerHeight, 0.0, 0.0);
                    grid.Children.Add(annotation);
                }
                // The annotation template binds directly to this node's properties, such as Path
                // and ValueText.
                grid.DataContext = this;
                if (annotation != null)
                {
                    // Measured against a 1000×1000 bound. An annotation larger than the node's
                    // rect in either direction is removed rather than clipped.
                    annotation.Measure(new Size(1000.0, 1000.0));
                    Size desiredSize = annotation.DesiredSize;
                    if (desiredSize.Width > rect.Width || desiredSize.Height > rect.Height)
                    {
                        grid.Children.Remove(annotation);
                    }
                }
            }
        }

        private void ComputeBrush()
        {
            // Nodes at depth 3 and below copy the depth-2 ancestor's brush, recomputed along the
            // way. Their own Highlighted has no effect on the colour.
            if (Depth >= 3)
            {
                if (ParentNode != null)
                {
                    ParentNode.ComputeBrush();
                    Brush = ParentNode.Brush;
                }
                else
                {
                    Brush = null;
                }
                return;
            }

            // Depth 0 stays transparent.
            Color color = Colors.Transparent;
            if (Depth == 1)
            {
                color = TreeMap.PaletteColors[Index];
            }
            else if (Depth == 2)
            {
                color = TreeMap.PaletteColors[ParentNode.Index];
                // The shift runs from -0.3 upward. With 4 siblings, indices 0–3 give -0.3, -0.15,
                // 0 and +0.15, so +0.3 is never reached.
                color = ColorShift.ShiftBrightness(color, -0.3 + 0.6 * Index / ParentNode.Children.Count);
            }
            if (Highlighted)
            {
                // Highlighting adds 0.3 on top of any depth-2 shift.
                color = ColorShift.ShiftBrightness(color, 0.3);
            }
            Brush = new SolidColorBrush(color);
        }

        internal TreeMapNode GetLeafNodeAt(Point point)
        {
            // Bounds are inclusive, so a point on a shared edge goes to the earlier child. A point
            // inside a parent but in a gap between children returns null.
            if (rect.Left <= point.X && point.X <= rect.Right && rect.Top <= point.Y && point.Y <= rect.Bottom)
            {
                if (Children == null || Children.Count == 0)
                {
                    return this;
                }
                foreach (TreeMapNode child in Children)
                {
                    TreeMapNode leaf = child.GetLeafNodeAt(point);
                    if (leaf != null)
                    {
                        return leaf;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Collection of TreeMapNode instances.
    /// </summary>
    public class TreeMapNodeCollection : Collection<TreeMapNode>
    {
    }
}
