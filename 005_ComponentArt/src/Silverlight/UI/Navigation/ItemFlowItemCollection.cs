/*
 * Typed observable collection of ItemFlowItem objects; the base class raises change notifications
 * for edits.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace ComponentArt.Silverlight.UI.Navigation
{
    public class ItemFlowItemCollection : ObservableCollection<ItemFlowItem>
    {
        public ItemFlowItemCollection()
        {
        }
    }
}
