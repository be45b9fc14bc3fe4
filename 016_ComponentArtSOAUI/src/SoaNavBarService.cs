/*
 * Defines the serializable contracts for a navigation bar, whose items nest through Items and hold
 * references to their bar and parent group, plus a base service. GetItems returns null until
 * overridden; the request carries a ParentGroup, and the response can return the items for it
 * under its own ParentGroup field. Responses start with Success set to true.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace ComponentArt.SOA.UI
{
    public class SoaNavBarService : ISoaNavBarService
    {
          public virtual SoaNavBarGetItemsResponse GetItems(SoaNavBarGetItemsRequest request)
        {
            //call your back-end service here to retrieve items.
            return null;
        }

       
    }

    [DataContract]
    public class SoaNavBarItem
    {
        [DataMember]
        public string IconSource;
        [DataMember]
        public string Text;
        [DataMember]
        public SoaNavBar ParentNavBar;
        [DataMember]
        public SoaNavBarItem ParentGroup;
        [DataMember]
        public string Id; 
        [DataMember]
        public bool IsSelected;
        [DataMember] 
        public bool AllowDrag;
        [DataMember] 
        public bool AllowDrop;
         [DataMember]
        public bool IsDisabled;
        [DataMember]
        public string SelectedIconSource;
        [DataMember]
        public string SoaServiceUrl;
        [DataMember]
        public object Tag;
        [DataMember]
        public List<SoaNavBarItem> Items = new List<SoaNavBarItem>();
        /// <summary>
        /// Starts at -1 rather than 0.
        /// </summary>
        [DataMember]
        public int Index = -1;

        /// <summary>
        /// Shows the text when it is present; otherwise it falls back to the full type name, so an
        /// item with empty text never prints as a blank.
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Text)) return Text;
            else return this.GetType().FullName;
        }
    }

    [DataContract]
    public class SoaNavBar
    {
        [DataMember] 
        public string Id;
        [DataMember]
        public bool AllowDrag;
        [DataMember]
        public bool AllowDrop;
        /// <summary>
        /// Both flags default to true on construction.
        /// </summary>
        [DataMember] 
        public bool ExpandSingleGroup = true;
        [DataMember] 
        public bool FullExpand = true;
        [DataMember]
        public string BaseIconSource;
        [DataMember]
        public string SoaServiceUrl;
        [DataMember]
        public object Tag;
        [DataMember]
        public List<SoaNavBarItem> Items = new List<SoaNavBarItem>();

        public override string ToString()
        {
            // Falls back to the type name when Id is null or empty.
            if (!String.IsNullOrEmpty(Id)) return Id;
            else return this.GetType().FullName;
        }
    }

    [DataContract]
    public class SoaNavBarRequest
    {
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaNavBarResponse
    {
        /// <summary>
        /// Defaults to true, so a response counts as successful unless code sets this to false.
        /// </summary>
        [DataMember]
        public bool Success = true;
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaNavBarGetItemsRequest : SoaNavBarRequest
    {
        [DataMember]
        public SoaNavBarItem ParentGroup;
    }

    [DataContract]
    public class SoaNavBarGetItemsResponse : SoaNavBarResponse
    {
        [DataMember]
        public SoaNavBarItem ParentGroup;
        [DataMember]
        public List<SoaNavBarItem> Items = new List<SoaNavBarItem>();
    }

}
