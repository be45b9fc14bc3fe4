/*
 * Indexes data items by date in a calendar tree: the root splits them by year, its children by
 * month, and so on down to nodes for single seconds, which hold the items. The children of a node
 * form a singly linked list through FirstChild and Next, kept in ascending coordinate order, with
 * ParentNode pointing back. Add walks a date down this path, creating nodes as needed and counting
 * the date in every node it passes. The queries read the finished tree: nodes at a level, the
 * highest nodes holding one date, the upper level, and the first and last item.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// FrameworkElement supplies the SetBinding and DataContext that Value uses.
    /// </summary>
    internal class DateTimeTree : FrameworkElement
    {
        private DateTimeLevel level;
        /// <summary>
        /// Value of this node's field within its parent's period: the year for a Year node, the
        /// month for a Month node, and so on down to the second for a Second node.
        /// </summary>
        private int coordinate;
        /// <summary>
        /// Number of Add calls that passed through this node, so repeated dates are counted each
        /// time.
        /// </summary>
        private int count;
        /// <summary>
        /// Item stored at a leaf; a later Add of a date in the same second replaces the earlier
        /// item.
        /// </summary>
        private object data;

        /// <summary>
        /// Builds a whole tree under a root at level None. Each item's x value, read through
        /// xValueBinding, must be a DateTime or the cast throws.
        /// </summary>
        public DateTimeTree(System.Collections.IEnumerable source, Binding xValueBinding)
            : this(DateTimeLevel.None, 0)
        {
            System.Collections.IEnumerator enumerator = source.GetEnumerator();
            while (enumerator.MoveNext())
            {
                BoundProperty bp = new BoundProperty(xValueBinding, enumerator.Current);
                DateTime dt = (DateTime)bp.Value;
                Add(dt, enumerator.Current);
            }
        }

        /// <summary>
        /// Binds PropertyValue to propertyName with source as the DataContext, then returns what
        /// the binding produced. Each call replaces the previous binding and data context.
        /// </summary>
        public object Value(object source, string propertyName)
        {
            Binding b = new Binding(propertyName);
            b.Mode = BindingMode.OneWay;
            this.SetBinding(PropertyValueProperty, b);
            DataContext = source;
            return PropertyValue;
        }

        public static readonly DependencyProperty PropertyValueProperty = DependencyProperty.Register("PropertyValue", typeof(Object), typeof(DateTimeTree), new PropertyMetadata(OnPropertyValueChanged));

        public object PropertyValue
        {
            get { return (Object)GetValue(PropertyValueProperty); }
            set { SetValue(PropertyValueProperty, value); }
        }

        private static void OnPropertyValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Creates an empty node; FindOrCreateChildNode sets ParentNode and the sibling link.
        /// </summary>
        public DateTimeTree(DateTimeLevel level, int coordinate)
        {
            this.level = level;
            this.coordinate = coordinate;
            count = 0;
            ParentNode = null;
            FirstChild = null;
            Next = null;
        }

        public int Coordinate
        {
            get
            {
                return coordinate;
            }
        }


        public DateTimeLevel Level
        {
            get
            {
                return level;
            }
        }

        public int Count
        {
            get
            {
                return count;
            }
        }

        /// <summary>
        /// Follows first children while the current node has no later sibling, and returns the
        /// level of the first node that has one, or of the leaf. For 3 Mar and 9 Mar of one year it
        /// passes the year and March nodes, stops at the node for the 3rd, and returns Day.
        /// </summary>
        public DateTimeLevel GetUpperLevel()
        {
            DateTimeTree t = this;
            while (t.FirstChild != null && t.Next == null)
            {
                t = t.FirstChild;
            }
            return t.Level;
        }

        /// <summary>
        /// Items come out depth-first, left to right, which is ascending date order.
        /// </summary>
        public Collection<object> GetDataCollection()
        {
            Collection<object> ret = new Collection<object>();
            CollectData(ret);
            return ret;
        }

        private void CollectData(Collection<object> collection)
        {
            if (data != null)
            {
                collection.Add(data);
            }
            DateTimeTree t = FirstChild;
            while (t != null)
            {
                t.CollectData(collection);
                t = t.Next;
            }
        }

        public DateTimeTree ParentNode
        {
            get;
            set;
        }
        public DateTimeTree FirstChild
        {
            get;
            set;
        }
        public DateTimeTree Next
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves are only at Second level, because ChildCoordinate returns -1 there; every other
        /// node hands the date to the child for its next field.
        /// </summary>
        public void Add(DateTime dateTime, object data)
        {
            count++;
            int coord = ChildCoordinate(dateTime);
            if (coord >= 0)
            {
                this.data = null;
                DateTimeTree c = FindOrCreateChildNode(coord);
                c.Add(dateTime, data);
            }
            else
            {
                this.data = data;
            }
        }

        /// <summary>
        /// Position of the date one level finer, such as the month for a Year node. Returns -1 for
        /// Second and any level not listed, which marks a leaf.
        /// </summary>
        internal int ChildCoordinate(DateTime dateTime)
        {
            int ret = -1;
            switch (level)
            {
                case DateTimeLevel.Minute:
                    ret = dateTime.Second;
                    break;
                case DateTimeLevel.Hour:
                    ret = dateTime.Minute;
                    break;
                case DateTimeLevel.Day:
                    ret = dateTime.Hour;
                    break;
                case DateTimeLevel.Month:
                    ret = dateTime.Day;
                    break;
                case DateTimeLevel.Year:
                    ret = dateTime.Month;
                    break;
                case DateTimeLevel.None:
                    ret = dateTime.Year;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Returns the child with this coordinate, or splices a new node one level finer in before
        /// the first larger coordinate. With children 3 and 9, coordinate 5 gives 3, 5, 9.
        /// </summary>
        private DateTimeTree FindOrCreateChildNode(int coordinate)
        {
            DateTimeTree t = FirstChild;
            DateTimeTree prev = null;
            while (t != null && t.Coordinate < coordinate)
            {
                prev = t;
                t = t.Next;
            }
            if (t != null && t.Coordinate == coordinate)
            {
                return t;
            }
            DateTimeTree ret = new DateTimeTree(level - 1, coordinate);
            ret.ParentNode = this;
            if (prev != null)
            {
                prev.Next = ret;
            }
            else
            {
                FirstChild = ret;
            }
            ret.Next = t;
            return ret;
        }

        /// <summary>
        /// None asks for the unified frontier; any other level lists every node at that level in
        /// date order.
        /// </summary>
        internal Collection<DateTimeTree> ListLevel(DateTimeLevel listLevel)
        {
            if (listLevel == DateTimeLevel.None)
            {
                return FrontierWithSingleDataAtUnifiedLevel();
            }
            Collection<DateTimeTree> list = new Collection<DateTimeTree>();
            AddLevel(list, listLevel);
            return list;
        }
        
        /// <summary>
        /// Stops at nodes already finer than listLevel and does not descend below a matching node.
        /// </summary>
        internal void AddLevel(Collection<DateTimeTree> collection, DateTimeLevel listLevel)
{
            if (Level < listLevel)
            {
                return;
            }
            if (Level == listLevel)
            {
                collection.Add(this);
                return;
            }
            DateTimeTree c = FirstChild;
            while (c != null)
            {
                c.AddLevel(collection, listLevel);
                c = c.Next;
            }
        }

        /// <summary>
        /// Highest nodes whose subtree holds exactly one date, in date order. An empty tree gives
        /// none. A leaf holding two dates of the same second has no children and is not listed.
        /// </summary>
        internal Collection<DateTimeTree> FrontierWithSingleData()
        {
            Collection<DateTimeTree> ret = new Collection<DateTimeTree>();
            AddFrontierWithSingleData(ret);
            return ret;
        }

        private void AddFrontierWithSingleData(Collection<DateTimeTree> collection)
        {
            if (Count == 1)
            {
                collection.Add(this);
                return;
            }
            DateTimeTree c = FirstChild;
            while (c != null)
            {
                c.AddFrontierWithSingleData(collection);
                c = c.Next;
            }
        }

        /// <summary>
        /// Brings every frontier node down to the finest frontier level by following first
        /// children. Each frontier node holds one date, so its first child is its only child.
        /// Example: 5 Mar, 9 Apr 10:00 and 9 Apr 11:00 give frontier levels Month, Hour and Hour.
        /// The March node then descends to the Hour node of 5 Mar 00:00.
        /// </summary>
        internal Collection<DateTimeTree> FrontierWithSingleDataAtUnifiedLevel()
        {
            Collection<DateTimeTree> frontier = FrontierWithSingleData();
            int level = (int)DateTimeLevel.None;
            for (int i = 0; i < frontier.Count; i++)
            {
                int l = (int)frontier[i].Level;
                level = Math.Min(level, l);
            }
            Collection<DateTimeTree> place = new Collection<DateTimeTree>();
            for (int i = 0; i < frontier.Count; i++)
            {
                DateTimeTree t = frontier[i];
                while (((int)t.Level > level) && (t.FirstChild != null))
                {
                    t = t.FirstChild;
                }
                place.Add(t);
            }
            return place;
        }

        /// <summary>
        /// Item of the earliest date, reached through first children; null for an empty tree.
        /// </summary>
        public object First
        {
            get
            {
                if (FirstChild != null)
                {
                    return FirstChild.First;
                }
                return data;
            }
        }

        /// <summary>
        /// Item of the latest date: walks to the last child at each level before recursing into it.
        /// </summary>
        public object Last
        {
            get
            {
                if (FirstChild != null)
                {
                    DateTimeTree c = FirstChild;
                    while (c != null)
                    {
                        if (c.Next == null)
                        {
                            return c.Last;
                        }
                        c = c.Next;
                    }
                }
                return data;
            }

        }
    }

}
