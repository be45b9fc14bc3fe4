/*
 * Builds the on-screen visual for one ItemFlow item from an embedded XAML template: an item image
 * or templated content, a flipped reflection beneath it, and an optional black shading overlay.
 * The constructor loads and applies the template, and OnApplyTemplate caches the named parts.
 * PopulateContent then fills the item from a loading template, an item template or an image
 * source, sizes it, and adds the reflection and shading the parent enables. SetPosition places,
 * scales and rotates the item through the cached projection and transforms. The reflection is
 * redrawn on resize and on image load, and the shading is redrawn whenever the angle changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WriteableBitmap = global::Silverlight.WriteableBitmap;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Navigation
{
    internal class ItemFlowItemVisual : Control
    {
        #region Template
        /// <summary>
        /// The reflection border is declared before the item border, so it draws underneath. ScaleY
        /// -1 about its bottom-centre origin (.5,1) mirrors it below the item, and it is then
        /// shifted up by 1. The item border's inner Grid holds the content that
        /// UpdateReflectionBitmap renders.
        /// </summary>
        private const string ItemVisualTemplate = @"<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""><Canvas x:Name=""item_canvas"" Background=""Black""><Grid x:Name=""item_grid""><Grid.Projection><PlaneProjection x:Name=""item_projection"" /></Grid.Projection><Grid x:Name=""inner_grid""><Grid.RenderTransform><TransformGroup><ScaleTransform x:Name=""scale"" /></TransformGroup></Grid.RenderTransform><Border BorderThickness=""0"" x:Name=""reflection_border"" RenderTransformOrigin="".5,1""><Border.RenderTransform><TransformGroup><ScaleTransform ScaleY=""-1"" /><TranslateTransform x:Name=""reflection_translate"" Y=""-1"" /></TransformGroup></Border.RenderTransform><Image x:Name=""item_reflection"" Stretch=""Fill""></Image></Border><Border BorderThickness=""0""  x:Name=""item_border"" RenderTransformOrigin="".5,1""><Border.RenderTransform><TransformGroup><ScaleTransform /><TranslateTransform x:Name=""item_translate""/></TransformGroup></Border.RenderTransform><Grid><Image x:Name=""item_image"" Stretch=""Fill"" /></Grid></Border></Grid></Grid></Canvas></ControlTemplate>";
        #endregion

        /// <summary>
        /// Set in OnApplyTemplate. SetPosition uses it to turn the item about the Y axis.
        /// </summary>
        PlaneProjection ItemProjection;
        public int Index;
        public ItemFlow ParentItemFlow;
        public ItemFlowItem ParentItem;
        
        public Canvas ItemCanvas;
        internal Grid ItemGrid;
        public Grid InnerGrid;
        public Image ItemImage;
        public Image ItemReflection;
        public Border ItemBorder;
        public Border ReflectionBorder;
        public Border ShadeBorder;
        /// <summary>
        /// A new bitmap is built from the item border's current size on every
        /// UpdateReflectionBitmap call.
        /// </summary>
        public WriteableBitmap ReflectionBitmap;
        public TranslateTransform ItemTranslate;
        public TranslateTransform ReflectionTranslate;
        public ScaleTransform ItemScale;
        public SkewTransform ItemSkew;

        public bool Initialized;
        /// <summary>
        /// The rotation last passed to SetPosition while shading is on. Its sign chooses the side
        /// the shade darkens in UpdateShade.
        /// </summary>
        public double Angle;

        public ItemFlowItemVisual(ItemFlowItem _ParentItem)
        {
            ParentItem = _ParentItem;
            ParentItemFlow = ParentItem.ParentItemFlow;

            // The template must be assigned before ApplyTemplate so that OnApplyTemplate can find
            // the named parts. ParentItem must be non-null because its ParentItemFlow is read
            // first.
            Template = (ControlTemplate)XamlReader.Load(ItemVisualTemplate);

            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            // Get the access the named template elements
            ItemGrid = (Grid)GetTemplateChild("item_grid");
            InnerGrid = (Grid)GetTemplateChild("inner_grid");
            ItemCanvas = (Canvas)GetTemplateChild("item_canvas");
            ItemImage = (Image)GetTemplateChild("item_image");
            ItemReflection = (Image)GetTemplateChild("item_reflection");
            ItemBorder = (Border)GetTemplateChild("item_border");
            ReflectionBorder = (Border)GetTemplateChild("reflection_border");
            ItemTranslate = (TranslateTransform)GetTemplateChild("item_translate");
            ReflectionTranslate = (TranslateTransform)GetTemplateChild("reflection_translate");
            ItemScale = (ScaleTransform)GetTemplateChild("scale");
            ItemCanvas.Cursor = Cursors.Hand;
            
            // Both grids trigger a reflection redraw when they resize, so the mirrored copy
            // follows the content's rendered size.
            InnerGrid.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
            ItemGrid.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
            ItemProjection = (PlaneProjection)GetTemplateChild("item_projection");
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ParentItemFlow.ShowReflections)
                UpdateReflectionBitmap();
        }

        public void PopulateContent(ImageSource baseImageSource, ImageSource imageSource)
        {
            // The loading template goes in at index 0. Anything inserted later at index 0 pushes
            // it to index 1, and UpdateReflectionBitmap relies on that order.
            if (ParentItem.ParentItemFlow.ItemLoadingTemplate != null)
            {
                ContentControl childControl = new ContentControl
                {
                    ContentTemplate = ParentItem.ParentItemFlow.ItemLoadingTemplate
                };

                ((Grid)ItemBorder.Child).Children.Insert(0, childControl);
                childControl.ApplyTemplate();
            }

            if (ParentItem.ItemTemplate != null)
            {
                ContentControl childControl = new ContentControl
                {
                    ContentTemplate = ParentItem.ItemTemplate
                };

                ((Grid)ItemBorder.Child).Children.Insert(0, childControl);
                childControl.ApplyTemplate();
                // With an item template the method returns here, so the sizing, reflection and
                // shading steps below and the Initialized flag are not applied by this call.
                return;
            }
            else
            {
                if (imageSource != null)
                {
                    ImageSource thisImageSource = null;

                    if (baseImageSource != null)
                    {
                        // The two URI strings are joined as text; for example, base "images/" and
                        // source "a.png" give "images/a.png". Both sources must be BitmapImage, or
                        // the cast throws.
                        thisImageSource = new BitmapImage(new Uri(((BitmapImage)baseImageSource).UriSource.ToString() + ((BitmapImage)imageSource).UriSource.ToString(), UriKind.RelativeOrAbsolute));
                    }
                    else
                    {
                        thisImageSource = imageSource;
                    }
                    
                    // With a base source a new BitmapImage is created each time, so this reference
                    // check only skips work for a repeated plain source.
                    if (thisImageSource != ItemImage.Source)
                    {
                        ItemImage.Source = thisImageSource;
                        // The reflection and shading are refreshed once the image loads, because
                        // before that there is nothing visible to render.
                        ItemImage.ImageOpened += new EventHandler<RoutedEventArgs>(ItemImage_ImageOpened);
                    }
                }
            }

            // Resizing the inner grid raises SizeChanged, which redraws the reflection at the new
            // size.
            InnerGrid.Height = ParentItemFlow.ItemHeight;
            InnerGrid.Width = ParentItemFlow.ItemWidth;

            if (ParentItemFlow.ShowReflections)
            {
                UpdateReflectionBitmap();
                AddReflectionOpacity();
                AddBackdrop();
            }

            if (ParentItemFlow.ShowShading)
            {
                AddShade();
            }

            Initialized = true;
        }

        /// <summary>
        /// The mask runs from the image's bottom (0,1) to its top (0,0). After the flip, offset 0
        /// sits against the item with alpha ReflectionAlphaStart and fades to ReflectionAlphaEnd at
        /// 1 minus ReflectionAlphaOffset; for example, an offset of 0.3 puts the end stop at 0.7.
        /// Only alpha matters in a mask, so the white is immaterial.
        /// </summary>
        private void AddReflectionOpacity()
        {
            LinearGradientBrush opacityBrush = new LinearGradientBrush();

            opacityBrush.StartPoint = new Point(0, 1);
            opacityBrush.EndPoint = new Point(0, 0);

            GradientStop endStop = new GradientStop();
            endStop.Color = Color.FromArgb((byte)ParentItemFlow.ReflectionAlphaEnd, 255, 255, 255);
            endStop.Offset = (1 - ParentItemFlow.ReflectionAlphaOffset);
            opacityBrush.GradientStops.Add(endStop);

            GradientStop middleStop = new GradientStop();
            middleStop.Color = Color.FromArgb((byte)ParentItemFlow.ReflectionAlphaStart, 255, 255, 255);
            middleStop.Offset = 0;
            opacityBrush.GradientStops.Add(middleStop);

            ItemReflection.OpacityMask = opacityBrush;
        }
        /// <summary>
        /// Fills the reflection border with the flow's background colour, so the translucent
        /// reflection blends toward that colour.
        /// </summary>
        private void AddBackdrop()
        {
            ReflectionBorder.Background = new SolidColorBrush(ParentItemFlow.BackgroundColor);   
        }

        /// <summary>
        /// Runs at most once. The shade is appended after the content so it draws on top and does
        /// not shift the child indices used for the reflection. Its solid black is thinned by the
        /// mask from UpdateShade and by the opacity from SetPosition.
        /// </summary>
        private void AddShade()
        {
            if (ShadeBorder != null)
                return;

            ShadeBorder = new Border();
            ShadeBorder.BorderThickness = new Thickness(0);
            ((Grid)ItemBorder.Child).Children.Add(ShadeBorder);

            ShadeBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
            ShadeBorder.VerticalAlignment = VerticalAlignment.Stretch;

            ShadeBorder.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        }

        /// <summary>
        /// The first call only creates the shade and returns without a mask, so the gradient
        /// appears from the next call on.
        /// </summary>
        private void UpdateShade()
        {
            if (ShadeBorder == null)
            {
                AddShade();
                return;
            }

            LinearGradientBrush opacityBrush = new LinearGradientBrush();

            // The stop at ShadingAlphaOffset uses ShadingAlphaEnd, and the stop at offset 1 uses
            // ShadingAlphaStart, which falls at the edge the end point names.
            GradientStop middleStop = new GradientStop();
            middleStop.Color = Color.FromArgb((byte)ParentItemFlow.ShadingAlphaEnd, 0, 0, 0);
            middleStop.Offset = ParentItemFlow.ShadingAlphaOffset;
            opacityBrush.GradientStops.Add(middleStop);

            GradientStop endStop = new GradientStop();

            // A positive angle runs the gradient from right to left, so the left edge reaches
            // ShadingAlphaStart. A negative angle mirrors this, so the right edge does.
            if (Angle > 0)
            {
                ShadeBorder.Visibility = Visibility.Visible;
                opacityBrush.StartPoint = new Point(1, 0.5);
                opacityBrush.EndPoint = new Point(0, 0.5);
                
                endStop.Color = Color.FromArgb((byte)ParentItemFlow.ShadingAlphaStart, 0, 0, 0);
            }
            else if (Angle < 0)
            {
                ShadeBorder.Visibility = Visibility.Visible;
                opacityBrush.StartPoint = new Point(0, 0.5);
                opacityBrush.EndPoint = new Point(1, 0.5);
                
                endStop.Color = Color.FromArgb((byte)ParentItemFlow.ShadingAlphaStart, 0, 0, 0);
            }
            else
            {
                // An item facing straight on has its shade hidden and given a transparent,
                // zero-length gradient.
                ShadeBorder.Visibility = Visibility.Collapsed;
                opacityBrush.StartPoint = new Point(0, 0);
                opacityBrush.EndPoint = new Point(0, 0);
                endStop.Color = Color.FromArgb(0, 0, 0, 0);
            }

            endStop.Offset = 1;
            opacityBrush.GradientStops.Add(endStop);

            ShadeBorder.OpacityMask = opacityBrush;
        }

        void ItemImage_ImageOpened(object sender, RoutedEventArgs e)
        {
            if (ParentItemFlow.ShowReflections)
                UpdateReflectionBitmap();
            
            if (ParentItemFlow.ShowShading)
                UpdateShade();
        }

        /// <summary>
        /// The angle and the rotation centre go to the plane projection, and Top and Left place the
        /// grid on the canvas. Scale is uniform in X and Y. Opacity is applied only to the shade,
        /// and only when shading is on.
        /// </summary>
        public void SetPosition(double Top, double Left, double Scale, double CenterOfRotationX, double Opacity, double _Angle)
        {
            ItemProjection.CenterOfRotationX = CenterOfRotationX;
            ItemProjection.RotationY = _Angle;
            
            Canvas.SetTop(ItemGrid, Top);
            Canvas.SetLeft(ItemGrid, Left);

            ItemScale.ScaleX = Scale;
            ItemScale.ScaleY = Scale;

            if (ParentItemFlow.ShowShading)
            {
                if (ShadeBorder != null)
                    ShadeBorder.Opacity = Opacity;

                // The angle is stored only when shading is on, because only UpdateShade reads it.
                Angle = _Angle;
                UpdateShade();
            }
        }

        public void UpdateReflectionBitmap()
        {
            // Convert.ToInt16 rounds to the nearest integer, with halves going to the even value
            // (120.5 gives 120), and throws OverflowException above 32767.
            ReflectionBitmap = new WriteableBitmap(Convert.ToInt16(ItemBorder.ActualWidth), Convert.ToInt16(ItemBorder.ActualHeight));
            // With a loading template and no item template, index 1 is the image, because the
            // loading content sits at 0. In every other case index 0 is the item template's
            // content or the image.
            if (ParentItemFlow.ItemLoadingTemplate != null && ParentItem.ItemTemplate == null)
            {
                ReflectionBitmap.Render(((Grid)ItemBorder.Child).Children[1], null);
            }
            else
            {
                ReflectionBitmap.Render(((Grid)ItemBorder.Child).Children[0], null);
            }
            ReflectionBitmap.Invalidate();

            BitmapSource ReflectionBitmapSource = ReflectionBitmap;
            ItemReflection.Source = ReflectionBitmapSource;

            // The opacity mask is reapplied after every redraw so that the new source keeps its
            // fade.
            AddReflectionOpacity();
        }
    }
}
