/*
 * WCF contract for a data grid service whose five operations each exchange one request for one
 * response.
 */
using System.ServiceModel;

namespace ComponentArt.SOA.UI
{
    /// <summary>
    /// The Namespace value is part of the wire contract, so clients must use the same string.
    /// </summary>
    [ServiceContract(Namespace = "ComponentArt.SOA.UI")]
    public interface ISoaDataGridService
    {
        [OperationContract]
        SoaDataGridSelectResponse Select(SoaDataGridSelectRequest request);

        [OperationContract]
        SoaDataGridUpdateResponse Update(SoaDataGridUpdateRequest request);

        [OperationContract]
        SoaDataGridDeleteResponse Delete(SoaDataGridDeleteRequest request);

        [OperationContract]
        SoaDataGridInsertResponse Insert(SoaDataGridInsertRequest request);

        [OperationContract]
        SoaDataGridGroupResponse Group(SoaDataGridGroupRequest request);
    }
}
