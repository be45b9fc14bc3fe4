using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace ComponentArt.SOA.UI
{


    #region SoaNavBarGetItemsRequest

    [DataContract(Name = "SoaNavBarGetItemsRequest", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public class SoaNavBarGetItemsRequest : SoaNavBarRequest
    {
        private SoaNavBarItem ParentGroupField;

        [DataMember]
        public SoaNavBarItem ParentGroup
        {
            get { return ParentGroupField; }
            set
            {
                if (!object.ReferenceEquals(ParentGroupField, value))
                {
                    ParentGroupField = value;
                    RaisePropertyChanged("ParentGroup");
                }
            }
        }
    }

    #endregion



    #region SoaNavBarItem

    [DebuggerStepThrough]
    [KnownType(typeof(SoaNavBarResponse))]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "SoaNavBarItem", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaNavBarGetItemsRequest))]
    [KnownType(typeof(SoaNavBarRequest))]
    [KnownType(typeof(ObservableCollection<SoaNavBarItem>))]
    [KnownType(typeof(SoaNavBar))]
    [KnownType(typeof(SoaNavBarGetItemsResponse))]
    public class SoaNavBarItem : INotifyPropertyChanged
    {
        internal ComponentArt.Silverlight.UI.Navigation.NavBarItem self;

        private bool AllowDragField;
        private bool AllowDropField;
        private string IconSourceField;
        private string IdField;
        private int IndexField;
        private bool IsDisabledField;
        private bool IsSelectedField;
        private ObservableCollection<SoaNavBarItem> ItemsField;
        private SoaNavBarItem ParentGroupField;
        private SoaNavBar ParentNavBarField;
        private string SelectedIconSourceField;
        private string SoaServiceUrlField;
        private object TagField;
        private string TextField;

        [DataMember]
        public bool AllowDrag
        {
            get { return AllowDragField; }
            set
            {
                if (!AllowDragField.Equals(value))
                {
                    AllowDragField = value;
                    RaisePropertyChanged("AllowDrag");
                }
            }
        }

        [DataMember]
        public bool AllowDrop
        {
            get { return AllowDropField; }
            set
            {
                if (!AllowDropField.Equals(value))
                {
                    AllowDropField = value;
                    RaisePropertyChanged("AllowDrop");
                }
            }
        }

        [DataMember]
        public string IconSource
        {
            get { return IconSourceField; }
            set
            {
                if (!object.ReferenceEquals(IconSourceField, value))
                {
                    IconSourceField = value;
                    RaisePropertyChanged("IconSource");
                }
            }
        }

        [DataMember]
        public string Id
        {
            get { return IdField; }
            set
            {
                if (!object.ReferenceEquals(IdField, value))
                {
                    IdField = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        [DataMember]
        public int Index
        {
            get { return IndexField; }
            set
            {
                if (!IndexField.Equals(value))
                {
                    IndexField = value;
                    RaisePropertyChanged("Index");
                }
            }
        }

        [DataMember]
        public bool IsDisabled
        {
            get { return IsDisabledField; }
            set
            {
                if (!IsDisabledField.Equals(value))
                {
                    IsDisabledField = value;
                    RaisePropertyChanged("IsDisabled");
                }
            }
        }

        [DataMember]
        public bool IsSelected
        {
            get { return IsSelectedField; }
            set
            {
                if (!IsSelectedField.Equals(value))
                {
                    IsSelectedField = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        [DataMember]
        public ObservableCollection<SoaNavBarItem> Items
        {
            get { return ItemsField; }
            set
            {
                if (!object.ReferenceEquals(ItemsField, value))
                {
                    ItemsField = value;
                    RaisePropertyChanged("Items");
                }
            }
        }

        [DataMember]
        public SoaNavBarItem ParentGroup
        {
            get { return ParentGroupField; }
            set
            {
                if (!object.ReferenceEquals(ParentGroupField, value))
                {
                    ParentGroupField = value;
                    RaisePropertyChanged("ParentGroup");
                }
            }
        }

        [DataMember]
        public SoaNavBar ParentNavBar
        {
            get { return ParentNavBarField; }
            set
            {
                if (!object.ReferenceEquals(ParentNavBarField, value))
                {
                    ParentNavBarField = value;
                    RaisePropertyChanged("ParentNavBar");
                }
            }
        }

        [DataMember]
        public string SelectedIconSource
        {
            get { return SelectedIconSourceField; }
            set
            {
                if (!object.ReferenceEquals(SelectedIconSourceField, value))
                {
                    SelectedIconSourceField = value;
                    RaisePropertyChanged("SelectedIconSource");
                }
            }
        }

        [DataMember]
        public string SoaServiceUrl
        {
            get { return SoaServiceUrlField; }
            set
            {
                if (!object.ReferenceEquals(SoaServiceUrlField, value))
                {
                    SoaServiceUrlField = value;
                    RaisePropertyChanged("SoaServiceUrl");
                }
            }
        }

        [DataMember]
        public object Tag
        {
            get { return TagField; }
            set
            {
                if (!object.ReferenceEquals(TagField, value))
                {
                    TagField = value;
                    RaisePropertyChanged("Tag");
                }
            }
        }

        [DataMember]
        public string Text
        {
            get { return TextField; }
            set
            {
                if (!object.ReferenceEquals(TextField, value))
                {
                    TextField = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    #endregion



    #region SoaNavBar

    [KnownType(typeof(SoaNavBarGetItemsRequest))]
    [KnownType(typeof(ObservableCollection<SoaNavBarItem>))]
    [KnownType(typeof(SoaNavBarGetItemsResponse))]
    [KnownType(typeof(SoaNavBarResponse))]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "SoaNavBar", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [DebuggerStepThrough]
    [KnownType(typeof(SoaNavBarRequest))]
    [KnownType(typeof(SoaNavBarItem))]
    public class SoaNavBar : INotifyPropertyChanged
    {
        private bool AllowDragField;
        private bool AllowDropField;
        private string BaseIconSourceField;
        private bool ExpandSingleGroupField;
        private bool FullExpandField;
        private string IdField;
        private ObservableCollection<SoaNavBarItem> ItemsField;
        private string SoaServiceUrlField;
        private object TagField;

        [DataMember]
        public bool AllowDrag
        {
            get { return AllowDragField; }
            set
            {
                if (!AllowDragField.Equals(value))
                {
                    AllowDragField = value;
                    RaisePropertyChanged("AllowDrag");
                }
            }
        }

        [DataMember]
        public bool AllowDrop
        {
            get { return AllowDropField; }
            set
            {
                if (!AllowDropField.Equals(value))
                {
                    AllowDropField = value;
                    RaisePropertyChanged("AllowDrop");
                }
            }
        }

        [DataMember]
        public string BaseIconSource
        {
            get { return BaseIconSourceField; }
            set
            {
                if (!object.ReferenceEquals(BaseIconSourceField, value))
                {
                    BaseIconSourceField = value;
                    RaisePropertyChanged("BaseIconSource");
                }
            }
        }

        [DataMember]
        public bool ExpandSingleGroup
        {
            get { return ExpandSingleGroupField; }
            set
            {
                if (!ExpandSingleGroupField.Equals(value))
                {
                    ExpandSingleGroupField = value;
                    RaisePropertyChanged("ExpandSingleGroup");
                }
            }
        }

        [DataMember]
        public bool FullExpand
        {
            get { return FullExpandField; }
            set
            {
                if (!FullExpandField.Equals(value))
                {
                    FullExpandField = value;
                    RaisePropertyChanged("FullExpand");
                }
            }
        }

        [DataMember]
        public string Id
        {
            get { return IdField; }
            set
            {
                if (!object.ReferenceEquals(IdField, value))
                {
                    IdField = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        [DataMember]
        public ObservableCollection<SoaNavBarItem> Items
        {
            get { return ItemsField; }
            set
            {
                if (!object.ReferenceEquals(ItemsField, value))
                {
                    ItemsField = value;
                    RaisePropertyChanged("Items");
                }
            }
        }

        [DataMember]
        public string SoaServiceUrl
        {
            get { return SoaServiceUrlField; }
            set
            {
                if (!object.ReferenceEquals(SoaServiceUrlField, value))
                {
                    SoaServiceUrlField = value;
                    RaisePropertyChanged("SoaServiceUrl");
                }
            }
        }

        [DataMember]
        public object Tag
        {
            get { return TagField; }
            set
            {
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
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    #endregion

}
