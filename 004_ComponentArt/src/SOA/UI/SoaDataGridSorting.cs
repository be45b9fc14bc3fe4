namespace ComponentArt.SOA.UI {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridSorting", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaDataGridSorting : object, System.ComponentModel.INotifyPropertyChanged {
        private ComponentArt.SOA.UI.SoaDataGridColumn ColumnField;

        private ComponentArt.SOA.UI.SoaSortDirection DirectionField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ComponentArt.SOA.UI.SoaDataGridColumn Column {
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
        public ComponentArt.SOA.UI.SoaSortDirection Direction {
            get {
                return this.DirectionField;
            }
            set {
                if ((this.DirectionField.Equals(value) != true)) {
                    this.DirectionField = value;
                    this.RaisePropertyChanged("Direction");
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
