// Part 005: the right-click listener that ContextMenu subscribes to, on the pattern of part 009's
// MouseRootClick (only part 005 uses it).
namespace ComponentArt.Silverlight.UI.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Singleton that raises RightClick when the right button is pressed anywhere in the
    /// application's root visual.
    /// </summary>
    public class MouseRightClick
    {
        public delegate void RightClickEventHandler(object sender, RightClickEventArgs rce);
        public event RightClickEventHandler RightClick;

        private static readonly MouseRightClick instance = new MouseRightClick();

        private UIElement _usingRootVisual;

        private MouseRightClick()
        {
        }

        public static MouseRightClick Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Listens on the root visual; a second call while listening on the same root does nothing.
        /// </summary>
        public void startListening()
        {
            UIElement root = Tools.GetRootVisual();
            if (root == null || root == _usingRootVisual)
            {
                return;
            }
            stopListening();
            _usingRootVisual = root;
            _usingRootVisual.MouseRightButtonDown += CatchRightClick;
        }

        public void stopListening()
        {
            if (_usingRootVisual != null)
            {
                _usingRootVisual.MouseRightButtonDown -= CatchRightClick;
                _usingRootVisual = null;
            }
        }

        /// <summary>
        /// Handled, so the host's own context menu does not open over the control's.
        /// </summary>
        private void CatchRightClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            OnRightClick(e.GetPosition(_usingRootVisual));
        }

        public virtual void OnRightClick(Point clientPoint)
        {
            RightClickEventHandler rch = RightClick;
            if (rch != null)
            {
                rch(this, new RightClickEventArgs(clientPoint));
            }
        }
    }

    public class RightClickEventArgs : EventArgs
    {
        /// <summary>
        /// Point of the click, relative to the root visual
        /// </summary>
        public Point clientPoint;
        /// <summary>
        /// Elements under the click point
        /// </summary>
        public List<UIElement> objectsUnderPoint;

        /// <summary>
        /// Captures the elements under the click point, as RootClickEventArgs does.
        /// </summary>
        public RightClickEventArgs(Point cp)
        {
            clientPoint = cp;
            objectsUnderPoint = new List<UIElement>();
            try
            {
                foreach (UIElement uie in VisualTreeHelper.FindElementsInHostCoordinates(cp, Application.Current.RootVisual))
                {
                    objectsUnderPoint.Add(uie);
                }
            }
            catch (Exception) { /*ignore*/ }
        }
    }
}
