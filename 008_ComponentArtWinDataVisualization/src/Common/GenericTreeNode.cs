/*
 * A general-purpose tree node holding an Id, a Data payload and an optional Tag, with a child
 * collection created on first use. Only AddChild and RemoveChild maintain the Parent links that
 * Root, Depth and Path walk upward. Lookups go downward: GetChildById matches one level by Id,
 * GetDescedantByPath chains that along a path, and GetNodesByQuery matches a path in which null
 * entries act as wildcards. GetDescendants and GetLeaves are lazy recursive iterators that the
 * data-gathering methods build on.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections;
    
    /// <summary>
    /// Represents a tree that can be used to reorganize datasets containing hierarchical information.
    /// <para>The class contains helper methods to visualize data easily by exploring the specific nodes that are at the less depth level.</para> 
    /// </summary>
    public class GenericTreeNode
    {
        /// <summary>
        /// Defines the id of the root node.
        /// </summary>
        public static readonly object GenericTreeNodeRootId = new object(); 

        /// <summary>
        /// Stays null until the first AddChild, and IsLeaf tests exactly that; removing the last
        /// child leaves an empty collection, not null.
        /// </summary>
        Collection<GenericTreeNode> children;

        /// <summary>
        /// Gets or sets the data associated with the node, i.e., the node's payload.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Gets or sets the id of the node.
        /// </summary>
        public object Id { get; set; }
                
        /// <summary>
        /// Returns true if the node is a leaf node. Returns false, otherwise.
        /// </summary>
        public bool IsLeaf
        {
            // A node whose children have all been removed is therefore still not a leaf.
            get { return children == null; }
        }

        /// <summary>
        /// Gets the node's parent.
        /// </summary>
        public GenericTreeNode Parent { get; private set; }
                
        /// <summary>
        /// Gets the root node by traversing upwards from this node.
        /// </summary>
        public GenericTreeNode Root
        {
            get
            {
                // One recursive call per level, so the cost grows with the node's depth.
                if (Parent != null)
                    return Parent.Root;
                else
                    return this;
            }
        }

        /// <summary>
        /// Gets the depth of the node in the tree. Depth of the root is 0.
        /// </summary>
        public int Depth 
        { 
            get
            {
                if (Parent == null)
                    return 0;
                else 
                    return Parent.Depth + 1;
            }
        }
        
        /// <summary>
        /// Gets all the children of the node. Returns null if the node is leaf.
        /// </summary>
        public IEnumerable<GenericTreeNode> Children
        {
            get
            {
                // Returns the live collection, or null for a leaf, so callers must check IsLeaf
                // before iterating.
                return children;
            }
        }

        /// <summary>
        /// Gets or sets any object that the node user wants to attach to the node.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets the path of the node in the form of collection of the Id's of the nodes. The path does not include root node Id.
        /// </summary>
        public object[] Path
        {
            get
            {
                List<object> path = new List<object>();

                // The loop stops at the node without a parent, so the root's Id is never included;
                // for C under B under A under the root the path is [A.Id, B.Id, C.Id], and the
                // root itself gives an empty array.
                for (GenericTreeNode node = this; node.Parent != null; node = node.Parent)
                {
                    // Every node between this one and the root needs an Id, while the root may
                    // have none.
                    if (node.Id == null)
                        throw new Exception("Internal generic tree node has null Id");

                    path.Insert(0, node.Id);
                }

                return path.ToArray();
            }
        }

        /// <summary>
        /// Adds the node as a child of this instance. Updates the Parent property of both the given node and this instance.
        /// </summary>
        /// <param name="node">The node to be added as a child.</param>
        public void AddChild(GenericTreeNode node)
        {            
            // Detaching from the old parent first keeps a node under one parent only; adding a
            // node to its current parent moves it to the end of the list.
            if (node.Parent!=null)
            {
                node.Parent.RemoveChild(node);
            }

            if (children == null)
                children = new Collection<GenericTreeNode>();

            children.Add(node);
            node.Parent = this;
        }

        /// <summary>
        /// Removes the node as a child of this instance. Updates the Parent property of given node.
        /// </summary>
        /// <param name="node">The node to be removed as a child.</param>
        public void RemoveChild(GenericTreeNode node)
        {
           // The node must be a child of this instance; on a leaf the collection is null and this
           // throws.
           children.Remove(node);
           node.Parent = null;
        }

        /// <summary>
        /// Gets the child of the given id. Returns null if no node is found with the given Id.
        /// </summary>
        /// <param name="childId">The id of the queried child node.</param>
        /// <returns>The child of the queried node. Returns null if childId does not correspond to any child node.</returns>
        public GenericTreeNode GetChildById(object childId)
        {
            if (this.IsLeaf)
                return null;

            foreach (var c in this.Children)
            {
                // Object.Equals lets equal boxed values and strings match and null match null;
                // when Ids repeat, the first matching child wins.
                if (Object.Equals(childId, c.Id))
                    return c;
            }

            return null;
        }

        /// <summary>
        /// Gets the descendant node according to the given path that does not include the root too.
        /// </summary>
        /// <param name="path">The path of the queried node.</param>
        /// <returns>The caller node if the given path is empty.</returns>
        public GenericTreeNode GetDescedantByPath(object[] path)
        {
            GenericTreeNode node = this;

            // An empty path returns this node, and any step with no matching child returns null.
            for (int i = 0; i < path.Length; i++)
            {
                node = node.GetChildById(path[i]);
                if (node == null)
                    return null;
            }

            return node;
        }

        /// <summary>
        /// Returns the id's of the nodes that are decendants (or lower level children) of this insatnce.
        /// </summary>
        /// <param name="depth">The depth by which decendants are found from this instance.</param>
        /// <returns>Unique id's of the nodes that are decendants of this instance.</returns>
        public Collection<object> GetUniqueDescendantsIds(int depth)
        {
            // Contains scans the collection, so the cost grows with the square of the node count
            // at that depth; Ids keep the order in which they are first met.
            var unique = new Collection<object>();

            foreach(var node in GetDescendants(depth))
            {
                if (!unique.Contains(node.Id))
                    unique.Add(node.Id);
            }
            return unique;
        }


        /// <summary>
        /// Returns the node data of the given depth.
        /// </summary>
        /// <param name="depth"></param>
        /// <returns></returns>
        public IEnumerable GetDataAtDescendants(int depth)
        {
            // Nodes without Data, such as the category nodes TreeBuilder creates, are skipped.
            foreach(var node in GetDescendants(depth))
            {
                if (node.Data != null)
                    yield return node.Data;
            }
        }

        /// <summary>
        /// Returns all node data. That is, gathers node data of the leaves of all branches.
        /// </summary>
        /// <returns></returns>
        public IEnumerable GetDataAtLeaves()
        {
            foreach (var node in GetLeaves())
            {
                if (node.Data != null)
                    yield return node.Data;
            }
        }
        
        /// <summary>
        /// Returns the nodes that are queried with the given query. 
        /// </summary>
        /// <param name="iDs"></param>
        /// <returns></returns>
        public IEnumerable<GenericTreeNode> GetNodesByQuery(object[] iDs)
        {
            // Each entry matches one level below this node, e.g. {null, "Q1"} returns every
            // grandchild whose Id is "Q1".
            return GetNodesByQuery(iDs, 0);
        }
                
        /// <summary>
        /// Returns the data of the leaf-nodes that are found by the given query.
        /// </summary>
        /// <param name="iDs"></param>
        /// <returns></returns>
        public IEnumerable GetDataByQuery(object[] iDs)
        {
            // All matched nodes sit at the same depth, so their leaves never overlap and no data
            // is returned twice.
            foreach (var node in GetNodesByQuery(iDs) ) 
                foreach (var data in node.GetDataAtLeaves())
                    yield return data;
        }
                
        #region Methods of the Class - Internal
        /// <summary>
        /// Gets the underlying collection of the node's children.
        /// </summary>
        internal Collection<GenericTreeNode> ChildrenCollection
        {
            get { return children; }
        }

        /// <summary>
        /// Returns the nodes that are at the given depth below this node.
        /// </summary>
        public IEnumerable<GenericTreeNode> GetDescendants(int depth)
        {
            // Depth 0 yields this node, a negative depth yields nothing, and branches shorter than
            // depth contribute nothing.
            if (depth == 0)
                yield return this;
            else if (depth >= 0)
            {
                if (!this.IsLeaf)
                {
                    foreach (var node in this.Children)
                    {
                        foreach (var nodeAtDepth in node.GetDescendants(depth - 1))
                        {
                            yield return nodeAtDepth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the leaf nodes below this node, or this node if it is a leaf.
        /// </summary>
        public IEnumerable<GenericTreeNode> GetLeaves()
        {
            // A leaf yields itself, so calling this on a leaf returns just that node.
            if (this.IsLeaf)
                yield return this;
            else
            {
                foreach (var node in this.Children)
                {
                    foreach (var leaf in node.GetLeaves())
                        yield return leaf;
                }
            }
        }
        
        #endregion

        #region Methods of the Class - Private

        private IEnumerable<GenericTreeNode> GetNodesByQuery(object[] iDs, int startIndex)
        {         
            // iDs must be non-empty; a leaf has no children to match, so its branch yields nothing.
            if (this.IsLeaf)
                yield break;

            foreach(var child in this.Children)
            {
                // A null entry is a wildcard that matches any child at that level.
                if (iDs[startIndex] == null ||  Object.Equals(iDs[startIndex] ,child.Id))
                {                    
                    // When the last entry is matched the child is a result; otherwise the search
                    // continues one level down with the next entry.
                    if (startIndex == iDs.Length - 1)
                    {
                        yield return child;
                    }
                    else
                    {
                        foreach (var c in child.GetNodesByQuery(iDs, startIndex + 1))
                            yield return c;
                    }
                }
            }
        }
        #endregion
    }
}
