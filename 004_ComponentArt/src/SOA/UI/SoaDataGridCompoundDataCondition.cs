namespace ComponentArt.SOA.UI {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridCompoundDataCondition", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridColumn))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionOperand))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGrouping))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaSortDirection))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSorting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionLogicalOperator))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertRequest))]
    public class SoaDataGridCompoundDataCondition : ComponentArt.SOA.UI.SoaDataGridDataCondition, System.ComponentModel.INotifyPropertyChanged {
        private ComponentArt.SOA.UI.SoaDataGridDataCondition CompoundConditionField;

        private ComponentArt.SOA.UI.SoaDataGridDataConditionLogicalOperator CompoundOperatorField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ComponentArt.SOA.UI.SoaDataGridDataCondition CompoundCondition {
            get {
                return this.CompoundConditionField;
            }
            set {
                if ((object.ReferenceEquals(this.CompoundConditionField, value) != true)) {
                    this.CompoundConditionField = value;
                    this.RaisePropertyChanged("CompoundCondition");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ComponentArt.SOA.UI.SoaDataGridDataConditionLogicalOperator CompoundOperator {
            get {
                return this.CompoundOperatorField;
            }
            set {
                if ((this.CompoundOperatorField.Equals(value) != true)) {
                    this.CompoundOperatorField = value;
                    this.RaisePropertyChanged("CompoundOperator");
                }
            }
        }
    }
}
