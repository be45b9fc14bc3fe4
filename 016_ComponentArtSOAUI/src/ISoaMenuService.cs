/*
 * WCF contract through which a menu fetches its items in one request/response call.
 */
using System.ServiceModel;

namespace ComponentArt.SOA.UI
{
    [ServiceContract(Namespace = "ComponentArt.SOA.UI")]
    public interface ISoaMenuService
    {
        [OperationContract]
        SoaMenuGetItemsResponse GetItems(SoaMenuGetItemsRequest request);
    }
}
