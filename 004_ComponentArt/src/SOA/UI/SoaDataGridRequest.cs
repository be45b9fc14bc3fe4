using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ComponentArt.SOA.UI
{
    [KnownType(typeof(ObservableCollection<SoaDataGridGrouping>))]
    [KnownType(typeof(SoaDataGridColumn))]
    [KnownType(typeof(SoaDataGridDeleteResponse))]
    [KnownType(typeof(SoaDataGridResponse))]
    [KnownType(typeof(ObservableCollection<SoaDataGridDataCondition>))]
    [KnownType(typeof(SoaDataGridDataCondition))]
    [KnownType(typeof(SoaDataGridDataConditionOperand))]
    [KnownType(typeof(SoaDataGridCompoundDataCondition))]
    [KnownType(typeof(SoaDataGridDataConditionLogicalOperator))]
    [DebuggerStepThrough]
    [KnownType(typeof(SoaDataGridGrouping))]
    [KnownType(typeof(SoaSortDirection))]
    [KnownType(typeof(ObservableCollection<SoaDataGridColumn>))]
    [KnownType(typeof(ObservableCollection<SoaDataGridGroup>))]
    [KnownType(typeof(SoaDataGridGroup))]
    [KnownType(typeof(SoaDataGridInsertResponse))]
    [KnownType(typeof(ObservableCollection<SoaDataGridSorting>))]
    [KnownType(typeof(SoaDataGridSorting))]
    [KnownType(typeof(SoaDataGridSelectResponse))]
    [KnownType(typeof(SoaDataGridUpdateResponse))]
    [KnownType(typeof(ObservableCollection<object>))]
    [KnownType(typeof(ObservableCollection<ObservableCollection<object>>))]
    [KnownType(typeof(SoaDataGridGroupResponse))]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "SoaDataGridRequest", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaDataGridGroupRequest))]
    [KnownType(typeof(SoaDataGridInsertRequest))]
    [KnownType(typeof(SoaDataGridSelectRequest))]
    [KnownType(typeof(SoaDataGridUpdateRequest))]
    [KnownType(typeof(SoaDataGridDeleteRequest))]
    public class SoaDataGridRequest: INotifyPropertyChanged
    { 
        private object TagField;

        [DataMemberAttribute()]
        public object Tag {
            get {
                return TagField;
            }
            set {
                if ((object.ReferenceEquals(TagField, value) != true)) {
                    TagField = value;
                    this.RaisePropertyChanged("Tag");
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
