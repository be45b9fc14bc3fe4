/*
 * Lays out an axis's annotation area as a panel whose children are stacked across the axis. The
 * children are annotation level visuals added through Add, an optional narrow canvas from
 * AddNarrowAxisVisual, and other elements such as grids. MeasureOverride measures each child by
 * kind against Axis.AnnotationAreaSize and sums the sizes in the stacking direction.
 * ArrangeOverride then places the children one after another in that direction, so a child's
 * position depends on its order in Children. The file also gives AxisAnnotation a scheme type that
 * carries Id, DimensionKind and Orientation, and a named list of such schemes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using ComponentArt.Silverlight.Visualization.Data;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class AxisAnnotationVisual : Panel
    {
        AxisAnnotation axisAnnotation;
        /// <summary>
        /// Holds the canvas created by AddNarrowAxisVisual; it stays null unless that method runs
        /// with a secondary axis width above 0.
        /// </summary>
        internal Canvas NarrowSecondaryAxisCanvas { get; set; }
        public AxisAnnotationVisual(AxisAnnotation axisAnnotation)
        {
            this.axisAnnotation = axisAnnotation;
        }

        /// <summary>
        /// Counts every child, including the narrow canvas and other non-level elements, not only
        /// level visuals; LevelsCount returns the same number.
        /// </summary>
        internal int Count
        {
            get
            {
                return Children.Count;
            }
        }

        internal Axis Axis
        {
            get
            {
                return axisAnnotation.Axis;
            }
        }

        /// <summary>
        /// Caps how many children Add accepts: 100 when there is no axis, otherwise the axis
        /// setting but never below 1, so a setting of 0 still allows one level.
        /// </summary>
        internal int MaximumAnnotationLevel
        {
            get
            {
                if (Axis == null)
                    return 100;
                return Math.Max(1, Axis.MaximumAnnotationLevel);
            }
        }


        /// <summary>
        /// Returns null for a child that is not a level visual, because the cast uses as.
        /// </summary>
        internal AxisAnnotationLevelVisual this[int i]
        {
            get
            {
                return Children[i] as AxisAnnotationLevelVisual;
            }
        }

        internal int LevelsCount
        {
            get
            {
                return Children.Count;
            }
        }

        /// <summary>
        /// Silently ignores the visual when the cap is reached or when it is already a child, so
        /// repeated calls never add a duplicate; the cap counts all children, including a narrow
        /// canvas added earlier.
        /// </summary>
        internal void Add(AxisAnnotationLevelVisual levelVisual)
        {
            if (Children.Count < MaximumAnnotationLevel)
                if (levelVisual.Parent != this)
                {
                    // Called before adding because an element can belong to only one panel at a
                    // time.
                    Utils.Detach(levelVisual);
                    Children.Add(levelVisual);
                }

        }

        internal Size AvailableSize
        {
            get
            {
                return Axis.AnnotationAreaSize;
            }
        }

        internal AxisAnnotationLevelVisual LevelVisual(int i) { return Children[i] as AxisAnnotationLevelVisual; }

        protected override Size MeasureOverride(Size availableSize)
        {
            // For a horizontal axis the children stack top to bottom, so the width is the widest
            // child and the height is the sum; for example, levels of 300x20 and 280x15 give
            // 300x35. A vertical axis swaps these roles.
            double w = 0;
            double h = 0;
            Size available = Axis.AnnotationAreaSize;

            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] is AxisAnnotationLevelVisual)
                {
                    // NaN clears any fixed size left from an earlier pass, so the level is
                    // measured at its natural size.
                    LevelVisual(i).Width = double.NaN;
                    LevelVisual(i).Height = double.NaN;
                    LevelVisual(i).Measure(available);
                }
                else if (Children[i] is Canvas)
                {
                    // The canvas thickness across the axis is ActualSecondaryAxisVisualWidth,
                    // while its length follows the annotation area.
                    if (Axis.IsHorizontal)
                        Children[i].Measure(new Size(available.Width, Axis.ActualSecondaryAxisVisualWidth));
                    else
                        Children[i].Measure(new Size(Axis.ActualSecondaryAxisVisualWidth, available.Height));
                }
                else
                {
                    if (Axis.IsHorizontal)
                        Children[i].Measure(available);
                    else
                        Children[i].Measure(available);
                }

                Size childSize = Children[i].DesiredSize;

                if (Axis.IsHorizontal)
                {
                    w = Math.Max(w, childSize.Width);
                    h = h + childSize.Height;
                }
                else
                {
                    w = w + childSize.Width;
                    h = Math.Max(h, childSize.Height);
                }
            }

            // The panel also fixes its own Width and Height to the measured total.
            Width = w;
            Height = h;
            return new Size(w, h);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = finalSize.Width;
            double y = finalSize.Height;
            CoordinateSystem cs = Axis.CoordinateSystem;
            double rangeLength = 0;
            double rangeStart = 0;
            // For Top and Bottom axes the children are placed last to first; for example, heights
            // 20, 15 and 10 at indexes 0, 1 and 2 put index 2 at y 0, index 1 at y 10 and index 0
            // at y 25.
            bool reversed = Axis.Position == AxisPosition.Bottom || Axis.Position == AxisPosition.Top;
            for (int i = 0; i < Children.Count; i++)
            {
                int ii = reversed ? Children.Count - i - 1 : i;
                Size childSize;
                if (Children[ii] is AxisAnnotationLevelVisual)
                    childSize = LevelVisual(ii).DesiredSize;
                else
                {
                    // Grids take the length of the central plot canvas along the axis instead of
                    // their own size.
                    childSize = (Children[ii] as FrameworkElement).MeaningFulSize();
                    if (Children[ii] is Grid)
                        if (Axis.IsHorizontal)
                            childSize = new Size(Axis.CoordinateSystem.CenterCanvasWidth, childSize.Height);
                        else
                            childSize = new Size(childSize.Width, Axis.CoordinateSystem.CenterCanvasHeight);
                }
                Rect childRect;
                // Horizontal axes advance the y offset by each child's height; vertical axes
                // advance the x offset by each child's width.
                if (Axis.IsHorizontal)
                {
                    childRect = new Rect(rangeStart, rangeLength, childSize.Width, childSize.Height);
                    rangeLength += childSize.Height;
                }
                else
                {
                    childRect = new Rect(rangeStart, rangeLength, childSize.Width, childSize.Height);
                    rangeStart += childSize.Width;
                }
                // Non-level children are shifted to start at the plot area's left or top edge, so
                // they line up with the central canvas.
                if (!(Children[ii] is AxisAnnotationLevelVisual))
                    if (Axis.IsHorizontal)
                        childRect = new Rect(Axis.CoordinateSystem.LeftAxisAreaWidth, childRect.Y, childRect.Width, childRect.Height);
                    else
                        childRect = new Rect(childRect.X, Axis.CoordinateSystem.TopAxisAreaHeight, childRect.Width, childRect.Height);

                Children[ii].Arrange(childRect);
            }
            // Reports the full final size, whatever space the children used.
            return new Size(x, y);
        }

        /// <summary>
        /// Does nothing when the secondary axis width is 0 or less; otherwise each call creates and
        /// appends a new canvas, and this path does not go through the cap in Add.
        /// </summary>
        internal void AddNarrowAxisVisual()
        {
            if (Axis.ActualSecondaryAxisVisualWidth > 0)
            {
                CoordinateSystem cs = Axis.CoordinateSystem;
                NarrowSecondaryAxisCanvas = new Canvas();
                if (Axis.IsHorizontal)
                {
                    NarrowSecondaryAxisCanvas.Height = Axis.ActualSecondaryAxisVisualWidth;
                    NarrowSecondaryAxisCanvas.Width = Axis.CoordinateSystem.CenterCanvasWidth;
                }
                else
                {
                    NarrowSecondaryAxisCanvas.Width = Axis.ActualSecondaryAxisVisualWidth;
                    NarrowSecondaryAxisCanvas.Height = Axis.CoordinateSystem.CenterCanvasHeight;
                }
                Children.Add(NarrowSecondaryAxisCanvas);
            }

        }

   }

    /// <summary>
    /// A scheme containing a single AxisAnnotationCollection.
    /// </summary>
    public class AxisAnnotationScheme : AxisAnnotation, INamedObject
    {
        /// <summary>
        /// Id is a string that uniquely identifies a scheme [or any named object].
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// An AxisAnnotationScheme can be specialized to a specific DataDimensionKind. This is used to select an AxisAnnotation scheme
        /// for a specific axis scaling mapping.
        /// </summary>
        public DataDimensionKind DimensionKind { get; set; }

        /// <summary>
        /// An AxisAnnotationScheme contains a specifc version of levels for a certain orientation.
        /// </summary>
        public System.Windows.Controls.Orientation Orientation { get; set; }
    }

    /// <summary>
    /// A list of AxisAnnotationScheme objects.
    /// </summary>
    public class AxisAnnotationSchemeCollection : NamedObjectList<AxisAnnotationScheme>
    {
    }
}
