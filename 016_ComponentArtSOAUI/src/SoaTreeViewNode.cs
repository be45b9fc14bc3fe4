/*
 * Serializable description of one tree node: display text and icons, state flags, check box mode
 * and value, drag, drop and edit permissions, links to its parent node and tree view, and its
 * child Items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewNode
    {
        [DataMemberAttribute]
        public string IconSource;

        [DataMemberAttribute]
        public string Text;

        [DataMemberAttribute]
        public bool IsLoadOnDemandEnabled;

        [DataMemberAttribute]
        public bool IsExpanded;

        [DataMemberAttribute]
        public SoaTreeView ParentTreeView;

        [DataMemberAttribute]
        public SoaTreeViewNode ParentNode;

        [DataMemberAttribute]
        public string Id;

        [DataMemberAttribute]
        public bool IsSelected;

        [DataMemberAttribute]
        public bool AllowDrag;

        [DataMemberAttribute]
        public bool AllowDrop;

        [DataMemberAttribute]
        public bool AllowNodeEditing;

        [DataMemberAttribute]
        public bool IsDisabled;

        [DataMemberAttribute]
        public SoaTreeViewNodeCheckBoxModes CheckBoxMode;

        [DataMemberAttribute]
        public string ExpandedIconSource;

        [DataMemberAttribute]
        public string SoaServiceUrl;

        [DataMemberAttribute]
        public object Tag;

        /// <summary>
        /// Returns Text when non-empty, otherwise the full type name; for example, Text "Docs"
        /// gives "Docs".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Text))
            {
                return this.Text;
            }

            return this.GetType().FullName;
        }

        /// <summary>
        /// Child nodes; starts as an empty list rather than null.
        /// </summary>
        [DataMemberAttribute]
        public List<SoaTreeViewNode> Items = new List<SoaTreeViewNode>();

        /// <summary>
        /// Defaults to -1, which lies outside any valid list position, when no index has been set.
        /// </summary>
        [DataMemberAttribute]
        public int Index = -1;

        /// <summary>
        /// Nullable, so null can stand for a third state alongside true and false, as the
        /// three-state check box modes need; it defaults to false.
        /// </summary>
        [DataMemberAttribute]
        public bool? IsChecked = false;
    }
}
