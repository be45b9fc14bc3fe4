using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using ComponentArt.Silverlight.UI;

#pragma warning disable 1591
namespace ComponentArt.Silverlight.UI.Navigation
{
    #region Events
    public class BreadCrumbCommandEventArgs : System.EventArgs
    {
        /// <summary>
        /// Virtual item equivalent of actual item calling into effect event.
        /// </summary>
        public BreadCrumbItem VirtualItem;
        /// <summary>
        /// The actual item calling into effect this event.
        /// </summary>
        public BreadCrumbItem ItemSource;
        /// <summary>
        /// The name of the command fired.
        /// </summary>
        public string Action;
        public BreadCrumbCommandEventArgs(BreadCrumbItem bi, string act)
        {
            // Looks up the item's counterpart in the root tree by its ItemHash, starting from the
            // root item's children. The item must already belong to a control with a RootItem set,
            // or this throws.
            VirtualItem = bi._breadcrumbControl.SearchRootTree(bi.ItemHash, bi._breadcrumbControl.RootItem.Items);
            ItemSource = bi;
            Action = act;
        }
    }
    /// <summary>
    /// Handlers set Cancel to true to stop the action on Item; the raiser reads it afterwards.
    /// </summary>
    public class BreadCrumbCancelEventArgs : System.EventArgs
    {
        /// <summary>
        /// Indicates whether this event result is canceled. Set to true to cancel this event call.
        /// </summary>
        public bool Cancel;
        /// <summary>
        /// The item the pending action applies to.
        /// </summary>
        public BreadCrumbItem Item;
        public BreadCrumbCancelEventArgs(BreadCrumbItem bi)
        {
            Item = bi;
        }
    }

    #endregion

}
