namespace ComponentArt.SOA.UI
{
    using System.Runtime.Serialization;
    using System;
    
    
    /// <summary>
    /// SoaDataGridGroupRequest
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridGroupRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaDataGridGroupRequest : ComponentArt.SOA.UI.SoaDataGridRequest {
        
        private int CountField;
        
        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition> FiltersField;
        
        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping> GroupingsField;
        
        private int OffsetField;
        
        /// <summary>
        /// Gets or Sets Count
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Count {
            get {
                return this.CountField;
            }
            set {
                if ((this.CountField.Equals(value) != true)) {
                    this.CountField = value;
                    this.RaisePropertyChanged("Count");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Filters
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition> Filters {
            get {
                return this.FiltersField;
            }
            set {
                if ((object.ReferenceEquals(this.FiltersField, value) != true)) {
                    this.FiltersField = value;
                    this.RaisePropertyChanged("Filters");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Groupings
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping> Groupings {
            get {
                return this.GroupingsField;
            }
            set {
                if ((object.ReferenceEquals(this.GroupingsField, value) != true)) {
                    this.GroupingsField = value;
                    this.RaisePropertyChanged("Groupings");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Offset
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Offset {
            get {
                return this.OffsetField;
            }
            set {
                if ((this.OffsetField.Equals(value) != true)) {
                    this.OffsetField = value;
                    this.RaisePropertyChanged("Offset");
                }
            }
        }
    }
    
    /// <summary>
    /// SoaDataGridInsertRequest
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridInsertRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionOperand))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridCompoundDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGrouping))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaSortDirection))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSorting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridColumn))]
    public class SoaDataGridInsertRequest : ComponentArt.SOA.UI.SoaDataGridRequest {
        
        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn> ColumnsField;
        
        private System.Collections.ObjectModel.ObservableCollection<object> ValuesField;
        
        /// <summary>
        /// Gets or Sets Columns
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn> Columns {
            get {
                return this.ColumnsField;
            }
            set {
                if ((object.ReferenceEquals(this.ColumnsField, value) != true)) {
                    this.ColumnsField = value;
                    this.RaisePropertyChanged("Columns");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Values
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<object> Values {
            get {
                return this.ValuesField;
            }
            set {
                if ((object.ReferenceEquals(this.ValuesField, value) != true)) {
                    this.ValuesField = value;
                    this.RaisePropertyChanged("Values");
                }
            }
        }
    }
    
    /// <summary>
    /// SoaDataGridSelectRequest
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridSelectRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaDataGridSelectRequest : ComponentArt.SOA.UI.SoaDataGridRequest {
        
        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn> ColumnsField;
        
        private int CountField;
        
        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition> FiltersField;
        
        private int OffsetField;
        
        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting> SortingsField;
        
        /// <summary>
        /// Gets or Sets Columns
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn> Columns {
            get {
                return this.ColumnsField;
            }
            set {
                if ((object.ReferenceEquals(this.ColumnsField, value) != true)) {
                    this.ColumnsField = value;
                    this.RaisePropertyChanged("Columns");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Count
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Count {
            get {
                return this.CountField;
            }
            set {
                if ((this.CountField.Equals(value) != true)) {
                    this.CountField = value;
                    this.RaisePropertyChanged("Count");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Filters
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition> Filters {
            get {
                return this.FiltersField;
            }
            set {
                if ((object.ReferenceEquals(this.FiltersField, value) != true)) {
                    this.FiltersField = value;
                    this.RaisePropertyChanged("Filters");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Offset
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Offset {
            get {
                return this.OffsetField;
            }
            set {
                if ((this.OffsetField.Equals(value) != true)) {
                    this.OffsetField = value;
                    this.RaisePropertyChanged("Offset");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Sortings
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting> Sortings {
            get {
                return this.SortingsField;
            }
            set {
                if ((object.ReferenceEquals(this.SortingsField, value) != true)) {
                    this.SortingsField = value;
                    this.RaisePropertyChanged("Sortings");
                }
            }
        }
    }
    
    /// <summary>
    /// SoaDataGridUpdateRequest
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridUpdateRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridColumn))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionOperand))]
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
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridResponse))]
    public class SoaDataGridUpdateRequest : ComponentArt.SOA.UI.SoaDataGridRequest {
        
        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn> ColumnsField;
        
        private System.Collections.ObjectModel.ObservableCollection<object> ValuesField;
        
        /// <summary>
        /// Gets or Sets Columns
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn> Columns {
            get {
                return this.ColumnsField;
            }
            set {
                if ((object.ReferenceEquals(this.ColumnsField, value) != true)) {
                    this.ColumnsField = value;
                    this.RaisePropertyChanged("Columns");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Values
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<object> Values {
            get {
                return this.ValuesField;
            }
            set {
                if ((object.ReferenceEquals(this.ValuesField, value) != true)) {
                    this.ValuesField = value;
                    this.RaisePropertyChanged("Values");
                }
            }
        }
    }
    
    /// <summary>
    /// SoaDataGridDeleteRequest
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridDeleteRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGrouping))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionOperand))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridCompoundDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaSortDirection))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSorting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridColumn))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteResponse))]
    public class SoaDataGridDeleteRequest : ComponentArt.SOA.UI.SoaDataGridRequest {
        
        private System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn> ColumnsField;
        
        private System.Collections.ObjectModel.ObservableCollection<object> ValuesField;
        
        /// <summary>
        /// Gets or Sets Columns
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn> Columns {
            get {
                return this.ColumnsField;
            }
            set {
                if ((object.ReferenceEquals(this.ColumnsField, value) != true)) {
                    this.ColumnsField = value;
                    this.RaisePropertyChanged("Columns");
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets Values
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<object> Values {
            get {
                return this.ValuesField;
            }
            set {
                if ((object.ReferenceEquals(this.ValuesField, value) != true)) {
                    this.ValuesField = value;
                    this.RaisePropertyChanged("Values");
                }
            }
        }
    }
    
    /// <summary>
    /// SoaDataGridColumn
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridColumn", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaDataGridColumn : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string NameField;
        
        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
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
    
    /// <summary>
    /// SoaDataGridResponse
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridResponse", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridColumn>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridColumn))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridDataCondition>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridCompoundDataCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDataConditionOperand))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGrouping>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGrouping))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaSortDirection))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridGroup>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<ComponentArt.SOA.UI.SoaDataGridSorting>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSorting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridSelectResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridUpdateRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridGroupResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ComponentArt.SOA.UI.SoaDataGridInsertRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<object>>))]
    public class SoaDataGridResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private object TagField;
        
        /// <summary>
        /// Gets or Sets Tag
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object Tag {
            get {
                return this.TagField;
            }
            set {
                if ((object.ReferenceEquals(this.TagField, value) != true)) {
                    this.TagField = value;
                    this.RaisePropertyChanged("Tag");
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
    
    /// <summary>
    /// SoaDataGridDeleteResponse
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridDeleteResponse", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaDataGridDeleteResponse : ComponentArt.SOA.UI.SoaDataGridResponse {
        
        private string MessageField;
        
        private bool CancelField;
        
        /// <summary>
        /// Gets or Sets Message
        /// </summary>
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
        
        /// <summary>
        /// Gets or Sets Cancel
        /// </summary>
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
