/*
 * Models one entry of an ItemFlow control: each ItemFlowItem holds text, an image source, a
 * selection flag and a string dictionary of attributes, and owns an ItemFlowItemVisual built in
 * its constructor. ParentCanvas and ParentItemFlow must be set before Initalize, which puts the
 * visual on the canvas and fills it from the parent's base image and the item's own image.
 * Stacking order and visibility are then changed through that visual. ItemFlowItemDataContext
 * exposes an item's values for binding, and ItemFlowItemEventArgs carries an item with its index.
 */
namespace ComponentArt.Silverlight.UI.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    
    public class ItemFlowItemEventArgs : EventArgs
    {
        /// <summary>
        /// The item the event refers to, paired with its position in Index.
        /// </summary>
        public ItemFlowItem Item;
        public int Index;
        public ItemFlowItemEventArgs(ItemFlowItem iClickedItem, int iIndex)
        {
            Item = iClickedItem;
            Index = iIndex;
        }
    }
    public class ItemFlowItem : System.Windows.Controls.Control
    {
        #region Fields and Properties

        internal ItemFlowItemVisual myItemVisual;
        public DataTemplate ItemTemplate { get; set; } 
        private Canvas _parentcanvas;
        internal ImageSource _image;
        public string Text { get; set; }
        public Boolean IsSelected { get; set; }
        private ItemFlowItemCollection _items;
       
        /// <summary>
        /// Set to true by Initalize once the visual is on the canvas and populated.
        /// </summary>
        public Boolean Initialized { get; set; }

        
        /// Lets each item have a backpointer to its parent.
        
        public ItemFlow ParentItemFlow { get; set; }
        public Canvas ParentCanvas
        {
            get
            {
                return _parentcanvas;
            }
            set
            {
                this._parentcanvas = value;
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return _image;
            }
            set
            {
                this._image = value;
            }
        }
        public ObservableCollection<ItemFlowItem> Items
        {
            get
            {
                return _items;
            }
        }

        /// Defines a dependency property "Attributes" with a dictionary type
        
        public static readonly DependencyProperty AttributesProperty =
                DependencyProperty.RegisterAttached(
                "Attributes",
                typeof(Dictionary<string, string>),
                typeof(ItemFlowItem),
                new PropertyMetadata(OnAttributesPropertyChanged));

        
        /// Wraps the XAML dependency property to make it a public property
        
        public Dictionary<string, string> Attributes
        {
            get
            {
                return (Dictionary<string, string>)GetValue(AttributesProperty);
            }
            set
            {
                SetValue(AttributesProperty, value);
            }
        }

        
        /// Called when the XAML attached dependency property changes.
        
        private static void OnAttributesPropertyChanged(
                DependencyObject dpObj,
                DependencyPropertyChangedEventArgs change)
        {
        
        }

        internal void OnAttributesChanged(RoutedEventArgs e)
        {
        }

        #endregion

        
        /// Constructor with populated attributes
        
        public ItemFlowItem(Dictionary<string, string> id) : this() { Attributes = id; }

        
        /// Default constructor
        
        public ItemFlowItem()
        {
            this.Attributes = new Dictionary<string,string>();
            this.Text = string.Empty;
            // The visual is created eagerly, so myItemVisual is non-null for every later call on
            // the item.
            myItemVisual = new ItemFlowItemVisual(this);
            myItemVisual.ItemCanvas.Cursor = System.Windows.Input.Cursors.Hand;
        }
        /// <summary>
        /// Needs ParentCanvas and ParentItemFlow already assigned; either being null throws a
        /// NullReferenceException before Initialized is set.
        /// </summary>
        internal void Initalize()
        {
            // The visual joins the canvas before its content is populated.
            ParentCanvas.Children.Add(this.myItemVisual);
            myItemVisual.PopulateContent(ParentItemFlow.BaseImageSource == null ? null: ParentItemFlow.BaseImageSource, ImageSource);
            this.Initialized = true;
        }
        internal void SetPosition(Point p1, Point p2, Point p3, Point p4)
        {
        }
        internal void SetZIndexProperty(int newIndex)
        {
            // Canvas.ZIndex orders siblings within the same canvas, so a higher value draws this
            // visual above visuals with lower values.
            myItemVisual.SetValue(Canvas.ZIndexProperty, newIndex);
        }
        internal void SetVisibilityProperty(Visibility visible)
        {
            myItemVisual.SetValue(Grid.VisibilityProperty, visible);
        }
        private void CreateLoading()
        {
        }
        private void SetLoadingPosition(Point p1, Point p2, Point p3, Point p4)
        {
        }
        private void Add(ItemFlowItem Item)
        {
            ParentItemFlow.Items.Add(Item);
        }
    }
    /// <summary>
    /// Every getter except ParentItemFlow reads through Item, so Item must be set before binding
    /// reads them, or a NullReferenceException is thrown.
    /// </summary>
    public class ItemFlowItemDataContext
    {
        public ItemFlowItem Item
        {
            get;
            set;
        }

        public string Index
        {
            get
            {
                return Item.myItemVisual.Index.ToString();

            }
        }

        public String Text
        {
            get
            {
                return Item.Text;
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return Item.ImageSource;

            }
        }

        public String Width
        {
            get
            {
                // ActualWidth is 0 until layout has run, so this reads "0" before the grid is
                // measured.
                return Convert.ToString(Item.myItemVisual.ItemGrid.ActualWidth);
            }
        }
        public String Height
        {
            get
            {
                // Reports half the grid's rendered height; for example, an ActualHeight of 200
                // yields "100".
                return Convert.ToString(Item.myItemVisual.ItemGrid.ActualHeight / 2);
            }
        }

        public ItemFlow ParentItemFlow
        {
            get;
            set;
        }
    }
}
