/*
 * WCF contract through which a tab strip fetches its tabs in one request/response call.
 */
using System.ServiceModel;

namespace ComponentArt.SOA.UI
{
    [ServiceContract(Namespace = "ComponentArt.SOA.UI")]
    public interface ISoaTabStripService
    {
        [OperationContract]
        SoaTabStripGetTabsResponse GetTabs(SoaTabStripGetTabsRequest request);
    }
}
