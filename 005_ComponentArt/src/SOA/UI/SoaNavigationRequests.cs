// Part 005: the NavBar, TabStrip and ToolBar request/response types the controls send and read,
// with the fields of part 016's server types, in the style of SoaNavigation.cs.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    /// <summary>
    /// Name and Namespace fix the wire contract name and must match the service's data contract for
    /// messages to map; KnownType lets a SoaNavBarGetItemsRequest travel wherever this base type is
    /// declared.
    /// </summary>
    [DataContract(Name = "SoaNavBarRequest", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaNavBarGetItemsRequest))]
    public class SoaNavBarRequest : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Tag; since DataMember sits on the property, deserialization goes
        /// through the setter and can raise PropertyChanged.
        /// </summary>
        private object TagField;

        [DataMember]
        public object Tag
        {
            get { return TagField; }
            set
            {
                // Reference comparison: assigning the same object again raises nothing, but two
                // separately boxed equal values, say 5 and 5, count as different and raise the
                // event each time.
                if (!object.ReferenceEquals(TagField, value))
                {
                    TagField = value;
                    RaisePropertyChanged("Tag");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying to a local keeps the null check and the call on the same delegate even if a
            // handler unsubscribes in between on another thread.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// KnownType lets the derived GetItems response deserialize wherever this base type is
    /// declared.
    /// </summary>
    [DataContract(Name = "SoaNavBarResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaNavBarGetItemsResponse))]
    public class SoaNavBarResponse
    {
        [DataMember]
        public object Tag { get; set; }
    }

    [DataContract(Name = "SoaNavBarGetItemsResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaNavBarGetItemsResponse : SoaNavBarResponse
    {
        /// <summary>
        /// Not marked IsRequired, so a message without Items leaves this null; check before
        /// enumerating.
        /// </summary>
        [DataMember]
        public ObservableCollection<SoaNavBarItem> Items { get; set; }
    }

    /// <summary>
    /// Tab strip request family, following the same contract naming and KnownType rule as the
    /// NavBar types.
    /// </summary>
    [DataContract(Name = "SoaTabStripRequest", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaTabStripGetTabsRequest))]
    public class SoaTabStripRequest
    {
        [DataMember]
        public object Tag { get; set; }
    }

    /// <summary>
    /// Adds no members; it carries only the inherited Tag under its own contract name.
    /// </summary>
    [DataContract(Name = "SoaTabStripGetTabsRequest", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTabStripGetTabsRequest : SoaTabStripRequest
    {
    }

    [DataContract(Name = "SoaTabStripResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaTabStripGetTabsResponse))]
    public class SoaTabStripResponse
    {
        [DataMember]
        public object Tag { get; set; }
    }

    [DataContract(Name = "SoaTabStripGetTabsResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTabStripGetTabsResponse : SoaTabStripResponse
    {
        /// <summary>
        /// Left null when the message carries no Tabs element.
        /// </summary>
        [DataMember]
        public ObservableCollection<SoaTabStripTab> Tabs { get; set; }
    }

    /// <summary>
    /// Members are matched by name when deserializing, so renaming a property changes the wire
    /// format unless a DataMember Name keeps the old one.
    /// </summary>
    [DataContract(Name = "SoaTabStripTab", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTabStripTab
    {
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public string IconSource { get; set; }
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public bool IsSelected { get; set; }
        [DataMember]
        public object Tag { get; set; }
    }

    /// <summary>
    /// Toolbar requests follow the same pattern: a base request carrying Tag, with the GetItems
    /// request registered as a known type.
    /// </summary>
    [DataContract(Name = "SoaToolBarRequest", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaToolBarGetItemsRequest))]
    public class SoaToolBarRequest
    {
        [DataMember]
        public object Tag { get; set; }
    }

    [DataContract(Name = "SoaToolBarGetItemsRequest", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaToolBarGetItemsRequest : SoaToolBarRequest
    {
    }

    /// <summary>
    /// KnownType lets a SoaToolBarGetItemsResponse deserialize where this base response is
    /// declared.
    /// </summary>
    [DataContract(Name = "SoaToolBarResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaToolBarGetItemsResponse))]
    public class SoaToolBarResponse
    {
        [DataMember]
        public object Tag { get; set; }
    }

    [DataContract(Name = "SoaToolBarGetItemsResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaToolBarGetItemsResponse : SoaToolBarResponse
    {
        /// <summary>
        /// As with the other responses, left null when the element is absent.
        /// </summary>
        [DataMember]
        public ObservableCollection<SoaToolBarItem> Items { get; set; }
    }

    /// <summary>
    /// Members missing from a message keep their defaults: Height and Width come back as 0,
    /// IsEnabled and IsChecked as false, and the strings as null.
    /// </summary>
    [DataContract(Name = "SoaToolBarItem", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaToolBarItem
    {
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public SoaToolBarImageTextRelation ImageTextRelation { get; set; }
        [DataMember]
        public SoaToolBarItemType ItemType { get; set; }
        [DataMember]
        public string IconSource { get; set; }
        [DataMember]
        public string DropDownIconSource { get; set; }
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string GroupName { get; set; }
        [DataMember]
        public bool IsChecked { get; set; }
        [DataMember]
        public double Height { get; set; }
        [DataMember]
        public double Width { get; set; }
        [DataMember]
        public object Tag { get; set; }
    }
}
