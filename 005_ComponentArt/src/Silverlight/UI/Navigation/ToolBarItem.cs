/*
 * Implements one ToolBar button whose template shows an icon and text in one of several text/image
 * layouts, and which swaps icons for the hover and disabled states. Icon paths are stored as
 * strings and turned into images by putting the parent ToolBar's BaseImageSource in front of them.
 * The resulting images live in the Effective properties, which the mouse and IsEnabled handlers
 * read. OnApplyTemplate must run before most of this works: it finds the named template parts,
 * resolves an Inherit layout against the parent, builds the icons and hooks the inner button's
 * events. Clicks and mouse enter/leave raise the item's own events first and then call into the
 * parent ToolBar, so the item expects to sit directly in a ToolBar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public class ToolBarItem : Button
    {

        /// <summary>
        /// Template parts found by name in OnApplyTemplate; they stay null until a template is
        /// applied, and the change handlers below check for that before touching them.
        /// </summary>
        public Button itemButton;
        public StackPanel outerStack;
        public StackPanel innerStack;
        public TextBlock leftTextBlock;
        public TextBlock rightTextBlock;
        public Image icon;

        /// <summary>
        /// Sets how the icon and text are laid out; Inherit is resolved against the parent ToolBar
        /// only when the template is applied.
        /// </summary>
        public static readonly DependencyProperty ItemTextImageRelationProperty = DependencyProperty.RegisterAttached("ItemTextImageRelation",
                                                                                          typeof(ToolBar.ToolBarTextImageRelation),
                                                                                          typeof(ToolBar),
                                                                                          new PropertyMetadata(OnItemTextImageRelationPropertyChanged));
        /// <summary>
        /// Raised by the inner button's handlers, each before the matching ToolBar method is
        /// called.
        /// </summary>
        public event EventHandler<EventArgs> Click;
        public event EventHandler<EventArgs> MouseEnter;
        public event EventHandler<EventArgs> MouseLeave;

        public static readonly DependencyProperty TextProperty =
        DependencyProperty.RegisterAttached("Text", typeof(string), typeof(ToolBarItem), new PropertyMetadata(OnTextPropertyChanged));
        public static readonly DependencyProperty ToolTipContentProperty
            = DependencyProperty.RegisterAttached("ToolTipContent", typeof(object), typeof(ToolBarItem), new PropertyMetadata(OnToolTipContentPropertyChanged));

        /// <summary>
        /// Resolved image for the normal state, built by OnIconPropertyChanged from IconSource; the
        /// three Effective properties are what the state handlers assign to the icon.
        /// </summary>
        public static readonly DependencyProperty EffectiveIconSourceProperty =
        DependencyProperty.Register("EffectiveIconSource",
                      typeof(ImageSource),
                      typeof(ToolBarItem),
                      new PropertyMetadata(OnEffectiveIconSourcePropertyChanged));
        /// <summary>
        /// The three string icon paths share OnIconPropertyChanged, so changing any of them
        /// rebuilds every effective image that has a path.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
       DependencyProperty.RegisterAttached("IconSource",
                                 typeof(string),
                                 typeof(ToolBarItem),
                                 new PropertyMetadata(OnIconPropertyChanged));

        public static readonly DependencyProperty EffectiveHoverIconSourceProperty =
        DependencyProperty.Register("EffectiveHoverIconSource",
                       typeof(ImageSource),
                       typeof(ToolBarItem),
                       new PropertyMetadata(OnEffectiveHoverIconSourcePropertyChanged));

        public static readonly DependencyProperty HoverIconProperty =
        DependencyProperty.RegisterAttached("HoverIconSource",
                                  typeof(string),
                                  typeof(ToolBarItem),
                                  new PropertyMetadata(OnIconPropertyChanged));

        public static readonly DependencyProperty EffectiveDisabledIconSourceProperty =
        DependencyProperty.Register("EffectiveDisabledIconSource",
                      typeof(ImageSource),
                      typeof(ToolBarItem),
                      new PropertyMetadata(OnEffectiveDisabledIconSourcePropertyChanged));
        public static readonly DependencyProperty DisabledIconProperty =
        DependencyProperty.RegisterAttached("DisabledIconSource",
                                  typeof(string),
                                  typeof(ToolBarItem),
                                  new PropertyMetadata(OnIconPropertyChanged));

        /// <summary>
        /// When set before the template is applied, OnApplyTemplate replaces the contents of
        /// OuterStack with a ContentControl that uses this template.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty =
        DependencyProperty.RegisterAttached("ItemTemplate",
                                  typeof(DataTemplate),
                                  typeof(ToolBarItem),
                                  new PropertyMetadata(OnItemTemplatePropertyChanged));
        public ToolBar.ToolBarTextImageRelation ItemTextImageRelation
        {
            get { return (ToolBar.ToolBarTextImageRelation)GetValue(ItemTextImageRelationProperty); }
            set { SetValue(ItemTextImageRelationProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public object ToolTipContent
        {
            get { return GetValue(ToolTipContentProperty); }
            set { SetValue(ToolTipContentProperty, value); }
        }
        public ImageSource EffectiveIconSource
        {
            get { return (ImageSource)GetValue(EffectiveIconSourceProperty); }
            set { SetValue(EffectiveIconSourceProperty, value); }
        }
        public string IconSource
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        public ImageSource EffectiveHoverIconSource
        {
            get { return (ImageSource)GetValue(EffectiveHoverIconSourceProperty); }
            set { SetValue(EffectiveHoverIconSourceProperty, value); }
        }
        public string HoverIconSource
        {
            get { return (string)GetValue(HoverIconProperty); }
            set { SetValue(HoverIconProperty, value); }
        }

        public ImageSource EffectiveDisabledIconSource
        {
            get { return (ImageSource)GetValue(EffectiveDisabledIconSourceProperty); }
            set { SetValue(EffectiveDisabledIconSourceProperty, value); }
        }
        public string DisabledIconSource
        {
            get { return (string)GetValue(DisabledIconProperty); }
            set { SetValue(DisabledIconProperty, value); }
        }
        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty,
                         value);
            }
        }
        /// <summary>
        /// Runs on each IsEnabled change once the template is applied: enabling shows the normal
        /// image and disabling shows the disabled image; if the image needed is null, the icon
        /// keeps whatever it showed.
        /// </summary>
        private static void ToolBarItem_IsEnabledChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            ToolBarItem item = d as ToolBarItem;
            if (item != null)
            {
                if (item.EffectiveIconSource != null && item.IsEnabled == true)
                {
                    item.icon.Source = item.EffectiveIconSource;

                }
                else if (item.EffectiveDisabledIconSource != null && item.IsEnabled == false)
                {
                    item.icon.Source = item.EffectiveDisabledIconSource;
                }

            }

        }
        private static void OnEffectiveIconSourcePropertyChanged(DependencyObject d,
                                                         DependencyPropertyChangedEventArgs e)
        {
        }
        private static void OnEffectiveDisabledIconSourcePropertyChanged(DependencyObject d,
                                                         DependencyPropertyChangedEventArgs e)
        {
        }
        private static void OnEffectiveHoverIconSourcePropertyChanged(DependencyObject d,
                                                         DependencyPropertyChangedEventArgs e)
        {
        }
        private static void OnToolTipContentPropertyChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {

        }
        /// <summary>
        /// Passes the new value as it stands, so Inherit set here falls to the default layout
        /// branch; only OnApplyTemplate looks up the parent's setting. Does nothing before the
        /// template parts exist.
        /// </summary>
        private static void OnItemTextImageRelationPropertyChanged(DependencyObject d,
                                                          DependencyPropertyChangedEventArgs e)
        {
            ToolBarItem oItem = d as ToolBarItem;
            if (oItem != null)
            {
                oItem.UpdateTextImageRelation(oItem.ItemTextImageRelation);
            }
        }
        /// <summary>
        /// Needs both a parent, which must be a ToolBar, and the Icon part, so changes made before
        /// the template is applied are skipped and OnApplyTemplate calls this again to catch up.
        /// Only the normal image is put on the icon here; the disabled and hover images are stored
        /// for the state handlers. A path set back to null leaves its previous effective image in
        /// place.
        /// </summary>
        private static void OnIconPropertyChanged(DependencyObject d,
                                                 DependencyPropertyChangedEventArgs e)
        {
            ToolBarItem oItem = d as ToolBarItem;

            if (oItem != null)
            {
                if ((oItem.Parent != null) && (oItem.icon != null))
                {
                    if (oItem.IconSource != null)
                    {
                        // Each path is resolved against the parent's BaseImageSource as it is at
                        // this moment.
                        oItem.EffectiveIconSource = oItem.AddImagesSources(((ToolBar)oItem.Parent).BaseImageSource,
                            oItem.IconSource);
                        oItem.icon.Source = oItem.EffectiveIconSource;
                    }
                    if (oItem.DisabledIconSource != null)
                    {
                        oItem.EffectiveDisabledIconSource = oItem.AddImagesSources(((ToolBar)oItem.Parent).BaseImageSource,
                            oItem.DisabledIconSource);
                    }
                    if (oItem.HoverIconSource != null)
                    {
                        oItem.EffectiveHoverIconSource = oItem.AddImagesSources(((ToolBar)oItem.Parent).BaseImageSource,
                            oItem.HoverIconSource);
                    }
                }
            }

        }

        /// <summary>
        /// Both text blocks get the same text; UpdateTextImageRelation decides which one is
        /// visible.
        /// </summary>
        private static void OnTextPropertyChanged(DependencyObject d,
                                          DependencyPropertyChangedEventArgs e)
        {
            ToolBarItem oItem = d as ToolBarItem;

            if (oItem != null)
            {
                if (oItem.leftTextBlock != null)
                {
                    oItem.leftTextBlock.Text = oItem.Text;
                }
                if (oItem.rightTextBlock != null)
                {
                    oItem.rightTextBlock.Text = oItem.Text;
                }
            }

        }
        private static void OnItemTemplatePropertyChanged(DependencyObject d,
                                          DependencyPropertyChangedEventArgs e)
        {

        }

        public ToolBarItem()
        {
            this.DefaultStyleKey = typeof(ToolBarItem);
        }
        /// <summary>
        /// Chains to the default constructor, so the style key is set before Attributes is stored
        /// and its change handler runs.
        /// </summary>
        public ToolBarItem(Dictionary<string, string> id)
            : this()
        {
            this.Attributes = id;

        }

        /// <summary>
        /// Hook for subclasses; OnAttributesChanged calls it with the name AttributesChanged, and
        /// here it does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {

        }

        /// <summary>
        /// Joins the base path and the icon path as plain strings with no separator added: base
        /// "Images/" with "save.png" gives "Images/save.png", while base "Images" would give
        /// "Imagessave.png". A null base uses the path alone, and the Uri may be relative or
        /// absolute.
        /// </summary>
        internal ImageSource AddImagesSources(string baseImageSource, string imageSource)
        {
            if (baseImageSource != null)
            {
                return new BitmapImage(new Uri(baseImageSource + imageSource, UriKind.RelativeOrAbsolute));

            }
            else
            {
                return new BitmapImage(new Uri(imageSource, UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// An explicit Style on the item wins; only an item without one takes the parent ToolBar's
        /// ItemStyle, and a null ItemStyle leaves it unstyled. The sender must be a ToolBarItem
        /// whose Parent is a ToolBar, or the casts throw.
        /// </summary>
        protected virtual void item_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBarItem Item = (ToolBarItem)sender;
            //if the item doesn't have a style assigned
            if (Item.Style == null)
            {
                //assign the toolbar's style to the item
                if (((ToolBar)Item.Parent).ItemStyle != null)
                {
                    Item.Style = ((ToolBar)Item.Parent).ItemStyle;
                }

            }

        }

        /// <summary>
        /// Expects parts named OuterStack, InnerStack, ItemButton, LeftText, RightText and Icon;
        /// the text and icon parts are used only when all three of those are present.
        /// </summary>
        public override void OnApplyTemplate()
        {

            this.outerStack = (StackPanel)this.GetTemplateChild("OuterStack");
            this.innerStack = (StackPanel)this.GetTemplateChild("InnerStack");
            // The tooltip is attached only if content is set by the time the template is applied,
            // since the ToolTipContent change handler does nothing.
            if (ToolTipContent != null)
            {
                ToolTip toolTip = new ToolTip();
                toolTip.Content = ToolTipContent;
                ToolTipService.SetToolTip(this, ToolTipContent);
            }
            if (this.GetTemplateChild("ItemButton") != null)
            {
                this.itemButton = (Button)this.GetTemplateChild("ItemButton");
                this.itemButton.MouseEnter += new MouseEventHandler(itemButton_MouseEnter);
                this.itemButton.MouseLeave += new MouseEventHandler(itemButton_MouseLeave);
                this.itemButton.Click += new RoutedEventHandler(itemButton_Click);

                // Copies the item's tooltip placement onto the inner button, and below onto the
                // icon.
                ToolTipService.SetPlacement(this.itemButton, ToolTipService.GetPlacement(this));

            }
            if (this.GetTemplateChild("LeftText") != null && this.GetTemplateChild("RightText") != null && this.GetTemplateChild("Icon") != null)
            {
                this.leftTextBlock = (TextBlock)this.GetTemplateChild("LeftText");
                this.rightTextBlock = (TextBlock)this.GetTemplateChild("RightText");
                this.icon = (Image)this.GetTemplateChild("Icon");
                ToolTipService.SetPlacement(this.icon, ToolTipService.GetPlacement(this));
                // Inherit takes the layout from the parent ToolBar, which must be the item's
                // Parent for this cast to succeed.
                if (this.ItemTextImageRelation == ToolBar.ToolBarTextImageRelation.Inherit)
                {
                    this.UpdateTextImageRelation(((ToolBar)Parent).ItemTextImageRelation);
                }
                else
                {
                    this.UpdateTextImageRelation(ItemTextImageRelation);
                }
            }

            // ItemTemplate is read only here, so setting it later has no visible effect until a
            // template is applied again.
            if (this.ItemTemplate != null)
            {
                ContentControl ctrl = new ContentControl();

                if (ItemTemplate != null)
                {
                    ctrl.ContentTemplate = ItemTemplate;
                }

                // Needs the OuterStack part; everything in it, text and icon included, is replaced
                // by the templated control.
                this.outerStack.Children.Clear();
                this.outerStack.Children.Add(ctrl);
                ctrl.ApplyTemplate();
            }
            // Runs after the Icon part is found, because the handler skips its work while icon is
            // null; it sets the normal image, so the disabled check must follow it.
            OnIconPropertyChanged(this, default(DependencyPropertyChangedEventArgs));
            if (EffectiveDisabledIconSource != null && this.IsEnabled == false)
            {
                icon.Source = EffectiveDisabledIconSource;
            }

            // Subscribing here means enabled-state image swaps start only after a template has
            // been applied.
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(ToolBarItem_IsEnabledChanged);
            base.OnApplyTemplate();
        }

        /// <summary>
        /// The item's own Click is raised before the parent ToolBar's item_Click; Parent must be a
        /// ToolBar.
        /// </summary>
        void itemButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Click != null)
            {
                this.Click(this, new EventArgs());
            }
            ((ToolBar)Parent).item_Click(this, e);

        }
        /// <summary>
        /// Puts back the normal image when one exists, then raises MouseLeave and tells the parent
        /// ToolBar.
        /// </summary>
        void itemButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (EffectiveIconSource != null)
            {
                icon.Source = EffectiveIconSource;
            }
            if (this.MouseLeave != null)
            {
                this.MouseLeave(this, new EventArgs());

            }
            ((ToolBar)Parent).item_MouseLeave(this, e);
        }
        /// <summary>
        /// Shows the hover image when one was built from HoverIconSource, otherwise the current
        /// image stays; the parent ToolBar is notified after the item's own MouseEnter.
        /// </summary>
        void itemButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (EffectiveHoverIconSource != null)
            {
                icon.Source = EffectiveHoverIconSource;
            }
            if (this.MouseEnter != null)
            {
                this.MouseEnter(this, new EventArgs());

            }
            ((ToolBar)Parent).item_MouseEnter(this, e);
        }

        /// <summary>
        /// Returns without change until all four template parts exist. ImageAboveText and
        /// ImageBeforeText show the right text block, the two text-first cases show the left one,
        /// and TextOnly collapses the icon. Any other value, Inherit included, shows the icon alone
        /// with both texts collapsed. Vertical orientation is used only for the two Above cases.
        /// </summary>
        public void UpdateTextImageRelation(ToolBar.ToolBarTextImageRelation Relation)
        {
            if (innerStack == null || icon == null || rightTextBlock == null || leftTextBlock == null)
            {
                return;
            }
            switch (Relation)
            {
                case ToolBar.ToolBarTextImageRelation.ImageAboveText:

                    innerStack.Orientation = Orientation.Vertical;
                    icon.Visibility = Visibility.Visible;
                    rightTextBlock.Visibility = Visibility.Visible;
                    leftTextBlock.Visibility = Visibility.Collapsed;
                    break;

                case ToolBar.ToolBarTextImageRelation.ImageBeforeText:

                    innerStack.Orientation = Orientation.Horizontal;
                    icon.Visibility = Visibility.Visible;
                    rightTextBlock.Visibility = Visibility.Visible;
                    leftTextBlock.Visibility = Visibility.Collapsed;
                    break;

                case ToolBar.ToolBarTextImageRelation.TextAboveImage:

                    innerStack.Orientation = Orientation.Vertical;
                    icon.Visibility = Visibility.Visible;
                    rightTextBlock.Visibility = Visibility.Collapsed;
                    leftTextBlock.Visibility = Visibility.Visible;
                    break;

                case ToolBar.ToolBarTextImageRelation.TextBeforeImage:

                    innerStack.Orientation = Orientation.Horizontal;
                    icon.Visibility = Visibility.Visible;
                    rightTextBlock.Visibility = Visibility.Collapsed;
                    leftTextBlock.Visibility = Visibility.Visible;
                    break;

                case ToolBar.ToolBarTextImageRelation.TextOnly:

                    innerStack.Orientation = Orientation.Horizontal;
                    icon.Visibility = Visibility.Collapsed;
                    rightTextBlock.Visibility = Visibility.Collapsed;
                    leftTextBlock.Visibility = Visibility.Visible;
                    break;

                default:

                    innerStack.Orientation = Orientation.Horizontal;
                    icon.Visibility = Visibility.Visible;
                    rightTextBlock.Visibility = Visibility.Collapsed;
                    leftTextBlock.Visibility = Visibility.Collapsed;
                    break;
            }

        }
        /// <summary>
        /// Its change handler serves both MenuItem and ToolBarItem targets.
        /// </summary>
        public static readonly DependencyProperty AttributesProperty =
        DependencyProperty.RegisterAttached("Attributes", typeof(Dictionary<string, string>), typeof(MenuItem),
        new PropertyMetadata(OnAttributesPropertyChanged));

        /// <summary>
        /// Forwards the change to whichever of MenuItem or ToolBarItem the object is; any other
        /// object is ignored.
        /// </summary>
        private static void OnAttributesPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {

            MenuItem target = dpObj as MenuItem;
            if (target != null)
            {
                target.OnAttributesChanged(new RoutedEventArgs());
            }
            else if (dpObj is ToolBarItem)
            {
                ((ToolBarItem)dpObj).OnAttributesChanged(new RoutedEventArgs());
            }
        }




        internal void OnAttributesChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("AttributesChanged");
        }


        public Dictionary<string, string> Attributes
        {

            get { return (Dictionary<string, string>)GetValue(AttributesProperty); }
            set { SetValue(AttributesProperty, value); }
        }





    }
}
