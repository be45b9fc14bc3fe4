using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class RootClickEventArgs : EventArgs
    {
        /// <summary>
        /// Point of the click
        /// </summary>
        public Point clickPoint;
        /// <summary>
        /// Elements under the click point
        /// </summary>
        public List<UIElement> objectsUnderPoint;

        /// <summary>
        /// Constructor. Does capture objects under current mouse click
        /// for availability via public member objectsUnderPoint.
        /// </summary>
        public RootClickEventArgs(Point cp)
        {
            clickPoint = cp;
            objectsUnderPoint = new List<UIElement>();
            // Hit testing can throw, for example before a root visual exists. The list then stays
            // empty instead of failing event creation.
            try
            {
                // Elements come back in hit-test order, and that order is kept in the list.
                IEnumerable<UIElement> uies = VisualTreeHelper.FindElementsInHostCoordinates(cp, Application.Current.RootVisual);
                foreach (UIElement uie in uies)
                {
                    objectsUnderPoint.Add(uie);
                }
            }
            catch (Exception) { /*ignore*/ }
        }
    }
}
