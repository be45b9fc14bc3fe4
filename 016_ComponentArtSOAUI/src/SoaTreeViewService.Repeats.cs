/*
 * Defines the data contracts that a tree view service exchanges as serialized messages: a node
 * type, plus a request and response pair for each of fetching child nodes, editing, moving, adding
 * and deleting. Every request derives from SoaTreeViewRequest and every response from
 * SoaTreeViewResponse, so each message carries an untyped Tag, and each response also carries a
 * success flag and a message. Nodes nest through their Nodes list, so a single node can hold a
 * whole subtree.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ComponentArt.SOA.UI
{
    [DataContract]
    public class SoaTreeViewNode
    {
        [DataMember]
        public string IconSource;
        [DataMember]
        public string Text;
        [DataMember]
        public string Value;
        [DataMember]
        public string Id;
        /// <summary>
        /// Unless set, a node starts collapsed and not editable but can be dragged and accept
        /// drops; IsSelected starts false by default.
        /// </summary>
        [DataMember]
        public bool IsExpanded = false;
        [DataMember]
        public bool IsSelected;
        [DataMember]
        public bool AllowEdit = false;
        [DataMember]
        public bool AllowDrag = true;
        [DataMember] 
        public bool AllowDrop = true;
        [DataMember]
        public List<SoaTreeViewNode> Nodes = new List<SoaTreeViewNode>();

        /// <summary>
        /// Falls back to the type's full name when Text is null or empty, so such a node shows as
        /// "ComponentArt.SOA.UI.SoaTreeViewNode".
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Text)) return Text;
            else return this.GetType().FullName;
        }
    }

    [DataContract]
    public class SoaTreeViewRequest
    {
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaTreeViewResponse
    {
        /// <summary>
        /// A new response reports success with an empty message until code sets these fields.
        /// </summary>
        [DataMember]
        public bool Success = true;
        [DataMember]
        public Object Tag;
        [DataMember]
        public string Message = "";
    }

    [DataContract]
    public class SoaTreeViewGetNodesRequest : SoaTreeViewRequest
    {
        /// <summary>
        /// Typed Object, so any node value can name the parent whose children are requested.
        /// </summary>
        [DataMember]
        public Object ParentNodeValue;
    }

    [DataContract]
    public class SoaTreeViewGetNodesResponse : SoaTreeViewResponse
    {

        [DataMember]
        public Object ParentNodeValue;
        [DataMember]
        public List<SoaTreeViewNode> Nodes = new List<SoaTreeViewNode>();
        [DataMember]
        public int NodeCount;
    }


   [DataContract]
    public class SoaTreeViewEditRequest : SoaTreeViewRequest
    {
        [DataMember]
        public SoaTreeViewNode Node;
    }

    [DataContract]
    public class SoaTreeViewEditResponse : SoaTreeViewResponse
    {
    }

    [DataContract]
    public class SoaTreeViewMoveRequest : SoaTreeViewRequest
    {
        [DataMember]
        public SoaTreeViewNode Node;
        /// <summary>
        /// A move names both the node and the parent it goes under.
        /// </summary>
        [DataMember]
        public SoaTreeViewNode NewParentNode;


    }

    [DataContract]
    public class SoaTreeViewMoveResponse : SoaTreeViewResponse
    {
    }

    [DataContract]
    public class SoaTreeViewAddRequest : SoaTreeViewRequest
    {
        [DataMember]
        public SoaTreeViewNode Node;
        [DataMember]
        public SoaTreeViewNode ParentNode;
    }

    [DataContract]
    public class SoaTreeViewAddResponse : SoaTreeViewResponse
    {

        [DataMember]
        public SoaTreeViewNode Node;

        [DataMember]
        public SoaTreeViewNode ParentNode;

    }



    [DataContract]
    public class SoaTreeViewDeleteRequest : SoaTreeViewRequest
    {
        [DataMember]
        public SoaTreeViewNode Node;
        [DataMember]
        public SoaTreeViewNode ParentNode;
    }

    [DataContract]
    public class SoaTreeViewDeleteResponse : SoaTreeViewResponse
    {
    }
}
