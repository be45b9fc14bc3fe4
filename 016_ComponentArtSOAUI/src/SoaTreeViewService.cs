/*
 * Base tree view service whose five virtual node operations for deleting, adding, fetching, moving
 * and editing nodes each return null; a subclass overrides each operation it supports to return a
 * real response.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ComponentArt.SOA.UI
{
    public class SoaTreeViewService : ISoaTreeViewService
    {

        public virtual SoaTreeViewDeleteResponse DeleteNode(SoaTreeViewDeleteRequest request)
        {
            return null;
        }

        public virtual SoaTreeViewAddResponse AddNode(SoaTreeViewAddRequest request)
        {
            return null;
        }

        public virtual SoaTreeViewGetNodesResponse GetNodes(SoaTreeViewGetNodesRequest request)
        {
            //call your back-end service here to retrieve nodes.
            return null;
        }

        public virtual SoaTreeViewMoveResponse MoveNode(SoaTreeViewMoveRequest request)
        {
            return null;
        }

        public virtual SoaTreeViewEditResponse EditNode(SoaTreeViewEditRequest request)
        {
            return null;
        }
    }
}
