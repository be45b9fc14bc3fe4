namespace ComponentArt.SOA.UI {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridGroup", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridColumn))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionOperand))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridCompoundDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGrouping))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaSortDirection))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSorting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateRequest))]
    public class SoaDataGridGroup : object, System.ComponentModel.INotifyPropertyChanged {
        private string ColumnField;

        private object GroupValueField;

        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup> GroupsField;

        private bool IsExpandedField;

        private System.Collections.ObjectModel.ObservableCollection<object> ItemsField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Column {
            get {
                return this.ColumnField;
            }
            set {
                if ((object.ReferenceEquals(this.ColumnField, value) != true)) {
                    this.ColumnField = value;
                    this.RaisePropertyChanged("Column");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public object GroupValue {
            get {
                return this.GroupValueField;
            }
            set {
                if ((object.ReferenceEquals(this.GroupValueField, value) != true)) {
                    this.GroupValueField = value;
                    this.RaisePropertyChanged("GroupValue");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup> Groups {
            get {
                return this.GroupsField;
            }
            set {
                if ((object.ReferenceEquals(this.GroupsField, value) != true)) {
                    this.GroupsField = value;
                    this.RaisePropertyChanged("Groups");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsExpanded {
            get {
                return this.IsExpandedField;
            }
            set {
                if ((this.IsExpandedField.Equals(value) != true)) {
                    this.IsExpandedField = value;
                    this.RaisePropertyChanged("IsExpanded");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<object> Items {
            get {
                return this.ItemsField;
            }
            set {
                if ((object.ReferenceEquals(this.ItemsField, value) != true)) {
                    this.ItemsField = value;
                    this.RaisePropertyChanged("Items");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
