/*
 * Defines the serializable contracts for loading menu items, which nest through each item's Items
 * list, plus a base service whose GetItems returns null until a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ComponentArt.SOA.UI
{
    public class SoaMenuService : ISoaMenuService
    {
        public virtual SoaMenuGetItemsResponse GetItems(SoaMenuGetItemsRequest request) 
        { 
            //call your back-end service here to retrieve items.
            return null;
        }
    }

    [DataContract]
    public class SoaMenuItem
    {
        [DataMember]
        public string IconSource;
        [DataMember]
        public string Id;
        [DataMember]
        public bool IsSeparator;
        [DataMember]
        public string NavigateUrl;
        [DataMember]
        public string Text;
        /// <summary>
        /// The field initializer gives an empty list on construction; the data contract serializer
        /// does not run initializers when it deserializes, so an incoming item can carry a null
        /// Items list.
        /// </summary>
        [DataMember]
        public List<SoaMenuItem> Items = new List<SoaMenuItem>();
        public SoaMenuItem() { }
        public SoaMenuItem(string text) { Text = text; }
    }

    [DataContract]
    public class SoaMenuRequest
    {
        [DataMember]
        public Object Tag;
    }
    
    [DataContract]
    public class SoaMenuResponse
    {
        [DataMember]
        public Object Tag;
    }


    [DataContract]
    public class SoaMenuGetItemsRequest : SoaMenuRequest
    { 
        public SoaMenuGetItemsRequest()
        { }

        public SoaMenuGetItemsRequest(object tag)
        {
            Tag = tag;
        }
    }

    [DataContract]
    public class SoaMenuGetItemsResponse : SoaMenuResponse
    {
        /// <summary>
        /// Starts empty, so a subclass can add items directly to a new response.
        /// </summary>
        [DataMember]
        public List<SoaMenuItem> Items = new List<SoaMenuItem>();
    }
}
