/*
 * WCF contract through which a toolbar fetches its items in one request/response call.
 */
using System.ServiceModel;

namespace ComponentArt.SOA.UI
{
    [ServiceContract(Namespace = "ComponentArt.SOA.UI")]
    public interface ISoaToolBarService
    {
        [OperationContract]
        SoaToolBarGetItemsResponse GetItems(SoaToolBarGetItemsRequest request);
    }
}
