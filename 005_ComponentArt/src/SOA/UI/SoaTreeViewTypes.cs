namespace ComponentArt.SOA.UI {
    using ComponentArt.Silverlight.UI.Navigation;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<SoaTreeViewNode>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewAddRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewGetNodesRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMoveRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewEditRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewNode))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewNodeCheckBoxModes))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeView))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMultiSelectModes))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewCancelResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMoveResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewEditResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewGetNodesResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewAddResponse))]
    public partial class SoaTreeViewRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private object TagField;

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

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewAddRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public partial class SoaTreeViewAddRequest : SoaTreeViewRequest {
        
        private SoaTreeViewNode NodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewNode Node {
            get {
                return this.NodeField;
            }
            set {
                if ((object.ReferenceEquals(this.NodeField, value) != true)) {
                    this.NodeField = value;
                    this.RaisePropertyChanged("Node");
                }
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewGetNodesRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public partial class SoaTreeViewGetNodesRequest : SoaTreeViewRequest {
        
        private SoaTreeViewNode ParentNodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewNode ParentNode {
            get {
                return this.ParentNodeField;
            }
            set {
                if ((object.ReferenceEquals(this.ParentNodeField, value) != true)) {
                    this.ParentNodeField = value;
                    this.RaisePropertyChanged("ParentNode");
                }
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewMoveRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public partial class SoaTreeViewMoveRequest : SoaTreeViewRequest {
        
        private SoaTreeViewNode MovedNodeField;
        
        private int OldItemsIndexField;
        
        private SoaTreeViewNode OldParentNodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewNode MovedNode {
            get {
                return this.MovedNodeField;
            }
            set {
                if ((object.ReferenceEquals(this.MovedNodeField, value) != true)) {
                    this.MovedNodeField = value;
                    this.RaisePropertyChanged("MovedNode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int OldItemsIndex {
            get {
                return this.OldItemsIndexField;
            }
            set {
                if ((this.OldItemsIndexField.Equals(value) != true)) {
                    this.OldItemsIndexField = value;
                    this.RaisePropertyChanged("OldItemsIndex");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewNode OldParentNode {
            get {
                return this.OldParentNodeField;
            }
            set {
                if ((object.ReferenceEquals(this.OldParentNodeField, value) != true)) {
                    this.OldParentNodeField = value;
                    this.RaisePropertyChanged("OldParentNode");
                }
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewEditRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public partial class SoaTreeViewEditRequest : SoaTreeViewRequest {
        
        private SoaTreeViewNode EditedNodeField;
        
        private string OldValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewNode EditedNode {
            get {
                return this.EditedNodeField;
            }
            set {
                if ((object.ReferenceEquals(this.EditedNodeField, value) != true)) {
                    this.EditedNodeField = value;
                    this.RaisePropertyChanged("EditedNode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OldValue {
            get {
                return this.OldValueField;
            }
            set {
                if ((object.ReferenceEquals(this.OldValueField, value) != true)) {
                    this.OldValueField = value;
                    this.RaisePropertyChanged("OldValue");
                }
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewDeleteRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public partial class SoaTreeViewDeleteRequest : SoaTreeViewRequest {
        
        private SoaTreeViewNode NodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewNode Node {
            get {
                return this.NodeField;
            }
            set {
                if ((object.ReferenceEquals(this.NodeField, value) != true)) {
                    this.NodeField = value;
                    this.RaisePropertyChanged("Node");
                }
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewNode", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewNodeCheckBoxModes))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<SoaTreeViewNode>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMultiSelectModes))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewCancelResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewAddRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewAddResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewGetNodesRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewGetNodesResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMoveRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMoveResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewEditRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewEditResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeView))]
    public partial class SoaTreeViewNode : object, System.ComponentModel.INotifyPropertyChanged {

        internal ComponentArt.Silverlight.UI.Navigation.TreeViewNode self;
        
        private bool AllowDragField;
        
        private bool AllowDropField;
        
        private bool AllowNodeEditingField;
        
        private SoaTreeViewNodeCheckBoxModes CheckBoxModeField;
        
        private string ExpandedIconSourceField;
        
        private string IconSourceField;
        
        private string IdField;
        
        private int IndexField;
        
        private System.Nullable<bool> IsCheckedField;
        
        private bool IsDisabledField;
        
        private bool IsExpandedField;
        
        private bool IsLoadOnDemandEnabledField;
        
        private bool IsSelectedField;
        
        private System.Collections.ObjectModel.ObservableCollection<SoaTreeViewNode> ItemsField;
        
        private SoaTreeViewNode ParentNodeField;
        
        private SoaTreeView ParentTreeViewField;
        
        private string SoaServiceUrlField;
        
        private object TagField;
        
        private string TextField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowDrag {
            get {
                return this.AllowDragField;
            }
            set {
                if ((this.AllowDragField.Equals(value) != true)) {
                    this.AllowDragField = value;
                    this.RaisePropertyChanged("AllowDrag");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowDrop {
            get {
                return this.AllowDropField;
            }
            set {
                if ((this.AllowDropField.Equals(value) != true)) {
                    this.AllowDropField = value;
                    this.RaisePropertyChanged("AllowDrop");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowNodeEditing {
            get {
                return this.AllowNodeEditingField;
            }
            set {
                if ((this.AllowNodeEditingField.Equals(value) != true)) {
                    this.AllowNodeEditingField = value;
                    this.RaisePropertyChanged("AllowNodeEditing");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewNodeCheckBoxModes CheckBoxMode {
            get {
                return this.CheckBoxModeField;
            }
            set {
                if ((this.CheckBoxModeField.Equals(value) != true)) {
                    this.CheckBoxModeField = value;
                    this.RaisePropertyChanged("CheckBoxMode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExpandedIconSource {
            get {
                return this.ExpandedIconSourceField;
            }
            set {
                if ((object.ReferenceEquals(this.ExpandedIconSourceField, value) != true)) {
                    this.ExpandedIconSourceField = value;
                    this.RaisePropertyChanged("ExpandedIconSource");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string IconSource {
            get {
                return this.IconSourceField;
            }
            set {
                if ((object.ReferenceEquals(this.IconSourceField, value) != true)) {
                    this.IconSourceField = value;
                    this.RaisePropertyChanged("IconSource");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                if ((object.ReferenceEquals(this.IdField, value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Index {
            get {
                return this.IndexField;
            }
            set {
                if ((this.IndexField.Equals(value) != true)) {
                    this.IndexField = value;
                    this.RaisePropertyChanged("Index");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsChecked {
            get {
                return this.IsCheckedField;
            }
            set {
                if ((this.IsCheckedField.Equals(value) != true)) {
                    this.IsCheckedField = value;
                    this.RaisePropertyChanged("IsChecked");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsDisabled {
            get {
                return this.IsDisabledField;
            }
            set {
                if ((this.IsDisabledField.Equals(value) != true)) {
                    this.IsDisabledField = value;
                    this.RaisePropertyChanged("IsDisabled");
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
        public bool IsLoadOnDemandEnabled {
            get {
                return this.IsLoadOnDemandEnabledField;
            }
            set {
                if ((this.IsLoadOnDemandEnabledField.Equals(value) != true)) {
                    this.IsLoadOnDemandEnabledField = value;
                    this.RaisePropertyChanged("IsLoadOnDemandEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSelected {
            get {
                return this.IsSelectedField;
            }
            set {
                if ((this.IsSelectedField.Equals(value) != true)) {
                    this.IsSelectedField = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<SoaTreeViewNode> Items {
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewNode ParentNode {
            get {
                return this.ParentNodeField;
            }
            set {
                if ((object.ReferenceEquals(this.ParentNodeField, value) != true)) {
                    this.ParentNodeField = value;
                    this.RaisePropertyChanged("ParentNode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeView ParentTreeView {
            get {
                return this.ParentTreeViewField;
            }
            set {
                if ((object.ReferenceEquals(this.ParentTreeViewField, value) != true)) {
                    this.ParentTreeViewField = value;
                    this.RaisePropertyChanged("ParentTreeView");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SoaServiceUrl {
            get {
                return this.SoaServiceUrlField;
            }
            set {
                if ((object.ReferenceEquals(this.SoaServiceUrlField, value) != true)) {
                    this.SoaServiceUrlField = value;
                    this.RaisePropertyChanged("SoaServiceUrl");
                }
            }
        }
        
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                if ((object.ReferenceEquals(this.TextField, value) != true)) {
                    this.TextField = value;
                    this.RaisePropertyChanged("Text");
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

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeView", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewDeleteRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewNode))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewNodeCheckBoxModes))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<SoaTreeViewNode>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMultiSelectModes))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewGetNodesRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewCancelResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewAddRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewAddResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMoveResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewEditResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewMoveRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewGetNodesResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewDeleteResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SoaTreeViewEditRequest))]
    public partial class SoaTreeView : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool AllowDragField;
        
        private bool AllowDropField;
        
        private bool AllowNodeEditingField;
        
        private string BaseIconSourceField;
        
        private bool CollapseNodeOnSelectField;
        
        private bool ExpandNodeOnSelectField;
        
        private bool ExpandSinglePathField;
        
        private string ExpanderClosedIconSourceField;
        
        private string ExpanderLoadOnDemandIconSourceField;
        
        private string ExpanderOpenIconSourceField;
        
        private string HeaderTextField;
        
        private bool HeaderVisibilityField;
        
        private string IdField;
        
        private SoaTreeViewMultiSelectModes MultiSelectField;
        
        private string SoaServiceUrlField;
        
        private object TagField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowDrag {
            get {
                return this.AllowDragField;
            }
            set {
                if ((this.AllowDragField.Equals(value) != true)) {
                    this.AllowDragField = value;
                    this.RaisePropertyChanged("AllowDrag");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowDrop {
            get {
                return this.AllowDropField;
            }
            set {
                if ((this.AllowDropField.Equals(value) != true)) {
                    this.AllowDropField = value;
                    this.RaisePropertyChanged("AllowDrop");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowNodeEditing {
            get {
                return this.AllowNodeEditingField;
            }
            set {
                if ((this.AllowNodeEditingField.Equals(value) != true)) {
                    this.AllowNodeEditingField = value;
                    this.RaisePropertyChanged("AllowNodeEditing");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BaseIconSource {
            get {
                return this.BaseIconSourceField;
            }
            set {
                if ((object.ReferenceEquals(this.BaseIconSourceField, value) != true)) {
                    this.BaseIconSourceField = value;
                    this.RaisePropertyChanged("BaseIconSource");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CollapseNodeOnSelect {
            get {
                return this.CollapseNodeOnSelectField;
            }
            set {
                if ((this.CollapseNodeOnSelectField.Equals(value) != true)) {
                    this.CollapseNodeOnSelectField = value;
                    this.RaisePropertyChanged("CollapseNodeOnSelect");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ExpandNodeOnSelect {
            get {
                return this.ExpandNodeOnSelectField;
            }
            set {
                if ((this.ExpandNodeOnSelectField.Equals(value) != true)) {
                    this.ExpandNodeOnSelectField = value;
                    this.RaisePropertyChanged("ExpandNodeOnSelect");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ExpandSinglePath {
            get {
                return this.ExpandSinglePathField;
            }
            set {
                if ((this.ExpandSinglePathField.Equals(value) != true)) {
                    this.ExpandSinglePathField = value;
                    this.RaisePropertyChanged("ExpandSinglePath");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExpanderClosedIconSource {
            get {
                return this.ExpanderClosedIconSourceField;
            }
            set {
                if ((object.ReferenceEquals(this.ExpanderClosedIconSourceField, value) != true)) {
                    this.ExpanderClosedIconSourceField = value;
                    this.RaisePropertyChanged("ExpanderClosedIconSource");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExpanderLoadOnDemandIconSource {
            get {
                return this.ExpanderLoadOnDemandIconSourceField;
            }
            set {
                if ((object.ReferenceEquals(this.ExpanderLoadOnDemandIconSourceField, value) != true)) {
                    this.ExpanderLoadOnDemandIconSourceField = value;
                    this.RaisePropertyChanged("ExpanderLoadOnDemandIconSource");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExpanderOpenIconSource {
            get {
                return this.ExpanderOpenIconSourceField;
            }
            set {
                if ((object.ReferenceEquals(this.ExpanderOpenIconSourceField, value) != true)) {
                    this.ExpanderOpenIconSourceField = value;
                    this.RaisePropertyChanged("ExpanderOpenIconSource");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HeaderText {
            get {
                return this.HeaderTextField;
            }
            set {
                if ((object.ReferenceEquals(this.HeaderTextField, value) != true)) {
                    this.HeaderTextField = value;
                    this.RaisePropertyChanged("HeaderText");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HeaderVisibility {
            get {
                return this.HeaderVisibilityField;
            }
            set {
                if ((this.HeaderVisibilityField.Equals(value) != true)) {
                    this.HeaderVisibilityField = value;
                    this.RaisePropertyChanged("HeaderVisibility");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                if ((object.ReferenceEquals(this.IdField, value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoaTreeViewMultiSelectModes MultiSelect {
            get {
                return this.MultiSelectField;
            }
            set {
                if ((this.MultiSelectField.Equals(value) != true)) {
                    this.MultiSelectField = value;
                    this.RaisePropertyChanged("MultiSelect");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SoaServiceUrl {
            get {
                return this.SoaServiceUrlField;
            }
            set {
                if ((object.ReferenceEquals(this.SoaServiceUrlField, value) != true)) {
                    this.SoaServiceUrlField = value;
                    this.RaisePropertyChanged("SoaServiceUrl");
                }
            }
        }
        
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
}
