/*
 * Filter that selects members through an observable list of items. Every add, remove, move,
 * replace or clear on Items is reported through the inherited OnFilterChanged.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class MemberFilter : Filter
    {
        public MemberFilter()
        {
            // Items is created here and never replaced, so the handler stays attached for the
            // filter's whole life. Changes to properties of an item already in the list do not
            // raise CollectionChanged.
            Items = new ObservableCollection<MemberFilterItem>();

            this.Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
        }

        public ObservableCollection<MemberFilterItem> Items
        {
            get;
            private set;
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnFilterChanged();
        }
    }
}
