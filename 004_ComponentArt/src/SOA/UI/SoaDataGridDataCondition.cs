namespace ComponentArt.SOA.UI {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridDataCondition", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridColumn))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionOperand))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionLogicalOperator))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridCompoundDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGrouping))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaSortDirection))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSorting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridResponse))]
    public class SoaDataGridDataCondition : object, System.ComponentModel.INotifyPropertyChanged {
        private string DataFieldNameField;

        private object DataFieldValueField;

        private ComponentArt.SOA.UI.SoaDataGridDataConditionOperand OperandField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DataFieldName {
            get {
                return this.DataFieldNameField;
            }
            set {
                if ((object.ReferenceEquals(this.DataFieldNameField, value) != true)) {
                    this.DataFieldNameField = value;
                    this.RaisePropertyChanged("DataFieldName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public object DataFieldValue {
            get {
                return this.DataFieldValueField;
            }
            set {
                if ((object.ReferenceEquals(this.DataFieldValueField, value) != true)) {
                    this.DataFieldValueField = value;
                    this.RaisePropertyChanged("DataFieldValue");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ComponentArt.SOA.UI.SoaDataGridDataConditionOperand Operand {
            get {
                return this.OperandField;
            }
            set {
                if ((this.OperandField.Equals(value) != true)) {
                    this.OperandField = value;
                    this.RaisePropertyChanged("Operand");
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
