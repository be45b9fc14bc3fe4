/*
 * WCF contract through which a nav bar fetches its items in one call.
 */
using System.ServiceModel;

namespace ComponentArt.SOA.UI
{
    [ServiceContract(Namespace = "ComponentArt.SOA.UI")]
    public interface ISoaNavBarService
    {
        [OperationContract]
        SoaNavBarGetItemsResponse GetItems(SoaNavBarGetItemsRequest request);
    }
}
