/*
 * Defines the serializable contracts for loading toolbar items, which carry layout, type,
 * check-state and grouping fields, plus a base service whose GetItems returns null until a
 * subclass overrides it. Responses start with Success set to true and an empty Items list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace ComponentArt.SOA.UI
{
    public class SoaToolBarService : ISoaToolBarService
    {

          public virtual SoaToolBarGetItemsResponse GetItems(SoaToolBarGetItemsRequest request)
        {
            //call your back-end service here to retrieve items.
            return null;
        }

    }

   [DataContract]
    public class SoaToolBarItem
    {
       /// <summary>
       /// Items start enabled; Height and Width start at 0 unless set.
       /// </summary>
       [DataMember]
       public bool IsEnabled = true;
       [DataMember]
       public SoaToolBarImageTextRelation ImageTextRelation;
       [DataMember]
       public SoaToolBarItemType ItemType;
       [DataMember]
        public string IconSource;
        [DataMember]
        public string DropDownIconSource;
        [DataMember]
        public string Text;
        [DataMember]
        public string Id;
        [DataMember]
        public string GroupName;
        [DataMember]
        public bool IsChecked;
        [DataMember]
        public double Height;
        [DataMember]
        public double Width; 
        [DataMember]
        public object Tag;

        public override string ToString()
        {
            // Falls back to the full type name when Text is null or empty.
            if (!String.IsNullOrEmpty(Text)) return Text;
            else return this.GetType().FullName;
        }
    }

    [DataContract]
    public class SoaToolBarRequest
    {
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaToolBarResponse
    {
        [DataMember]
        public bool Success = true;
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaToolBarGetItemsRequest : SoaToolBarRequest
    {
    }

    [DataContract]
    public class SoaToolBarGetItemsResponse : SoaToolBarResponse
    {
        [DataMember]
        public List<SoaToolBarItem> Items = new List<SoaToolBarItem>();
    }

}
