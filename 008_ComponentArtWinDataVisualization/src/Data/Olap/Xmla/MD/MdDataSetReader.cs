/*
 * Answers questions about one MdDataSet: how deep and how long each axis is, which cell sits at a
 * given position, and how an axis's tuples form a tree of members. A position becomes a single
 * cell ordinal by weighting each axis index by the product of the lengths of the axes before it.
 * The cell lookup table and the member trees are built lazily and cached. Assigning DataSet clears
 * both caches so that results from the old set are not returned.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD
{
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// A Multi-Dimensional data set reader.
    /// </summary>
    public class MdDataSetReader
    {
        /// <summary>
        /// Cells keyed by CellOrdinal; this stays null until the first GetCellData call builds it.
        /// </summary>
        private MdDataSet mdDataSet;
        private Dictionary<int, Cell> cellCache;
        private Dictionary<int, MemberNodeCollection> memberTreeCache;

        public MdDataSetReader(MdDataSet mdDataSet)
        {
            this.mdDataSet = mdDataSet;
        }

        /// <summary>
        /// The Multi-Dimensional data set to read.
        /// </summary>
        public MdDataSet DataSet
        {
            get
            {
                return mdDataSet;
            }
            set
            {
                mdDataSet = value;
                Reset();
            }
        }

        private void Reset()
        {
            cellCache = null;
            memberTreeCache = null;
        }

        /// <summary>
        /// Gets the depth of the axis.
        /// </summary>
        public int GetAxisDepth(int axisNum)
        {
            // axisNum indexes both Axes and OlapInfo.AxesInfo, so the two must list the axes in
            // the same order.
            ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Axis axis = mdDataSet.Axes[axisNum];
            Dictionary<string, int> maxOrdinals = new Dictionary<string, int>();
            foreach (HierarchyInfo hierarchy in mdDataSet.OlapInfo.AxesInfo[axisNum].Hierarchies)
            {
                // Starting each hierarchy at -1 means a hierarchy with no members adds 0 to the
                // depth.
                maxOrdinals[hierarchy.Name] = -1;
            }
            int maxLevelNum;
            foreach (ISetType set in axis.Sets)
            {
                if (set is TupleCollection)
                {
                    foreach (Tuple t in set as TupleCollection)
                    {
                        foreach (Member m in t.Members)
                        {
                            // Every member's hierarchy must be listed in the axis info; otherwise
                            // the indexer throws KeyNotFoundException.
                            maxLevelNum = maxOrdinals[m.Hierarchy];
                            maxLevelNum = System.Math.Max(maxLevelNum, System.Convert.ToInt32(m.LevelNumber.Value));
                            maxOrdinals[m.Hierarchy] = maxLevelNum;
                        }
                    }
                }
            }
            // Depth is the sum of (highest level number + 1) over the hierarchies. For example,
            // one hierarchy reaching level 2 and another reaching level 0 give 3 + 1 = 4.
            int depth = 0;
            foreach (string key in maxOrdinals.Keys)
            {
                depth += maxOrdinals[key] + 1;
            }
            return depth;
        }

        /// <summary>
        /// Gets the length of the axis.
        /// </summary>
        public int GetAxisLength(int axisNum)
        {
            // Counts the tuples of the first set only. That set must be a TupleCollection:
            // otherwise the as cast yields null and Count throws.
            return (mdDataSet.Axes[axisNum].Sets.First<ISetType>() as TupleCollection).Count();
        }

        /// <summary>
        /// Gets the ordinal for the cell with the specified row and column.
        /// </summary>
        public int GetCellOrdinal(int rowOrdinal, int colOrdinal)
        {
            // Columns are axis 0 and rows are axis 1, so the column ordinal goes first in the
            // array.
            return GetCellOrdinal(new int[] { colOrdinal, rowOrdinal });
        }

        /// <summary>
        /// Gets the ordinal for the cell with the specified tuple ordinal array.
        /// </summary>
        public int GetCellOrdinal(int[] tupleOrdinals)
        {
            return ToCellOrdinal(tupleOrdinals);
        }

        /// <summary>
        /// Gets the data from the cell with the specified ordinals.
        /// </summary>
        /// <remarks>
        /// Returns null if the cell has missing data.
        /// </remarks>
        public Cell GetCellData(int rowOrdinal, int colOrdinal)
        {
            return GetCellData(GetCellOrdinal(rowOrdinal, colOrdinal));
        }

        /// <summary>
        /// Gets the data from the cell with the specified tuple ordinal array.
        /// </summary>
        /// <remarks>
        /// Returns null if the cell ordinal is out of range or if the cell has missing data.
        /// </remarks>
        public Cell GetCellData(int[] tupleOrdinals)
        {
            return GetCellData(GetCellOrdinal(tupleOrdinals));
        }

        /// <summary>
        /// Gets the data from the cell with the specified cell ordinal.
        /// </summary>
        /// <remarks>
        /// Returns null if the cell ordinal is out of range or if the cell has missing data.
        /// </remarks>
        public Cell GetCellData(int cellOrdinal)
        {
            if (cellCache == null)
            {
                CreateCellCache();
            }
            // A cell absent from CellData gives null whether it lies outside the axes or is empty;
            // the two cases are not told apart.
            if (!cellCache.ContainsKey(cellOrdinal))
            {
                return null; //out of range or missing data in the cell
            }
            return cellCache[cellOrdinal];
        }

        private void CreateCellCache()
        {
            cellCache = new Dictionary<int, Cell>();
            foreach (Cell cell in mdDataSet.CellData)
            {
                // If a CellOrdinal repeats, the last cell seen is kept.
                cellCache[cell.CellOrdinal] = cell;
            }
        }

        /// <summary>
        /// Construct a tree structure of members under the axis.
        /// </summary>
        public MemberNodeCollection GetMemberTree(int axisNum)
        {
            if (memberTreeCache == null)
            {
                memberTreeCache = new Dictionary<int, MemberNodeCollection>();
            }
            // The cached tree instance itself is returned, so any change a caller makes to it
            // shows up in later calls.
            if (memberTreeCache.ContainsKey(axisNum))
            {
                return memberTreeCache[axisNum];
            }
            ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Axis axis = mdDataSet.Axes[axisNum];
            // Only the first TupleCollection is used. If there is none, null is returned and
            // nothing is cached, so later calls scan the sets again.
            foreach (ISetType set in axis.Sets)
            {
                if (set is TupleCollection)
                {
                    MemberNodeCollection memberTree = ConstructMemberTree(set as TupleCollection);
                    memberTreeCache[axisNum] = memberTree;
                    return memberTree;
                }
            }
            return null;
        }

        /// <summary>
        /// Construct a tree structure of members with respect to its hierarchy specified in the TupleCollection.
        /// </summary>
        public MemberNodeCollection ConstructMemberTree(TupleCollection tuples)
        {
            Tuple tuple = null;
            MemberNode rootNode = new MemberNode();
            MemberNode parentNode = null;
            MemberNode childNode = null;
            MemberNode matchedNode = null;
            MemberNode foundNode = null;

            string memberUNameToFind = null;
            string parentUniqueName = null;
            Property parentProperty = null;
            int dimensionOrdinal = 0;

            // Walking from the last tuple to the first while inserting at index 0 keeps siblings
            // in tuple order. For example, with no parent names, (X,q) then (X,p) reuse X and put
            // p before q.
            for (int i = tuples.Count; i-- > 0; )  // loop thru the tuple backward so that order number can be assigned correctly with while creating tree
            {
                tuple = tuples[i];
                parentNode = rootNode;
                dimensionOrdinal = 0;

                // Each member goes one level deeper: the node it ends at becomes the parent for
                // the next member, and every tuple starts again from the root.
                foreach (Member member in tuple.Members)
                {
                    childNode = new MemberNode(member);
                    childNode.DimensionOrdinal = dimensionOrdinal++;

                    memberUNameToFind = member.MemberUniqueName.Value;
                    parentUniqueName = null;
                    parentProperty = member.GetProperty("PARENT_UNIQUE_NAME");
                    if (parentProperty != null)
                    {
                        parentUniqueName = parentProperty.Value;
                    }
                    // When a parent name is given, the parent is searched anywhere beneath the
                    // current node, so a drilled-down member hangs under its parent rather than
                    // beside it.
                    if (parentUniqueName != null)
                    {
                        matchedNode = FindMemberNode(parentNode.Children, parentUniqueName);
                        if (matchedNode != null)
                        {
                            foundNode = FindMemberNode(matchedNode.Children, memberUNameToFind);
                            if (foundNode == null)
                            {
                                matchedNode.Children.Insert(0, childNode);
                                // A node is marked expanded only when it gains a child at the same
                                // tuple position, that is, from the same hierarchy.
                                matchedNode.IsExpanded = matchedNode.IsExpanded || matchedNode.DimensionOrdinal == childNode.DimensionOrdinal;
                                childNode.Parent = matchedNode;
                                parentNode = childNode;
                            }
                            else
                            {
                                parentNode = foundNode;
                            }
                            continue;
                        }
                    }

                    // With no matched parent, the member is searched under the current node and
                    // reused if found, so tuples that share leading members share nodes.
                    foundNode = FindMemberNode(parentNode.Children, memberUNameToFind);
                    if (foundNode != null)
                    {
                        // Member already exists
                        parentNode = foundNode;
                    }
                    else
                    {
                        // Add it
                        parentNode.Children.Insert(0, childNode);
                        parentNode.IsExpanded = parentNode.IsExpanded || parentNode.DimensionOrdinal == childNode.DimensionOrdinal;
                        childNode.Parent = parentNode;
                        parentNode = childNode;
                    }
                }
                // The node created for the tuple's last member gets the tuple's index, so a leaf
                // maps back to its tuple.
                childNode.Ordinal = i;
            }
            return rootNode.Children as MemberNodeCollection;
        }

        private MemberNode FindMemberNode(ComponentArt.Win.DataVisualization.Data.MD.IMemberNodeCollection memberNodes, string memberUniqueName)
        {
            // A depth-first, pre-order search of the whole subtree that returns the first node
            // whose unique name matches.
            foreach (MemberNode node in memberNodes)
            {
                if (node.Member.UniqueName == memberUniqueName)
                {
                    return node;
                }

                MemberNode foundNode = FindMemberNode(node.Children, memberUniqueName);
                if (foundNode != null)
                {
                    return foundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the product of the lengths of axes 0 to i-1, or 1 for axis 0, asking
        /// GetAxisLength again on every call.
        /// </summary>
        private int CalculateBase(int i)
        {
            if (i == 0)
            {
                return 1;
            }
            int n = 1;
            for (int j = 0; j < i; j++)
            {
                n *= GetAxisLength(j);
            }
            return n;
        }

        private int ToCellOrdinal(int[] t)
        {
            // For example, with 4 columns on axis 0, column 3 and row 2 give 3*1 + 2*4 = 11.
            // Indexes are not checked against the axis lengths here.
            int algo = 0;
            for (int i = 0; i < t.Length; i++)
            {
                algo += t[i] * CalculateBase(i);
            }
            return algo;
        }
    }
}
