namespace ComponentArt.SOA.UI {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridInsertResponse", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaDataGridInsertResponse : ComponentArt.SOA.UI.SoaDataGridResponse {
        private string MessageField;

        private bool CancelField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageField, value) != true)) {
                    this.MessageField = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Cancel {
            get {
                return this.CancelField;
            }
            set {
                if ((this.CancelField.Equals(value) != true)) {
                    this.CancelField = value;
                    this.RaisePropertyChanged("Cancel");
                }
            }
        }
    }
}
