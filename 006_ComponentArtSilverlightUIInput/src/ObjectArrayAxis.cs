/*
 * Lays an ordered list of arbitrary objects evenly along the axis, so the slider can only rest on
 * those items. loadItems copies the public Items value into the private items list whenever Items
 * is replaced. It also does so whenever Items changes, if Items raises collection-change
 * notifications. Every lookup and drawing method reads that copy. Positions are the index times
 * segmentSize, the axis length divided by the number of gaps between items. Pixel-to-value
 * conversion rounds to the nearest index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Input
{
    public class ObjectArrayAxis : BaseAxis
    {
        #region Private members
        /// <summary>
        /// The copy of Items that all conversions index into. It stays empty until Items is set,
        /// and Dispose empties it.
        /// </summary>
        private Collection<object> items;
        #endregion

        #region Depedency properties

        /// <summary>
        /// Here LargeChange counts items to skip on a major step, defaulting to 5.
        /// </summary>
        public static readonly DependencyProperty LargeChangeProperty =
            DependencyProperty.Register("LargeChange", typeof(Int32), typeof(ObjectArrayAxis),
            new PropertyMetadata(5, new PropertyChangedCallback(OnLargeChangePropertyChanged)));

        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ICollection), typeof(ObjectArrayAxis),
            new PropertyMetadata(new PropertyChangedCallback(OnItemsPropertyChanged)));
        #endregion
        #region Constructors
        public ObjectArrayAxis()
            : base()
        {
            items = new Collection<object>();
        }
        #endregion


        #region Dependency property registered event methods
        #endregion
        #region Additional methods
        internal override void drawTickMarks()
        {
            if (MainGrid == null || _loadingComplete == false)
                return;
            base.drawTickMarks();

            if (TickMarkPosition == SliderAxisTickMarkPositions.None)
                return;

            // At least two items are required because segmentSize divides by Count - 1.
            if (items.Count < 2) return;

            int Start = 0;
            int End = items.Count;

            // With end marks hidden the first and last items are skipped, so 5 items draw indexes
            // 1 to 3.
            if (ShowEndTickMarks == false)
            {
                Start = 1;
                End--;
            }

            // Each mark is labelled with the item's ToString, so the items need not be strings.
            for (int i = Start; i < End; i++)
                drawSingleTickMark(items[i], GetPositionForIndex(i), items[i].ToString());
        }

        private double axisSize
        {
            get
            {
                return AxisLine.ActualSize;
            }
        }

        private double segmentSize
        {
            get
            {
                // For example, 5 items on a 200-pixel axis give 4 gaps of 50 pixels.
                return axisSize / (items.Count - 1);
            }
        }

        private int GetNearestTickMarkIndex(double pixel)
        {
            // A negative pixel, or a list too short to divide, maps to index 0, and a pixel past
            // the end maps to the last index. Otherwise, with 50-pixel segments, pixel 130 gives
            // round(2.6) = 3.
            if (items == null || items.Count < 2 || pixel < 0)
                return 0;

            if (pixel > axisSize)
                return items.Count - 1;

            return (int)Math.Round(pixel/segmentSize);
        }

        private double GetPositionForIndex(int index)
        {
            // A negative index clamps to 0 and an index above Count clamps to the axis length. Any
            // other index scales linearly, rounded to whole pixels, so index 3 with 50-pixel
            // segments gives 150.
            if (index < 0)
                return 0;

            if (index > items.Count)
                return axisSize;

         
            return Math.Round(index*segmentSize);
        }
        #endregion
        #region BaseAxis implementation

        public override object GetAxisValue(double pixel)
        {
            // With a single item every pixel returns that item, because GetNearestTickMarkIndex
            // gives 0 for short lists.
            if (items.Count < 1)
                return null;

            return items[GetNearestTickMarkIndex(pixel)];
        }

        public override double GetPositionForAxisValue(object o, SliderAxisValueRangeEdges edge)
        {
            // Objects not in the list, and lists of fewer than two items, sit at position 0.
            // Contains and IndexOf use the items' equality, so among duplicates the first match
            // wins.
            if (items.Count < 2 || !items.Contains(o))
                return 0;

            return GetPositionForIndex(items.IndexOf(o));
        }

        public override object GetAxisValue(object fromObj, SliderTickMarkTraversalDirection direction, SliderTickMarkKind step)
        {
            if (fromObj == null || items.Count < 2 || !items.Contains(fromObj))
                return null;

            // A minor step moves one item and a major step moves LargeChange items. Stepping past
            // either end gives null rather than clamping, as index 2 minus 5 does.
            int delta = 1;

            if (step == SliderTickMarkKind.Major)
                delta = this.LargeChange;

            if (direction == SliderTickMarkTraversalDirection.Previous)
                delta = -delta;

            int newIndex = items.IndexOf(fromObj) + delta;

            if (newIndex < 0 || newIndex > items.Count-1)
                return null;

            return items[newIndex];
        }

        public override object GetAxisMinimum()
        {
            // The first and last items act as the range ends, and an empty list has neither.
            if (items.Count < 1)
                return null;

            return items[0];
        }

        public override object GetAxisMaximum()
        {
            if (items.Count < 1)
                return null;

            return items[items.Count - 1];
        }
        #endregion

        #region Properties
        public Int32 LargeChange
        {
            get { return (Int32)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        static void OnLargeChangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObjectArrayAxis slider = d as ObjectArrayAxis;
            if (slider != null) slider.OnLargeChangeChanged();
        }

        void OnLargeChangeChanged()
        {
        }
        
        [System.ComponentModel.TypeConverter(typeof(ComponentArt.Silverlight.UI.Utils.ObjectCollectionTypeConverter))]
        public ICollection Items
        {
            get { return (ICollection)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        static void OnItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObjectArrayAxis axis = d as ObjectArrayAxis;
            if (axis != null)
            {
                // Remove handler for oldValue.CollectionChanged
                if (e.OldValue is INotifyCollectionChanged)
                {
                    (e.OldValue as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(axis.Items_CollectionChanged);
                }
                axis.OnItemsChanged();
            }
        }

        void OnItemsChanged()
        {
            // Removing the handler before adding it keeps a single subscription when the same
            // collection is assigned again.
            if (Items is INotifyCollectionChanged)
            {
                (Items as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                (Items as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            }
            loadItems();
        }

        /// <summary>
        /// Rebuilds the copy from scratch on every change, then redraws and notifies. Adding or
        /// removing one item therefore shifts the positions of the others.
        /// </summary>
        private void loadItems()
        {
            items.Clear();
            if (Items != null)
                foreach (Object o  in Items)
                    items.Add(o);
            drawAxis();
            fireAxisChangedEvent();
           
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            loadItems();
        }
        #endregion
        
      #region IDisposable Members
        public override void Dispose()
      {
          // Disposal detaches from the current Items and empties the copy, leaving the axis
          // without values.
          if (Items is INotifyCollectionChanged)
          {
              (Items as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
          }
          items.Clear();
      }
#endregion
    }
}
