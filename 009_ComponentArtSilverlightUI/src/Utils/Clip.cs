/*
 * Adds two attached boolean properties that build a clip from marked elements. An element with
 * Enable set is a clipping parent. Each element with Mask set under that parent adds its geometry,
 * offset to its position within the parent, and the union becomes the parent's Clip. Setting Mask
 * subscribes the element's SizeChanged so the parent's clip is rebuilt from scratch whenever a
 * masked element resizes. Dispose removes those subscriptions across a subtree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Utils
{
    public static partial class Clip
    {
        /// <summary>
        /// Marks an element whose shape is part of its clipping parent's clip. The change callback
        /// does the SizeChanged wiring when the value becomes true.
        /// </summary>
        public static readonly DependencyProperty MaskProperty =
                         DependencyProperty.RegisterAttached("Mask", typeof(bool), typeof(Clip),
                         new PropertyMetadata(false, OnMaskPropertyChanged));

        private static void OnMaskPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            OnSetMask(obj, (bool)e.NewValue);
        }

        /// <summary>
        /// Rebuilds the whole clip of the nearest clipping parent when any masked element resizes.
        /// It does nothing if no such parent exists.
        /// </summary>
        private static void element_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if (element == null) return;

            // the Clip property has to be applied on the first parent that has Enable == true
            FrameworkElement parent = getClippingParent(element);
            if (parent == null) return;
            SetClipGeometry(parent);

        }

        /// <summary>
        /// Returns the element itself if its Enable is true. Otherwise it returns the nearest
        /// ancestor with Enable true, or null when there is none or that ancestor is not a
        /// FrameworkElement.
        /// </summary>
        private static FrameworkElement getClippingParent(FrameworkElement el)
        {
            if (el == null) return null;

            FrameworkElement parent = null;

            // is the element itself the 'parent' ?

            if(GetEnable(el)) parent = el; 
            else foreach(UIElement n in el.WalkVisualTreeAncestry())
                {
                    if (Clip.GetEnable(n))
                    {
                        parent = n as FrameworkElement;
                        break;
                    }
                }

            return parent;
            
        }

        private static void SetClipGeometry(FrameworkElement parent)
        {
            //walk the visual tree breadth first starting at the clipping parent;
            //for each mask element found, add its geometry (including its transform relative to the parent) to the mask geometry collection


            GeometryGroup glist = new GeometryGroup();

            // Walks from the clipping parent with Enable as the selector test. Only elements whose
            // Mask is also true contribute a geometry.
            foreach (UIElement n in parent.SelectiveWalkVisualTreeBreadthFirst(n => Clip.GetEnable(n)))
            {



                if (GetMask(n))
                {

                    var g = getElementGeometry(n as FrameworkElement);

                    if (g != null)
                    {
                        // Shifts the geometry by the element's offset from the parent, since the
                        // clip is expressed in the parent's coordinates.
                        g.Transform = new TranslateTransform() { X = n.PositionRelativeTo(parent).X, Y = n.PositionRelativeTo(parent).Y };

                        glist.Children.Add(g);
                    }
                }
            }

            // Replaces any existing Clip on the parent, so the clip always reflects only the
            // current masked elements.
            parent.Clip = glist;

        }

        /// <summary>
        /// SetValue already runs OnSetMask through the change callback, so OnSetMask runs a second
        /// time here.
        /// </summary>
        public static void SetMask(DependencyObject obj, bool newValue)
        {
            obj.SetValue(MaskProperty, newValue);
            OnSetMask(obj, newValue);
        }

        private static void OnSetMask(DependencyObject obj, bool newValue)
        {
            FrameworkElement fe = obj as FrameworkElement;

            if (fe == null || newValue == false) return;

            //when the element's size changes update the clip geometry; 

            FrameworkElement parent = getClippingParent(fe);

            if (parent != null)
            {
                // Removing before adding keeps exactly one SizeChanged subscription, even though
                // OnSetMask can run twice for one SetMask call.
                fe.SizeChanged -= element_SizeChanged;
                fe.SizeChanged += element_SizeChanged;
            }
        }

        public static bool GetMask(DependencyObject obj)
        {
            // Only the local value is read, so a Mask value that comes from a style or binding
            // counts as false.
            object ret = obj.ReadLocalValue(MaskProperty);

            return (ret is bool) && (bool)ret;
        }


        /// <summary>
        /// Marks an element as a clipping parent. It has no change callback, so setting it alone
        /// does not subscribe anything.
        /// </summary>
        public static readonly DependencyProperty EnableProperty =
                     DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(Clip),
                     new PropertyMetadata(false));


        public static void SetEnable(DependencyObject obj, bool newValue)
        {
            obj.SetValue(EnableProperty, newValue);

        }

        public static bool GetEnable(DependencyObject obj)
        {
            // Like GetMask, only a locally set true counts.
            object ret = obj.ReadLocalValue(EnableProperty);

            return (ret is bool) && (bool)obj.ReadLocalValue(EnableProperty);
        }


        /// <summary>
        /// Unhooks the resize handler from every element in the subtree that has Mask set locally.
        /// This stops further clip rebuilds for that control.
        /// </summary>
        public static void Dispose(DependencyObject clippedControl)
        {
            foreach (FrameworkElement e in (clippedControl as UIElement).WalkVisualTreeBreadthFirst())
            {
                if (GetMask(e)) e.SizeChanged -= element_SizeChanged;
            }
        }

    }
}
