namespace ComponentArt.SOA.UI {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridSelectResponse", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaSortDirection))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridColumn))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionOperand))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridCompoundDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGrouping))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSorting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
    public class SoaDataGridSelectResponse : ComponentArt.SOA.UI.SoaDataGridResponse, System.ComponentModel.INotifyPropertyChanged {
        private System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>> DataField;

        private int ItemCountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>> Data {
            get {
                return this.DataField;
            }
            set {
                if ((object.ReferenceEquals(this.DataField, value) != true)) {
                    this.DataField = value;
                    this.RaisePropertyChanged("Data");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ItemCount {
            get {
                return this.ItemCountField;
            }
            set {
                if ((this.ItemCountField.Equals(value) != true)) {
                    this.ItemCountField = value;
                    this.RaisePropertyChanged("ItemCount");
                }
            }
        }
    }
}
