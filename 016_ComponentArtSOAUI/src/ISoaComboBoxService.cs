/*
 * WCF contract for a combo box service: each operation takes one request object and returns one
 * response.
 */
using System.ServiceModel;

namespace ComponentArt.SOA.UI
{
    [ServiceContract(Namespace = "ComponentArt.SOA.UI")]
    public interface ISoaComboBoxService
    {
        [OperationContract]
        SoaComboBoxSelectResponse Select(SoaComboBoxSelectRequest request);

        [OperationContract]
        SoaComboBoxInsertResponse Insert(SoaComboBoxInsertRequest request);
    }
}
