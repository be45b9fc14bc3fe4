namespace ComponentArt.SOA.UI {
    using System;
    using System.ServiceModel;
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Defines how an item's image is placed relative to its text.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaToolBarImageTextRelation", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public enum SoaToolBarImageTextRelation : int {
        
        /// <summary>
        /// The image is above the text.（图像在字的上方。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImageAboveText = 0,
        
        /// <summary>
        /// The image is to the left of the text.（图像在字的左方。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImageBeforeText = 1,
        
        /// <summary>
        /// Only the image is displayed.（只有图像显示。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImageOnly = 2,
        
        /// <summary>
        /// The text is above the image.（文字在图像的上方。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TextAboveImage = 3,
        
        /// <summary>
        /// The text is to the left of the image.（文字在图像的左方。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TextBeforeImage = 4,
        
        /// <summary>
        /// Only the text is displayed.（只有文字显示。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TextOnly = 5,
    }

    /// <summary>
    /// The type of an item.（项目的类型。）
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaToolBarItemType", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public enum SoaToolBarItemType : int {
        
        /// <summary>
        /// A normal toolbar button.（一个标准的工具栏按钮。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Button = 0,
        
        /// <summary>
        /// The button is a radio button.（按钮是无线电的按钮。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Radio = 1,
        
        /// <summary>
        /// The button is a checkbox button.（按钮是复选框。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Check = 2,
        
        /// <summary>
        /// The button is a split button.（按钮是分割按钮。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Split = 3,
        
        /// <summary>
        /// A visual separator.（一个视觉分隔。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Separator = 4,
    }

    /// <summary>
    /// Defines the multi select modes for a TreeView node.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewMultiSelectModes", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public enum SoaTreeViewMultiSelectModes : int {
        
        /// <summary>
        /// Multi node selection is turned off.（多结点选择被关闭。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <summary>
        /// Settings use the CTRL (Windows) or Command (Mac) key to multi-select. Nodes are added to the multi-selection list when SelectNode() is invoked.（使用CTRL（窗口）或命令（Mac）进行多选键设置。结点SelectNode（）时添加到多选列表中调用。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControlClick = 1,
        
        /// <summary>
        /// Setting makes every click select additional nodes. Control-click deselects nodes from the already selected list of nodes.（设置使每单击选择附加结点。 Ctrl +单击取消选中结点已被选择结点列表。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Click = 2,
    }

    /// <summary>
    /// Defines the checkbox modes for TreeViewNodes.
    /// </summary>
    /// <remarks>
    /// 节点的复选框模式。
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaTreeViewNodeCheckBoxModes", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public enum SoaTreeViewNodeCheckBoxModes : int {
        
        /// <summary>
        /// Checkboxes are turned off.（复选框被关闭）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <summary>
        /// Two state checkboxes are drawn.（两个状态复选框的绘制。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TwoState = 1,
        
        /// <summary>
        /// System determined three state checkboxes are drawn.（系统确定三个州的复选框被绘制。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AutoThreeState = 2,
        
        /// <summary>
        /// Allows the user to select using a three state checkbox.（允许用户使用三种状态复选框进行选择。）
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserSelectableThreeState = 3,
    }
    
    /// <summary>
    /// ISoaMenuService
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="ComponentArt.SOA.UI", ConfigurationName="ServiceReference3.ISoaMenuService")]
    public interface ISoaMenuService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaMenuService/GetItems", ReplyAction="ComponentArt.SOA.UI/ISoaMenuService/GetItemsResponse")]
        System.IAsyncResult BeginGetItems(ComponentArt.SOA.UI.SoaMenuGetItemsRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaMenuGetItemsResponse EndGetItems(System.IAsyncResult result);
    }
}
