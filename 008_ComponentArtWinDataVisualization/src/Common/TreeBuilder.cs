/*
 * Builds GenericTreeNode trees from flat data in three ways, each reading properties by name
 * through GenericPropertyInfo. BuildByJoiningTables makes a two-level tree under a root with no
 * Id, attaching each child row under the parent row whose join value equals the child's.
 * BuildFromChildParentRelationship links rows by id and parent id to any depth, creating
 * placeholder nodes for parents that appear before their own row. BuildFromCategories nests one
 * level per category property and puts each data item in its own leaf under its category path.
 * Failures are reported as ExceptionWithContext objects carrying the inputs involved.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;

    /// <summary>
    /// Provides the capability to build hierarchical trees in various ways.
    /// <para> 
    /// Available methods are:
    /// (1) by joining two tables in a many-to-one (parent-child) relationship,
    /// (2) by using parent-child tables that have a common or addtional relation attribute, 
    /// (3) based on a categorical property of the data contained in one table. 
    /// </para>
    /// </summary>
    public static class TreeBuilder 
    {
        /// <summary>
        /// Builds a tree by joining two tables in a many-to-one relationship.
        /// </summary>
        /// <param name="parentTable">
        /// This is the 'one' part of the many-to-one relationship in the form of a generic collection.
        /// </param>
        /// <param name="IdPropertyNameOfParent">
        /// The caller provides the name of the Id property of the parentTable. 
        /// This is a key property of which each value is a unique and non-empty.
        /// </param>
        /// <param name="joiningPropertyNameOfParent"> 
        /// The caller provides the name of the join-property of the parentTable. 
        /// This is a key property among the joiningPropertyNameOfChild in the childItem.
        /// </param>
        /// <param name="childTable">This is the 'many' part of the many-to-one relationship.</param>
        /// <param name="IdPropertyNameOfChild">
        /// The caller provides the name of the Id property of the childTable. 
        /// This is a key property of which each value is a unique and non-empty.
        /// </param>
        /// <param name="joiningPropertyNameOfChild">
        /// The caller provides the name of the join-property of the childTable.
        /// This is a key property that can be shared among different child items.
        /// </param>
        public static GenericTreeNode BuildByJoiningTables(
            IEnumerable parentTable, string IdPropertyNameOfParent, string joiningPropertyNameOfParent,
            IEnumerable childTable, string IdPropertyNameOfChild, string joiningPropertyNameOfChild )
        {           
            // The root has no Id and no Data, so Path leaves it out.
            GenericTreeNode root = new GenericTreeNode();
            
            // Parents are keyed by their join value, not their id; the nodes themselves carry the
            // id.
            Dictionary<object, GenericTreeNode> parentNodes =new Dictionary<object,GenericTreeNode>();
            try
            {

                // caller defines ids of parent and child tables
                GenericPropertyInfo parentIdInfo = new GenericPropertyInfo(IdPropertyNameOfParent);
                GenericPropertyInfo parentJoinInfo = new GenericPropertyInfo(joiningPropertyNameOfParent);
                GenericPropertyInfo childIdInfo = new GenericPropertyInfo(IdPropertyNameOfChild);
                GenericPropertyInfo childJoinInfo = new GenericPropertyInfo(joiningPropertyNameOfChild);

                foreach (var pr in parentTable)
                {
                    var parentId = parentIdInfo.GetValue(pr);
                    var parentJoinKey = parentJoinInfo.GetValue(pr);

                    var node = new GenericTreeNode()
                    {
                        Id = parentId,
                        Data = pr
                    };
                    // Every parent row becomes a direct child of the root in source order, even
                    // one that ends up with no children.
                    root.AddChild(node);
                    // A repeated or null join value makes Add throw, and the catch below wraps
                    // that exception.
                    parentNodes.Add(parentJoinKey, node);
                }
                
                //foreach parentItem, find its children and then create the tree structure.
                foreach (var ci in childTable)
                {
                    // I call the child-id a primary key; this may not be effective but it is for easy-understanding
                    var childPrimaryKey = childIdInfo.GetValue(ci);
                    var childForeignKey = childJoinInfo.GetValue(ci);

                    var node = new GenericTreeNode()
                    {
                        Id = childPrimaryKey,
                        Data = ci
                    };

                    GenericTreeNode parent = null;
                    // A null child join value makes TryGetValue throw, which is wrapped as well.
                    if (!parentNodes.TryGetValue(childForeignKey, out parent))
                    {
                        throw new ExceptionWithContext("Child has join property '" + childForeignKey.ToString() +
                            "' that cannot be found in the parent table.",
                            null,
                            null,
                            new object[] { "Child join property", childForeignKey, "Child item", ci });
                    }

                    // The result has three levels: root, parent rows, then child rows as leaves.
                    parent.AddChild(node);
                }
            }
            catch (Exception e)
            {
                // Every failure, including the ExceptionWithContext raised above, is rethrown with
                // the caught exception and all six arguments as context, so no partial tree is
                // ever returned.
                throw new ExceptionWithContext( "Cannot build generic tree by joining two tables",e,
                             null,
                             new object []
                             { "Parent table", parentTable, 
                               "Parent id property", IdPropertyNameOfParent, 
                               "Parent join property", joiningPropertyNameOfParent, 
                               "Child table", childTable,
                               "Child id property", IdPropertyNameOfChild,
                               "Child join property", joiningPropertyNameOfChild
                             });
            }

            return root;
        }

        /// <summary>
        /// Builds a tree from the given child-parent relationship.
        /// </summary>
        /// <param name="IdPropertyName">Caller gives the name of the Id property of the child.</param>
        /// <param name="ParentIdPropertyName">Caller gives the name of the parent-Id property.</param>
        /// <param name="dataSource">The source that includes both the child-parent relationship.</param>
        public static GenericTreeNode BuildFromChildParentRelationship(string IdPropertyName, string ParentIdPropertyName, IEnumerable dataSource)
        {
            // One dictionary holds every node by id, whether it was created as a parent
            // placeholder or from its own row.
            Dictionary<object, GenericTreeNode> parentNodes = new Dictionary<object, GenericTreeNode>();

            GenericPropertyInfo idInfo = new GenericPropertyInfo(IdPropertyName);
            GenericPropertyInfo parentInfo = new GenericPropertyInfo(ParentIdPropertyName);

            foreach(var d in dataSource) 
            {
                // A null parent id makes the dictionary lookup throw, so top-level rows need a
                // non-null parent id such as 0.
                var parentId = parentInfo.GetValue(d);
                // this could be a parent node created ahead of time.
                GenericTreeNode parentNode;
                if (!parentNodes.TryGetValue(parentId, out parentNode))
                {
                    // A placeholder has no Data; it receives Data if its own row turns up later.
                    parentNode = new GenericTreeNode() { Id = parentId };
                    parentNodes.Add(parentId, parentNode);
                }                
                                      
                var childId = idInfo.GetValue(d);
                GenericTreeNode childNode;
                // An Id already in the dictionary belongs either to a placeholder, which takes
                // this row's Data, or to a node that already has Data, which means the id is
                // repeated.
                if(parentNodes.TryGetValue(childId, out childNode))
                {
                    if (childNode.Data == null)
                        childNode.Data = d;
                    else
                        throw new ExceptionWithContext("Tree building failed: Node '" + childId.ToString() + "' is not unique.",
                            null, 
                            null, 
                            new object[] { "Input data item", d });
                }
                else 
                {
                    childNode = new GenericTreeNode() { Id = childId, Data = d };
                    parentNodes.Add(childId, childNode);
                }

                parentNode.AddChild(childNode);
            }

            // Create the root and attach the nodes that have no parent.
            var tree = new GenericTreeNode();
            // Nodes without a parent are the tops of separate trees; their order follows the
            // dictionary's enumeration.
            foreach (var c in parentNodes.Values)
            {
                if (c.Parent == null)
                    tree.AddChild(c);
            }

            // With rows (1, parent 0) and (2, parent 1), placeholder 0 is the only top node and is
            // returned directly; several tops stay under a root with no Id, and empty input
            // returns that root as a leaf.
            if (tree.ChildrenCollection != null && tree.ChildrenCollection.Count == 1)            
                return tree.ChildrenCollection[0]; // hide the artificial root from the user.            
            
            return tree;
        }


        /// <summary>
        /// Builds a tree from categorical data.
        /// <para> 
        /// Each node of the tree is represented by a data category 
        /// and its depth that is implicitly defined by the supplied categories' properties. 
        /// There is no artificial root by which information can pathed. If the tree contains only one
        /// node, the tree is that one node. When more than one node found, then the tree's root is not artificial
        /// but real that can be used as a node.
        /// </para>
        /// </summary>
        /// <param name="CategoryPropertyNames"></param>
        /// <param name="dataSource"></param>
        /// <returns></returns>
        public static GenericTreeNode BuildFromCategories(string[] CategoryPropertyNames, IEnumerable dataSource)
        {
            // Each category name becomes one tree level, in the order given.
            int categoryCount = CategoryPropertyNames.Length;
            GenericPropertyInfo[] propsInfo = new GenericPropertyInfo[categoryCount];
            for (int i = 0; i < categoryCount; i++)
            {
                propsInfo[i] = new GenericPropertyInfo(CategoryPropertyNames[i]);
            }

            // parentValues are keys to find child nodes
            object[] parentValues = new object[categoryCount];

            // create an artificial root
            var root = new GenericTreeNode();

            // parentValues is reused and overwritten for every item.
            foreach (var d in dataSource)
            {
                // get categories
                for (int i = 0; i < categoryCount; i++)
                {
                    parentValues[i] = propsInfo[i].GetValue(d);
                }

                // The returned root has no Id and no Data; its children are the distinct values of
                // the first category.
                GenericTreeNode node = root;

                // append or search corresponding node for each category and their child node                
                for (int i = 0; i < categoryCount; i++)
                {
                    GenericTreeNode nodeFound = null;
                    
                    if (!node.IsLeaf) // search the existing children first
                    {
                        // The children are searched linearly for every item and level; a new node
                        // is added only when none matches, so Ids never repeat among siblings.
                        foreach (var child in node.Children)
                        {
                            // Object.Equals puts items with a null category value in their own
                            // group whose node Id is null.
                            if (Object.Equals(parentValues[i], child.Id))
                            {
                                nodeFound = child;
                            }
                        }
                    }

                    if (nodeFound == null)
                    {
                        nodeFound = new GenericTreeNode() { Id = parentValues[i] };
                        node.AddChild(nodeFound);
                    }

                    node = nodeFound;                    
                }

                // add the leaf node where its data belongs
                node.AddChild(new GenericTreeNode() { Data = d } );                               
            }

            return root;
        }

    }
}
