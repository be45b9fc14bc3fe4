/*
 * Shows any object as a tree that can be expanded and collapsed. A yellow dot expands the Target,
 * or the DataContext when Target is null. ObjectPresentation.CreatePresentation picks a layout for
 * each value: dictionary, sequence, exception, user control, reflected properties, or a plain text
 * or colour leaf. Each row of a 2x2 grid holds an ExpandButton and a description. Its hidden
 * second row holds an ExpandedContent, whose GetVisual builds child presentations only when the
 * row is first expanded. So each click builds one more level, and the values shown are read at
 * that moment.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class ModelBrowser : ContentControl
    {
        /// <summary>
        /// Grey levels shared by every instance: 240 is the light background used behind all cells
        /// and 192 is the darker border line drawn by InBorder.
        /// </summary>
        static byte backcc = 240, bordcc = 192;
        static Brush back = new SolidColorBrush(Color.FromArgb(255, backcc, backcc, backcc));
        static Brush bord = new SolidColorBrush(Color.FromArgb(255, bordcc, bordcc, bordcc));
        static Brush blck = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Holds the dot button first, then the wrapped model view while expanded.
        /// </summary>
        StackPanel displayPanel;
        /// <summary>
        /// Flips on every click, including a click where no view could be built because Target and
        /// DataContext were both null.
        /// </summary>
        bool contentsExpanded;
        /// <summary>
        /// While expanded this refers to the wrapping Grid, not the raw presentation, because
        /// ExpandCollapse replaces it after wrapping; that is what gets removed on collapse.
        /// </summary>
        FrameworkElement modelVisual;


        public ModelBrowser()
        {
            CreateContent();
        }

        /// <summary>
        /// Builds the fixed chrome once: a scroll viewer capped at 800 high around a vertical panel
        /// whose first child is the 16x16 hit area holding the 8x8 dot.
        /// </summary>
        void CreateContent()
        {
            ScrollViewer scv = 
                new ScrollViewer()
                {
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Padding = new Thickness(1),
                    MaxHeight = 800
                };
                
            ContentControl bttn = 
                new ContentControl()
                {
                    Width = 16,
                    Height = 16,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left
                };

            bttn.Content = new Ellipse() { Fill = new SolidColorBrush(Colors.Yellow), Stroke = new SolidColorBrush(Colors.Black), StrokeThickness = 1, Width = 8, Height = 8 };
            bttn.MouseDown += new MouseButtonEventHandler(bttn_MouseDown);
            displayPanel = new StackPanel() { Margin = new Thickness(1) };
            displayPanel.Children.Add(bttn);
            scv.Content = displayPanel;
            Content = scv;
            Visibility = Visibility.Visible;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
        }

        void bttn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ExpandCollapse();
        }

        public object Target { get; set; }

        /// <summary>
        /// Collapsing discards the view entirely, so every expand rebuilds it from Target and shows
        /// property values as they are at that click.
        /// </summary>
        void ExpandCollapse()
        {
            if (contentsExpanded)
            {
                displayPanel.Children.Remove(modelVisual);
                modelVisual = null;
            }
            else
            {
                // DataContext is copied only while Target is still null; once a target has been
                // taken, later DataContext changes are not picked up.
                if (Target == null)
                    Target = DataContext;
                if (modelVisual == null && Target != null)
                    modelVisual = GetView(Target);
                if (modelVisual != null)
                {
                    // protective frameworkElement
                    Panel containerPanel = new Grid();  
                    // The rectangle stretches to fill the grid behind the view, painting the whole
                    // area with the light background brush.
                    containerPanel.Children.Add(new Rectangle()
                    {
                        Fill = back,
                        Stroke = back,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    });
                    containerPanel.Children.Add(modelVisual);
                    modelVisual = containerPanel;
                    displayPanel.Children.Add(modelVisual);
                }
            }
            contentsExpanded = !contentsExpanded;
        }

        FrameworkElement GetView(object target)
        {
            return ObjectPresentation.CreatePresentation(target);
        }

        #region class ObjectPresentation: Grid

        /// <summary>
        /// Grid row 0 has a 16-wide button column and an auto-sized description column. Row 1 holds
        /// the expanded part and has zero height until the user expands the node.
        /// </summary>
        class ObjectPresentation : Grid
        {
            /// <summary>
            /// Rebuilt on each expand. It stays referenced after a collapse, so offset changes
            /// still reach it while it is out of the tree.
            /// </summary>
            FrameworkElement expansionVisual;
            ExpandButton xButt;
            /// <summary>
            /// Expanded content is shifted left by this amount through a negative left margin, so a
            /// value's children start under whatever sits to its left rather than under its own
            /// description column.
            /// </summary>
            double horizontalOffsetOfExpandedPart;
            FrameworkElement elementToTheLeft;

            /// <summary>
            /// A null expandedPart makes a leaf with no button; any non-null value makes the node
            /// expandable, and is rendered as text unless it is an ExpandedContent.
            /// </summary>
            public ObjectPresentation(object description, object expandedPart)
            {
                Description = description;
                ExpandedPart = expandedPart;
                // 16 matches the button column width, so a top-level node's children line up with
                // the node's left edge.
                HorizontalOffsetOfExpandedPart = 16;
                CreateLayout();
            }

            void CreateLayout()
            {
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(16) }); // width of butt
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                // A leaf's button has zero width, so column 0 collapses and the description spans
                // both columns from the left edge.
                xButt = new ExpandButton(ExpandedPart != null);
                if (ExpandedPart != null)
                {
                    xButt.MouseLeftButtonDown += new MouseButtonEventHandler(xButt_MouseLeftButtonDown);
                    xButt.SetValue(Grid.RowProperty, 0);
                    xButt.SetValue(Grid.ColumnProperty, 0);
                    xButt.VerticalAlignment = VerticalAlignment.Center;
                    xButt.HorizontalAlignment = HorizontalAlignment.Center;
                }
                else
                {
                    xButt.Width = 0;
                }
                Children.Add(xButt);

                FrameworkElement fe = GetDescriptionVisual();
                fe.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.Children.Add(fe);
                fe.HorizontalAlignment = HorizontalAlignment.Stretch;
                fe.SetValue(Grid.RowProperty, 0);
                if (ExpandedPart != null)
                {
                    fe.SetValue(Grid.ColumnProperty, 1);
                }
                else
                {
                    fe.SetValue(Grid.RowProperty, 0);
                    fe.SetValue(Grid.ColumnProperty, 0);
                    fe.SetValue(Grid.ColumnSpanProperty, 2);
                }

                RowDefinitions[1].Height = new GridLength(0);
                HorizontalAlignment = HorizontalAlignment.Stretch;
            }

            /// <summary>
            /// Set by ExpandedContent2Columns to the name cell of the same row. ActualWidth is
            /// often still 0 before layout, so the SizeChanged subscription is what carries the
            /// real width; e.g. a 90-wide name cell gives a left margin of -90.
            /// </summary>
            internal FrameworkElement ElementToTheLeft
            {
                set
                {
                    elementToTheLeft = value;
                    if (elementToTheLeft != null)
                    {
                        HorizontalOffsetOfExpandedPart = elementToTheLeft.ActualWidth;
                        elementToTheLeft.SizeChanged += new SizeChangedEventHandler(elementToTheLeft_SizeChanged);
                    }
                }
            }

            void elementToTheLeft_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                HorizontalOffsetOfExpandedPart = e.NewSize.Width;
            }

            public object Description { get; set; }

            public object ExpandedPart { get; set; }

            /// <summary>
            /// Reapplies the margin immediately when the expansion visual exists, so a resize of
            /// the left neighbour moves already expanded children.
            /// </summary>
            public double HorizontalOffsetOfExpandedPart
            {
                get { return horizontalOffsetOfExpandedPart; }
                set
                {
                    horizontalOffsetOfExpandedPart = value;
                    if (expansionVisual != null)
                        expansionVisual.Margin = new Thickness(-horizontalOffsetOfExpandedPart, 0, 0, 0);
                }
            }

            #region METHODS & PROPS ADD/DEL/MODIFY

            // fabric methods
            public static ObjectPresentation CreatePresentation(object target)
            {
                // Dictionaries are tested before IEnumerable because every IDictionary is also
                // enumerable; strings, which are enumerable too, are turned back into leaves
                // inside EnumerablePresentation.
                if (target == null)
                    return new ObjectPresentation("null", null);

                IDictionary dictionary = target as IDictionary;
                if (dictionary != null)
                    return DictionaryPresentation(target);

                IEnumerable een = target as IEnumerable;
                if (een != null)
                    return EnumerablePresentation(een);

                if (target is Exception)
                    return ExceptionPresentation((Exception)target);

                // IsSubclassOf is strict, so an instance whose type is exactly UserControl is not
                // routed here and falls through to the property view.
                if (target.GetType().IsSubclassOf(typeof(UserControl)))
                    return UserControlPresentation(target as UserControl);

                if (target.GetType().IsClass())
                    return PropertiesPresentation(target, target.GetType());

                // Anything left is shown as a leaf; a Color arriving here becomes a swatch through
                // GetDescriptionVisual.
                return new ObjectPresentation(target, null);
            }

            public static ObjectPresentation DictionaryPresentation(object target)
            {
                IDictionary dictionary = target as IDictionary;

                // This scroll viewer is configured but never attached to the returned
                // presentation.
                ScrollViewer scv = new ScrollViewer();
                scv.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                scv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                scv.MaxHeight = 400;

                Collection<object> keys;
                Collection<object> values;

                keys = new Collection<object>();
                values = new Collection<object>();

                // Keys and values are copied now, when the node is built, into parallel lists; the
                // entries become child presentations only when the node is expanded.
                foreach (DictionaryEntry pair in dictionary)
                {
                    keys.Add(pair.Key);
                    values.Add(pair.Value);
                }

                return new ObjectPresentation(
                    "Dictionary Items [" + dictionary.Count + "]",
                    new ExpandedContent2Columns(keys, values));
            }

            public static ObjectPresentation EnumerablePresentation(IEnumerable target)
            {
                if (target is string)
                    return new ObjectPresentation(target, null);

                // Probes emptiness with its own enumerator; the items are then collected by a
                // second enumeration inside the ExpandedContent1Column constructor.
                if (!target.GetEnumerator().MoveNext())
                    return new ObjectPresentation("(none)", null);

                return new ObjectPresentation(target, new ExpandedContent1Column(target));
            }

            public static ObjectPresentation ExceptionPresentation(Exception ex)
            {
                Collection<object> names = new Collection<object>();
                Collection<object> values = new Collection<object>();

                ExceptionWithContext exwc = ex as ExceptionWithContext;
                // Context object and parameters appear only for ExceptionWithContext; every
                // exception still gets the stack trace and inner exception rows.
                if (exwc != null)
                {
                    if (exwc.ExceptionContext != null)
                    {
                        names.Add("Occured in object");
                        values.Add(exwc.ExceptionContext);
                    }
                    for (int i = 0; i < exwc.NumberOfParameters; i++)
                    {
                        names.Add(exwc.ParameterDescription(i));
                        values.Add(exwc.Parameter(i));
                    }
                }
                if (ex.StackTrace != null)
                {
                    names.Add("Stack Trace");
                    // Carriage returns are stripped before splitting on line feeds, so each stack
                    // frame becomes one string in an array, which CreatePresentation then shows as
                    // an expandable list of lines.
                    values.Add((ex.StackTrace.Replace("\r", "").Split(new char[] { '\n' })));
                }
                names.Add("Inner Exception");
                // Always added; with no inner exception the row shows the leaf "null".
                values.Add(ex.InnerException);

                return new ObjectPresentation(
                    "Exception: " + ex.Message,
                    new ExpandedContent2Columns(names, values));
            }

            /// <summary>
            /// Describes target as seen through type: its own public properties, plus a "Base Type"
            /// row that recurses on the same target at the base type. Any exception thrown while
            /// building, including from a property getter, makes the whole level return null.
            /// </summary>
            public static ObjectPresentation PropertiesPresentation(object target, Type type)
            {
                try
                {
                string targetDesc = target.ToString();

                // The type name replaces ToString text when ToString only echoes the type's full
                // name, or when this is a base-type level, where the instance's own ToString would
                // describe the runtime type.
                if (targetDesc.Contains(type.FullName)
                    || type != target.GetType()
                    )
                    targetDesc = type.Name;

                if (target is FrameworkElement
                    && !string.IsNullOrEmpty((target as FrameworkElement).Name))
                    targetDesc += " Name=" + (target as FrameworkElement).Name;

                // Every property value at this level is read now, when the node is built, and not
                // when it is expanded.
                PropertyInfo[] props = type.GetProperties();

                Type basetype = type.BaseType();
                PropertyInfo[] baseProps = null;
                if (basetype != null)
                    baseProps = basetype.GetProperties();

                Collection<object> names = new Collection<object>();
                Collection<object> values = new Collection<object>();

                // Recursion stops when the base type is object, so System.Object's members never
                // get their own level.
                if (basetype != typeof(object))
                {
                    names.Add("Base Type");
                    values.Add(PropertiesPresentation(target, basetype));
                }

                for (int i = 0; i < props.Length; i++)
                {
                    // Only for types with more than 20 properties: a property whose name also
                    // exists on the base type is skipped here, because the "Base Type" row already
                    // lists it. Smaller types list all of their properties, inherited ones
                    // included.
                    if (props.Length > 20)
                    {
                        bool found = false;
                        for (int j = 0; j < baseProps.Length; j++)
                        {
                            if (baseProps[j].Name == props[i].Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            continue;
                    }
                    names.Add(props[i].Name);
                    // GetValue with null index arguments works only for non-indexed properties; an
                    // indexer throws here and ends in the catch below.
                    values.Add(props[i].GetValue(target, null));
                }

                // A base-type level left with no rows is skipped by moving on to the next base
                // type. The runtime type itself is never skipped, so the top level always yields a
                // node.
                if (names.Count == 0 && target.GetType() != type)
                    return PropertiesPresentation(target, basetype);

                return new ObjectPresentation(
                    targetDesc, // that's description!
                    new ExpandedContent2Columns(names, values));
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// Named children come first, followed by one "Properties" row holding a ready-built
            /// property presentation, which ExpandedContent2Columns uses as is.
            /// </summary>
            public static ObjectPresentation UserControlPresentation(UserControl target)
            {
                Collection<object> names = new Collection<object>();
                Collection<object> values = new Collection<object>();
                PopulateNamedChildren(target, target, names, values);

                names.Add("Properties");
                values.Add(PropertiesPresentation(target, target.GetType()));
                return new ObjectPresentation(target.GetType().Name, new ExpandedContent2Columns(names, values));
            }

            /// <summary>
            /// Walks the whole visual tree under target depth-first, in child order. A named
            /// element is listed only if container.FindName resolves that name. The walk continues
            /// beneath every element, listed or not, so named elements nested inside named ones are
            /// found too.
            /// </summary>
            static void PopulateNamedChildren(FrameworkElement container, FrameworkElement target, Collection<object> names, Collection<object> objects)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(target); i++)
                {
                    FrameworkElement fe =
                        VisualTreeHelper.GetChild(target, i) as FrameworkElement;
                    if (fe != null)
                    {
                        if(!string.IsNullOrEmpty(fe.Name) 
                            && container.FindName(fe.Name) != null)
                        {
                            names.Add(fe.Name);
                            objects.Add(fe);
                        }
                        PopulateNamedChildren(container, fe, names, objects);
                    }
                }
            }

            #endregion

            #region EVENT HANDLING

            void xButt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                HandleClick();
            }

            #endregion

            /// <summary>
            /// The button keeps the expanded state. Toggling it first lets the triangle update
            /// before the row is rebuilt or removed.
            /// </summary>
            void HandleClick()
            {
                xButt.Expanded = !xButt.Expanded;
                if (xButt.Expanded)
                    ExpandContent();
                else
                    CollapseContent();
            }

            /// <summary>
            /// A fresh visual is built on every expand, so values and child presentations reflect
            /// the objects at the time of the click.
            /// </summary>
            void ExpandContent()
            {
                expansionVisual = GetExpansionVisual();
                expansionVisual.SetValue(Grid.RowProperty, 1);
                expansionVisual.SetValue(Grid.ColumnProperty, 1);
                RowDefinitions[1].Height = new GridLength(1, GridUnitType.Auto);
                expansionVisual.Margin = new Thickness(-HorizontalOffsetOfExpandedPart, 0, 0, 0);
                Children.Add(expansionVisual);
            }

            /// <summary>
            /// Collapsing discards the visual from the tree and sets the row height back to zero,
            /// so the row takes no space.
            /// </summary>
            void CollapseContent()
            {
                Children.Remove(expansionVisual);
                RowDefinitions[1].Height = new GridLength(0);
            }

            /// <summary>
            /// A FrameworkElement description is used as is. A Color becomes a swatch. Strings are
            /// shown verbatim; other values become text, where ToString output ending in the type
            /// name is shortened to the bare type name.
            /// </summary>
            FrameworkElement GetDescriptionVisual()
            {
                if (Description is FrameworkElement)
                    return Description as FrameworkElement;

                if (Description is Color)
                    return GetColorDescriptionVisual((Color)Description);

                string desc;
                if (Description == null)
                    desc = "null";
                else
                {
                    desc = Description.ToString();
                    string typeName = Description.GetType().Name;

                    if (!(Description is string) && desc.EndsWith(typeName))
                        desc = typeName;
                }
                return GetTextBlock(desc);
            }

            /// <summary>
            /// Opaque red, for example, shows a red swatch, then "#FFFF0000", then "255,255,0,0":
            /// the hex and decimal forms both run in A, R, G, B order.
            /// </summary>
            public FrameworkElement GetColorDescriptionVisual(Color color)
            {
                StackPanel stpn = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    Background = back,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                stpn.Children.Add(new Rectangle()
                {
                    Height = 12,
                    Width = 20,
                    Fill = new SolidColorBrush(color),
                    Stroke = new SolidColorBrush(Colors.Gray),
                    Margin = new Thickness(5, 0, 2, 0)
                });

                stpn.Children.Add(GetTextBlock("#" + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2")));

                stpn.Children.Add(GetTextBlock(
                    color.A.ToString() + "," +
                    color.R.ToString() + "," +
                    color.G.ToString() + "," +
                    color.B.ToString()
                ));
                return InBorder(stpn);
            }

            /// <summary>
            /// Only ExpandedContent produces child rows; any other non-null expanded part is shown
            /// as a single text cell.
            /// </summary>
            FrameworkElement GetExpansionVisual()
            {
                FrameworkElement fe;
                if (ExpandedPart is ExpandedContent)
                    fe = InBorder((ExpandedPart as ExpandedContent).GetVisual());
                else
                    fe = GetTextBlock(ExpandedPart);
                return fe;
            }

            /// <summary>
            /// Strings are shown verbatim and Type objects by short name. For other objects,
            /// ToString output that ends with the short type name is reduced to that name: an
            /// unoverridden ToString on class A.B.Foo gives "A.B.Foo", which is shown as "Foo".
            /// </summary>
            public static FrameworkElement GetTextBlock(object obj)
            {
                string desc;
                if (obj is string)
                    desc = (string)obj;
                else if (obj is Type)
                    desc = (obj as Type).Name;
                else
                {
                    desc = obj.ToString();
                    string typeName = obj.GetType().Name;

                    if (desc.EndsWith(typeName))
                        desc = typeName;
                }

                return InBorder(new TextBlock()
                {
                    Text = desc,
                    Foreground = blck
                });
            }

            /// <summary>
            /// eats the passed frameworkElement and returns the result; decorates
            /// DOES CHANGE PADDING! not sure if additional wrap is required
            /// </summary>
            internal static FrameworkElement InBorder(FrameworkElement fe)
            {
                // The right and bottom margins of -1 make neighbouring bordered cells overlap by
                // one pixel, so shared edges are drawn as a single line.
                return new Border()
                {
                    Background = back,
                    BorderBrush = bord,
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    Child = fe,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    Padding = new Thickness(3, 0, 3, 0), 
                    Margin = new Thickness(0,0,-1,-1)
                };
            }
        }
        #endregion

        #region class ExpandButton: ContentControl

        /// <summary>
        /// Without an expansion it keeps no shape, paints white and ignores Expanded, so leaves
        /// cannot change state.
        /// </summary>
        class ExpandButton : ContentControl
        {
            Polygon polExpanded, polCollapsed;
            bool hasExpansion;
            bool expanded;

            public ExpandButton(bool hasExpansion)
            {
                this.hasExpansion = hasExpansion;

                if (hasExpansion)
                {

                    PointCollection pcoll;
                    pcoll = new PointCollection();
                    // Both triangles are drawn in a 12-unit area centred in the 16-wide button
                    // column: collapsed points right, and expanded is a right triangle in the
                    // lower right corner.
                    pcoll.Add(new Point(2, 2));
                    pcoll.Add(new Point(2, 10));
                    pcoll.Add(new Point(10, 6));
                    polCollapsed = new Polygon() { Points = pcoll, Stroke = new SolidColorBrush(Colors.Gray), Fill = new SolidColorBrush(Colors.Yellow) };
                    pcoll = new PointCollection();
                    pcoll.Add(new Point(2, 10));
                    pcoll.Add(new Point(10, 2));
                    pcoll.Add(new Point(10, 10));
                    polExpanded = new Polygon() { Points = pcoll, Stroke = new SolidColorBrush(Colors.Gray), Fill = new SolidColorBrush(Colors.Yellow) };


                    Content = polCollapsed;
                    Background = new SolidColorBrush(Color.FromArgb(255, 160, 160, 160));
                }
                else
                {
                    Background = new SolidColorBrush(Colors.White);
                }
            }

            public bool Expanded
            {
                get { return expanded; }
                set
                {
                    if (hasExpansion)
                    {
                        expanded = value;
                        Content = expanded ? polExpanded : polCollapsed;
                    }
                }
            }
        }
        #endregion

        #region class ExpandedContent

        /// <summary>
        /// The base returns null. Only subclasses produce visuals; GetExpansionVisual passes their
        /// result to InBorder.
        /// </summary>
        class ExpandedContent
        {
            public virtual FrameworkElement GetVisual()
            {
                return null;
            }
        }
        #endregion

        #region class ExpandedContent2Columns: ExpandedContent

        /// <summary>
        /// Holds parallel lists; the left item at index i labels the right item at the same index,
        /// and both lists must be at least leftCol.Count long.
        /// </summary>
        class ExpandedContent2Columns : ExpandedContent
        {
            public ExpandedContent2Columns(Collection<object> leftColumn, Collection<object> rightColumn)
            {
                LeftColumn = leftColumn;
                RightColumn = rightColumn;
            }
            public Collection<object> LeftColumn { get; set; }
            public Collection<object> RightColumn { get; set; }

            /// <summary>
            /// Builds one auto-sized row per left item. It puts a text cell in column 0 and a
            /// presentation of the right item in column 1, then ties the presentation's left offset
            /// to that text cell.
            /// </summary>
            public override FrameworkElement GetVisual()
            {
                Collection<object> leftCol = LeftColumn;
                Collection<object> rightCol = RightColumn;
                Grid stpn = new Grid() { Margin = new Thickness(0) };
                stpn.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                stpn.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

                int i;
                for (i = 0; i < leftCol.Count; i++)
                {
                    stpn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                }

                ScrollViewer scv = new ScrollViewer()
                {
                    Content = stpn,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Padding = new Thickness(2),
                    BorderThickness = new Thickness(0)
                };
                for (i = 0; i < leftCol.Count; i++)
                {
                    // A row that throws while being built is left empty; the remaining rows are
                    // still added.
                    try
                    {
                        FrameworkElement fe1 = ObjectPresentation.GetTextBlock(leftCol[i]);

                        fe1.SetValue(Grid.ColumnProperty, 0);
                        fe1.SetValue(Grid.RowProperty, i);
                        stpn.Children.Add(fe1);

                        ObjectPresentation fe2;

                        // Ready-made presentations such as "Base Type" or "Properties" are
                        // inserted directly; raw values are classified through CreatePresentation.
                        if (rightCol[i] is ObjectPresentation)
                        {
                            fe2 = rightCol[i] as ObjectPresentation;
                            Panel oldGrid = fe2.Parent as Panel;
                            if (oldGrid != null)
                                oldGrid.Children.Remove(fe2);
                        }
                        else
                            fe2 = ObjectPresentation.CreatePresentation(rightCol[i]);

                        fe2.SetValue(Grid.ColumnProperty, 1);
                        fe2.SetValue(Grid.RowProperty, i);
                        fe2.ElementToTheLeft = fe1;
                        stpn.Children.Add(fe2);
                    }
                    catch
                    {
                    }
                }
                return scv;
            }
        }
        #endregion

        #region class ExpandedContent1Column : ExpandedContent

        class ExpandedContent1Column : ExpandedContent
        {
            /// <summary>
            /// Keeps the given collection itself as Items; the other constructor copies the
            /// sequence into a new list.
            /// </summary>
            public ExpandedContent1Column(Collection<object> collection)
            {
                Items = collection;
            }

            public ExpandedContent1Column(IEnumerable collection)
            {
                Items = new Collection<object>();
                IEnumerator ie = collection.GetEnumerator();
                while (ie.MoveNext())
                {
                    Items.Add(ie.Current);
                }
            }

            public Collection<object> Items { get; set; }

            /// <summary>
            /// Builds one presentation per item in enumeration order, inside a scroll viewer capped
            /// at 400 high; null presentations are skipped without being counted.
            /// </summary>
            public override FrameworkElement GetVisual()
            {
                ScrollViewer scv = new ScrollViewer()
                {
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    MaxHeight = 400

                };
                int maxItems = 300;
                StackPanel stpn = new StackPanel()
                {
                    Background = back,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                int c = 0;
                foreach (object obj in Items)
                {
                    var visRes = ObjectPresentation.CreatePresentation(obj);
                    if (visRes != null)
                    {
                        stpn.Children.Add(visRes);
                        // The counter is checked after each add, so the loop stops once it exceeds
                        // maxItems: with 1000 items, the 301st is added, c becomes 301 and the
                        // loop breaks.
                        if (++c > maxItems)
                            break;
                    }
                }
                scv.Content = stpn;
                return scv;
            }
        }
        #endregion
    }
}
