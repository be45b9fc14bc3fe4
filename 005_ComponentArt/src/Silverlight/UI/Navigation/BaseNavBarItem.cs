// Part 005: the common base of NavBar and NavBarItem, on the pattern of BaseTreeViewNode: the
// items of a level, property change notice and the SOA load-on-demand members that both override.
using System.Collections.ObjectModel;
using System.ComponentModel;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// Base of NavBar and NavBarItem: a level of NavBarItems.
    /// </summary>
    public abstract class BaseNavBarItem : BaseItemsControl<NavBarItem>, INotifyPropertyChanged
    {
        /// <summary>
        /// The item containers of this level, kept in step with Items.
        /// </summary>
        public ObservableCollection<NavBarItem> NavBarItems
        {
            get { return ItemContainers; }
        }

        /// <summary>
        /// Property changed notification handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property changed override
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Web services loading - busy indicator visible.
        /// </summary>
        public virtual bool IsBusyIndicatorVisible { get; set; }

        /// <summary>
        /// Web services loading - indicator that load on demand for web services has already been done once.
        /// </summary>
        public virtual bool IsLoadOnDemandCompleted { get; set; }

        /// <summary>
        /// Web services loading - indicator that this item can load its children from a web service.
        /// </summary>
        public virtual bool IsLoadOnDemandEnabled { get; set; }

        /// <summary>
        /// Web services loading - the Url of the service that provides children for load on demand.
        /// </summary>
        public virtual string SoaServiceUrl { get; set; }

        /// <summary>
        /// Web services loading - request tag for the children.
        /// </summary>
        public virtual object SoaRequestTag { get; set; }

        /// <summary>
        /// Web services loading - response tag for the children.
        /// </summary>
        public virtual object SoaResponseTag { get; set; }
    }
}
