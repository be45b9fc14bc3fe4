namespace ComponentArt.SOA.UI {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridGroupResponse", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaDataGridGroupResponse : ComponentArt.SOA.UI.SoaDataGridResponse {
        private int GroupCountField;

        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup> GroupsField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int GroupCount {
            get {
                return this.GroupCountField;
            }
            set {
                if ((this.GroupCountField.Equals(value) != true)) {
                    this.GroupCountField = value;
                    this.RaisePropertyChanged("GroupCount");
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
    }
}
