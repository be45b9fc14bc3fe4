/*
 * Serializable settings for a tree view as a whole: selection mode, drag and drop, editing, icons,
 * expansion behaviour and header, plus a service address and an opaque Tag for caller data.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeView
    {
        [DataMemberAttribute]
        public string Id;

        [DataMemberAttribute]
        public SoaTreeViewMultiSelectModes MultiSelect;

        [DataMemberAttribute]
        public bool AllowDrag;

        [DataMemberAttribute]
        public bool AllowDrop;

        [DataMemberAttribute]
        public bool AllowNodeEditing;

        [DataMemberAttribute]
        public string BaseIconSource;

        [DataMemberAttribute]
        public bool CollapseNodeOnSelect;
        
        [DataMemberAttribute]
        public string ExpanderClosedIconSource;

        [DataMemberAttribute]
        public string ExpanderLoadOnDemandIconSource;

        [DataMemberAttribute]
        public string ExpanderOpenIconSource;

        [DataMemberAttribute]
        public bool ExpandNodeOnSelect;

        [DataMemberAttribute]
        public bool ExpandSinglePath;

        [DataMemberAttribute]
        public bool HeaderVisibility;

        [DataMemberAttribute]
        public string HeaderText;

        /// <summary>
        /// Service address carried with the tree view settings; each node carries its own
        /// SoaServiceUrl as well.
        /// </summary>
        [DataMemberAttribute]
        public string SoaServiceUrl;

        [DataMemberAttribute]
        public object Tag;

        /// <summary>
        /// Builds a display label by falling back in order: Id if non-empty, else HeaderText, else
        /// the full type name; for example, a null Id with HeaderText "Files" returns "Files".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Id))
            {
                return this.Id;
            }

            if (!string.IsNullOrEmpty(this.HeaderText))
            {
                return this.HeaderText;
            }

            return this.GetType().FullName;
        }
    }
}
