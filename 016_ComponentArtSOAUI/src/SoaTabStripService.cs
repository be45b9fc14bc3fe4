/*
 * Defines the serializable contracts for loading tab strip tabs, plus a base service whose GetTabs
 * returns null until a subclass overrides it. Responses start with Success set to true and an
 * empty Tabs list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace ComponentArt.SOA.UI
{
    public class SoaTabStripService : ISoaTabStripService
    {

        public virtual SoaTabStripGetTabsResponse GetTabs(SoaTabStripGetTabsRequest request)
        {
            //call your back-end service here to retrieve items.
            return null;
        }

    }

   [DataContract]
    public class SoaTabStripTab
    {
        /// <summary>
        /// Tabs start enabled; only IsSelected and the reference fields start at their type
        /// defaults.
        /// </summary>
        [DataMember]
        public bool IsEnabled = true;
        [DataMember]
        public string IconSource;
        [DataMember]
        public string Text;
        [DataMember]
        public string Id;
        [DataMember]
        public bool IsSelected;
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
    public class SoaTabStripRequest
    {
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaTabStripResponse
    {
        [DataMember]
        public bool Success = true;
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaTabStripGetTabsRequest : SoaTabStripRequest
    {
    }

    [DataContract]
    public class SoaTabStripGetTabsResponse : SoaTabStripResponse
    {
        [DataMember]
        public List<SoaTabStripTab> Tabs = new List<SoaTabStripTab>();
    }

}
