/*
 * Extension and static helpers over the WPF visual tree, used by chart controls. Storyboard and
 * transition lookups scan VisualStateManager groups by name. A breadth-first walker and a
 * parent-chain walker underpin name search, typed ancestor search, popup hosting and hit-testing.
 * The hit-test methods map a point or rectangle from root-visual coordinates into a subtree,
 * gather every hit through the private HitTestList callback, then lift each hit to elements of the
 * requested type. Positions are found by transforming the origin into another element's space,
 * with RootVisual supplying the default target, and no state is kept between calls.
 */
namespace ComponentArt.Win.DataVisualization.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public static class Visual
    {
        /// <summary>
        /// Returns the storyboard of the first state whose group name and state name both match
        /// exactly. The result is null when the element is null or nothing matches. Only groups
        /// attached directly to parent are read; FindTransition, by contrast, may step down to a
        /// child.
        /// </summary>
        public static Storyboard FindStoryboard( this FrameworkElement parent, string groupName, string stateName)
        {
            if (parent == null)
            {
                return null;
            }

            foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(parent))
            {
                if (group.Name == groupName)
                {
                    foreach (VisualState state in group.States)
                    {
                        if (state.Name == stateName)
                        {
                            return state.Storyboard;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// From and To are compared with string equality, so null for either end selects a
        /// transition declared without that end. For example, from null and to "Pressed" finds a
        /// transition into Pressed from any state. The first match in the first matching group
        /// wins.
        /// </summary>
        public static VisualTransition FindTransition(this FrameworkElement parent, string groupName, string from, string to)
        {
            if (parent == null)
            {
                return null;
            }
            // Groups usually live on a template's root rather than on the control itself, so when
            // parent has none, its first visual child is searched instead. This steps down one
            // level only.
            if (VisualStateManager.GetVisualStateGroups(parent).Count == 0 && VisualTreeHelper.GetChildrenCount(parent) > 0)
            {
                parent = VisualTreeHelper.GetChild(parent, 0) as FrameworkElement;
            }
            foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(parent))
            {
                if (group.Name == groupName)
                {
                    foreach (VisualTransition transition in group.Transitions)
                    {
                        if (from == transition.From && to == transition.To)
                        {
                            return transition;
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Only direct children of the storyboard are searched, not timelines nested inside them;
        /// parent must not be null.
        /// </summary>
        public static Timeline FindAnimationByName(this Storyboard parent, string animationName)
        {
            foreach (Timeline child in parent.Children)
            {
                if (child.Name == animationName)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Places the popup inside the application's root visual. The host is the root itself if it
        /// is a Panel, otherwise the first Panel found breadth-first, which is the one nearest the
        /// root. When no Panel exists, the popup is left unattached.
        /// </summary>
        public static void AttachToVisualTree(Popup p)
        {
            FrameworkElement rootvisualAsFrameWorkElement = Tools.GetRootVisual();
            FrameworkElement visualTreeHost = null; 
            
            // The root visual does not neccessarily have to be a panel.

            if (rootvisualAsFrameWorkElement is Panel)
            {
                visualTreeHost = rootvisualAsFrameWorkElement;    
            }
            else
            {
                foreach (FrameworkElement element in rootvisualAsFrameWorkElement.WalkVisualTreeBreadthFirst())
                {
                    if (element is Panel)
                    {
                        visualTreeHost = element;
                        break;
                    }
                }
            }

            if (visualTreeHost != null)
            {
                (visualTreeHost as Panel).Children.Insert(0, p);
                p.UpdateLayout();
            }   
        }

        /// <summary>
        /// Removes element from whichever container holds it. The logical parent is preferred, and
        /// the visual parent is the fallback, as for template parts. Parents other than Panel,
        /// Border, ContentPresenter or ContentControl are left untouched, as is an element with no
        /// FrameworkElement parent.
        /// </summary>
        public static void DetachFromVisualTree(this FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            FrameworkElement parentFE = element.Parent as FrameworkElement;
            if (parentFE == null)
            {
                parentFE = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            if (parentFE == null)
            {
                return;
            }

            if (parentFE is Panel)
            {
                (parentFE as Panel).Children.Remove(element);
                return;
            }
            else if (parentFE is Border)
            {
                (parentFE as Border).Child = null;
                return;
            }
            else if (parentFE is ContentPresenter)
            {
                (parentFE as ContentPresenter).Content = null;
                return;
            }
            else if (parentFE is ContentControl)
            {
                (parentFE as ContentControl).Content = null;
                return;
            }
        }

        /// <summary>
        /// Returns where parent's top-left corner lies in grandparent's coordinate space by
        /// transforming the point (0,0). A null grandparent means the topmost ancestor found by
        /// RootVisual, and a null parent yields (0,0).
        /// </summary>
        public static Point PositionRelativeTo(this UIElement parent, UIElement grandparent)
        {
            if (parent == null)
            {
                return new Point(0, 0);
            }

            if (grandparent == null)
            {
                grandparent = parent.RootVisual();
            }

            return parent.TransformToVisual(grandparent).Transform(new Point(0, 0));
        }

        public static UIElement RootVisual(this UIElement el)
        {
            return RootVisual(el, false);
        }

        /// <summary>
        /// Climbs visual parents, falling back to the logical parent when a node has no visual
        /// parent, and returns the last node reached. Unless ignorePopups is set, the climb stops
        /// at the first Popup reached and returns it, so content inside a popup resolves to that
        /// popup rather than the window. If el is itself a Popup, it is returned unchanged. The
        /// result is null when the top node is not a UIElement.
        /// </summary>
        public static UIElement RootVisual(this UIElement el, bool ignorePopups)
        {
            if (el == null)
            {
                return null;
            }

            DependencyObject previous = el;
            DependencyObject current = el;

            while ( current != null  && (ignorePopups || !(previous is Popup) ) )
            {
                previous = current;
                current = VisualTreeHelper.GetParent(previous);
                if (current == null && previous is FrameworkElement)  // Disconnected visual node.
                {
                    current = (previous as FrameworkElement).Parent;
                }
            }

            return previous as UIElement;
        }

        /// <summary>
        /// Subtracts the reference from the point; for example, (50, 40) relative to (10, 15) gives
        /// (40, 25).
        /// </summary>
        public static Point PointRelativeTo(Point point, Point referencePoint)
        {
            return new Point(point.X - referencePoint.X, point.Y - referencePoint.Y);
        }

        /// <summary>
        /// Converts a root-visual point into referenceElement's local frame by subtracting that
        /// element's position within its own root.
        /// </summary>
        public static Point PointRelativeTo(Point point, UIElement referenceElement)
        {
            Point reference = PositionRelativeTo(referenceElement, null);
            return PointRelativeTo(point, reference);
        }

        /// <summary>
        /// Lazily yields visual parents from nearest to farthest, excluding e itself. The walk ends
        /// at the first parent that is not a UIElement.
        /// </summary>
        public static IEnumerable<UIElement> WalkVisualTreeAncestry(this UIElement e)
        {
            if (e != null)
            {
                UIElement p = VisualTreeHelper.GetParent(e) as UIElement;
                while (p != null)
                {
                    yield return p;
                    p = VisualTreeHelper.GetParent(p) as UIElement;
                }
            }
        }

        /// <summary>
        /// Returns the nearest ancestor that is a T, never el itself; default(T) when there is none
        /// or el is null.
        /// </summary>
        public static T ParentOfType<T>(UIElement el)
        {
            if (el == null)
            {
                return default(T);
            }
            foreach(object o in el.WalkVisualTreeAncestry())
            {
                if (o is T)
                {
                    return (T) o;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns the first UIElement of type T encountered walking the ancestry tree (including the subtree root itself).
        /// If the subtree root is encountered before an element of type T, default(T) is returned. 
        /// </summary>
        /// <typeparam name="T">Parent type to find.</typeparam>
        /// <param name="el">Child element</param>
        /// <param name="subtree">Subtree root in which to search the visual tree.  Walking stops here.</param>
        public static T ParentOfType<T>(UIElement el, UIElement subtree)
        {
            if (el == null)
            {
                return default(T);
            }
            foreach (object o in el.WalkVisualTreeAncestry())
            {
                if (o is T)
                {
                    return (T)o;
                }
                // The type test runs first, so subtree itself is returned when it is a T.
                if (o == subtree)
                {
                    break;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Breadth-first order means that when names repeat, the match nearest the root wins.
        /// Parent itself is checked first.
        /// </summary>
        public static UIElement FindElementByName(UIElement parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (var e in parent.WalkVisualTreeBreadthFirst())
            {
                if (e.GetValue(FrameworkElement.NameProperty) != null && (string) e.GetValue(FrameworkElement.NameProperty) == name)
                {
                    return e;
                }
            }
            return null;
        }

        public static Color GetColorFromHexString(string s)
        {
            return ColorExt.FromString(s);
        }

        /// <summary>
        /// Accumulates every visual reported by a hit test. Dispose only empties the list, so the
        /// using blocks drop the collected references when enumeration ends.
        /// </summary>
        class HitTestList : IDisposable
        {
            internal Collection<DependencyObject> Elements;

            internal HitTestList()
            {
                this.Elements = new Collection<DependencyObject>();
            }

            internal HitTestResultBehavior ResultCallback(HitTestResult result)
            {
                this.Elements.Add(result.VisualHit);
                // Continue keeps the hit test going, so every visual under the point or geometry
                // is collected, topmost first.
                return HitTestResultBehavior.Continue;
            }

            public void Dispose()
            {
                this.Elements.Clear();   
            }
        }

        /// <summary>
        /// Euclidean distance; for example, (0,0) to (3,4) gives sqrt(9 + 16) = 5.
        /// </summary>
        public static double GetDistance(Point p1, Point p2)
        {
            double horDist = Math.Abs(p1.X - p2.X);
            double verDist = Math.Abs(p1.Y - p2.Y);
            return Math.Sqrt(Math.Pow(horDist, 2) + Math.Pow(verDist, 2));
        }

        /// <summary>
        /// CancelDrag runs only when the thumb is dragging and capturing the mouse returns false.
        /// When capture succeeds, the drag continues.
        /// </summary>
        public static void CancelDrag(Thumb thumb)
        {
            if (thumb != null && thumb.IsDragging && !thumb.CaptureMouse())
            {
                thumb.CancelDrag();
            }
        }

        /// <summary>
        ///  Breadth-first visual tree enumerator
        /// </summary> 
        public static IEnumerable<UIElement> WalkVisualTreeBreadthFirst(this UIElement parent)
        {
            // Lazily yields parent first, then each level in child order. Children that are not
            // UIElements are dropped together with their whole subtrees. Changes made to the tree
            // during enumeration affect only nodes not yet dequeued.
            if (parent != null)
            {
                Queue<UIElement> queue = new Queue<UIElement>();
                queue.Enqueue(parent);

                while (queue.Count > 0)
                {
                    UIElement element = queue.Dequeue();
                    yield return element;

                    int count = VisualTreeHelper.GetChildrenCount(element);
                    for (int i = 0; i < count; i++)
                    {
                        object child = VisualTreeHelper.GetChild(element, i);
                        if (child is UIElement) queue.Enqueue(child as UIElement);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a closed clockwise outline of the border's rendered box, rounding each corner by
        /// its own radius; border thickness is not subtracted. For a 100 by 50 border with all
        /// radii 10, the path starts at (10,0), lines to (90,0), arcs to (100,10), goes down to
        /// (100,40), arcs to (90,50), crosses to (10,50), arcs to (0,40), goes up to (0,10) and
        /// arcs back to (10,0). The result is null for a null border or before layout gives a
        /// positive size.
        /// </summary>
        public static Geometry GetGeometry(this Border myBorder)
        {
            if (myBorder == null)
            {
                return null;
            }

            double width = myBorder.ActualWidth;
            double height = myBorder.ActualHeight;

            if (width > 0 && height > 0)
            {
                PathFigure pf = new PathFigure
                {
                    IsClosed = true,
                    StartPoint = new Point(myBorder.CornerRadius.TopLeft, 0)
                };

                pf.Segments.Add(new LineSegment()
                {
                    Point = new Point(width - myBorder.CornerRadius.TopRight, 0)
                });
                pf.Segments.Add(new ArcSegment()
                {
                    Point = new Point(width, myBorder.CornerRadius.TopRight),
                    Size = new Size(myBorder.CornerRadius.TopRight,
                                        myBorder.CornerRadius.TopRight),
                    SweepDirection = SweepDirection.Clockwise
                });

                pf.Segments.Add(new LineSegment()
                {
                    Point = new Point(width,
                                        height - myBorder.CornerRadius.BottomRight)
                });
                pf.Segments.Add(new ArcSegment()
                {
                    Point = new Point(width - myBorder.CornerRadius.BottomRight,
                                        height),
                    Size = new Size(myBorder.CornerRadius.BottomRight,
                                        myBorder.CornerRadius.BottomRight),
                    SweepDirection = SweepDirection.Clockwise
                });

                pf.Segments.Add(new LineSegment()
                {
                    Point = new Point(myBorder.CornerRadius.BottomLeft, height)
                });
                pf.Segments.Add(new ArcSegment()
                {
                    Point = new Point(0, height - myBorder.CornerRadius.BottomLeft),
                    Size = new Size(myBorder.CornerRadius.BottomLeft,
                                        myBorder.CornerRadius.BottomLeft),
                    SweepDirection = SweepDirection.Clockwise
                });

                pf.Segments.Add(new LineSegment()
                {
                    Point = new Point(0, myBorder.CornerRadius.TopLeft)
                });

                pf.Segments.Add(new ArcSegment()
                {
                    Point = new Point(myBorder.CornerRadius.TopLeft, 0),
                    Size = new Size(myBorder.CornerRadius.TopLeft,
                                        myBorder.CornerRadius.TopLeft),
                    SweepDirection = SweepDirection.Clockwise
                });


                return new PathGeometry() { Figures = { pf } };
            }

            return null;
        }

        /// <summary>
        ///  Breadth-first visual tree enumerator accepting a condition stopping descent into a sub tree.
        /// </summary> 
        public static IEnumerable<UIElement> SelectiveWalkVisualTreeBreadthFirst(this UIElement parent, Func<UIElement, bool> skipCondition)
        {
            // skipCondition is never applied to parent itself. A child for which it returns true
            // is neither yielded nor descended into; for example, c => c is Popup prunes popup
            // subtrees.
            if (parent != null)
            {
                Queue<UIElement> queue = new Queue<UIElement>();
                queue.Enqueue(parent);

                while (queue.Count > 0)
                {
                    UIElement element = queue.Dequeue();
                    yield return element;

                    int count = VisualTreeHelper.GetChildrenCount(element);
                    for (int i = 0; i < count; i++)
                    {
                        object child = VisualTreeHelper.GetChild(element, i);
                        if (child is UIElement && !skipCondition(child as UIElement)) queue.Enqueue(child as UIElement);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct T ancestors of the visuals under a point given in root-visual
        /// coordinates, searching within subtree, or the root visual when subtree is null.
        /// Execution is deferred, so the hit test runs on the first MoveNext, against the tree as
        /// it is then.
        /// </summary>
        public static IEnumerable<T> FindElementsInHostCoordinates<T>(Point intersectingPoint, UIElement subtree) where T : UIElement
        {
            if (subtree == null)
            {
                subtree = Tools.GetRootVisual();
                if (subtree == null) yield break;
            }

            // transform the argument from the root visual's coordinate system to that of the subtree
            intersectingPoint = Visual.RootVisual(subtree).TranslatePoint(intersectingPoint, subtree);

            // The hits list lives for the whole enumeration and is cleared when enumeration ends
            // or the caller disposes the enumerator.
            using (HitTestList hits = new HitTestList())
            {
                System.Windows.Media.VisualTreeHelper.HitTest(subtree, null, hits.ResultCallback, new PointHitTestParameters(intersectingPoint));

                Collection<object> objects = new Collection<object>();
                foreach (DependencyObject obj in hits.Elements)
                {
                    if (obj is UIElement)
                    {
                        // Each hit is lifted to its T ancestors, up to and including subtree. The
                        // walk starts at the hit's parent, so the hit visual itself is not
                        // type-tested. Contains keeps each element once in first-seen order, so
                        // ancestors of the topmost hits come first.
                        foreach (UIElement el in (obj as UIElement).WalkVisualTreeAncestry())
                        {
                            if (el is T && !objects.Contains(el)) objects.Add(el);
                            if (el == subtree) break;
                        }
                    }
                }
                foreach (var obj in objects)
                {
                    if (obj is T) yield return (T)obj;
                }
            }
        }

        /// <summary>
        /// Hit test a UIElement subtree based on a provided rect and return all UIElements of type T that intersect.
        /// </summary>
        /// <typeparam name="T">The type of UIElement to search for.</typeparam>
        /// <param name="intersectingRect">Rectangle in coordinates relative to the system UIElement.</param>
        /// <param name="subtree">The subtree to search, null for system UIElement.</param>
        public static IEnumerable<T> FindElementsInHostCoordinates<T>(Rect intersectingRect, UIElement subtree) where T : UIElement
        {
            if (subtree == null)
            {
                subtree = Tools.GetRootVisual();
                if (subtree == null) yield break;
            }

            // transform the argument from the root visual's coordinate system to that of the subtree
            intersectingRect.Location = Visual.RootVisual(subtree).TranslatePoint(intersectingRect.Location, subtree);

            using (HitTestList hits = new HitTestList())
            {
                // Only the rectangle's location is translated into subtree coordinates; its width
                // and height are used unchanged.
                RectangleGeometry rg = new RectangleGeometry(intersectingRect);

                // Geometry hit testing reports every visual the rectangle touches, not only those
                // under a single point.
                System.Windows.Media.VisualTreeHelper.HitTest(subtree, null, hits.ResultCallback, new GeometryHitTestParameters(rg));

                Collection<T> objects = new Collection<T>();
                foreach (DependencyObject obj in hits.Elements)
                {
                    // A hit that is itself a T is kept. Otherwise its nearest T ancestor is kept,
                    // with subtree as the stop point through ParentOfType. Duplicates are dropped
                    // and first-seen order is preserved.
                    if (obj is T && !objects.Contains(obj as T))
                    {
                        objects.Add(obj as T);
                    }
                    else if (!(obj is T))
                    {
                        T parentT = ParentOfType<T>(obj as UIElement, subtree);
                        if (parentT != default(T) && !objects.Contains(parentT))
                        {
                            objects.Add(parentT);
                        }
                    }
                }
                foreach (var obj in objects)
                {
                    // Skips any null entries in the collected list.
                    if (obj != null)
                    {
                        yield return obj;
                    }
                }
            }
        }
    }
}
