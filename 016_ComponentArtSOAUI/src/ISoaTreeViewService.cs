/*
 * WCF contract for tree view node operations: delete, add, fetch children, move and edit.
 */
using System.ServiceModel;

namespace ComponentArt.SOA.UI
{
    [ServiceContract(Namespace = "ComponentArt.SOA.UI")]
    public interface ISoaTreeViewService
    {
        [OperationContract]
        SoaTreeViewDeleteResponse DeleteNode(SoaTreeViewDeleteRequest request);

        [OperationContract]
        SoaTreeViewAddResponse AddNode(SoaTreeViewAddRequest request);

        /// <summary>
        /// Takes the ParentNode named in the request and returns its child nodes, with that
        /// ParentNode echoed back in the response beside its Nodes list.
        /// </summary>
        [OperationContract]
        SoaTreeViewGetNodesResponse GetNodes(SoaTreeViewGetNodesRequest request);

        [OperationContract]
        SoaTreeViewMoveResponse MoveNode(SoaTreeViewMoveRequest request);

        [OperationContract]
        SoaTreeViewEditResponse EditNode(SoaTreeViewEditRequest request);
    }
}
