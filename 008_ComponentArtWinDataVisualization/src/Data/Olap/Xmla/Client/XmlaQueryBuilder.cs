/*
 * Builds one MDX query string from a data source's axes, filters, measures and cube name by
 * appending clauses to a single StringBuilder in the order the query text needs them. Member
 * filters on hierarchies that are on no axis become calculated members in a leading WITH section
 * and are then sliced on in WHERE. Filters on axis hierarchies are carried into the axis sets
 * instead. Each axis turns its member-node tree into a map from axis position to per-depth member
 * sets, rendered as HIERARCHIZE and DRILLDOWNMEMBER sets joined by CROSSJOIN. Measures go on the
 * axis that holds the measure dimension, or into WHERE otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
    using ComponentArt.Win.DataVisualization.Data.MD;

    /// <summary>
    /// Class for generating MD queries for data sources
    /// </summary>
    public class XmlaQueryBuilder
    {
        /// <summary>
        /// Generates a query for the specified data source
        /// </summary>
        /// <param name="mdDataSource">The data source</param>
        /// <returns>Query string for the data source</returns>
        public static string ConstructQuery(MdDataSource mdDataSource)
        {
            // Any WITH section is written into this builder before SELECT, so every later clause
            // appends after it.
            StringBuilder query = new StringBuilder();
            // Collects the names of the calculated filter members created in WITH; the WHERE
            // clause later slices on them.
            List<string> filterSets = new List<string>();
            // Starts empty so that, without filters, the axis code finds no keys and adds no
            // INTERSECT or EXCEPT parts.
            HierarchyFilterSet hierarchyFilters = new HierarchyFilterSet();

            // Built before the filters are split, because whether a filter's hierarchy is on an
            // axis decides if it goes into the axis set or into WITH and WHERE.
            AxisHierarchySet axisHierarchySet = CreateAxisHierarchySet(mdDataSource.Axes);
            if (mdDataSource.Filters.Count > 0)
            {
                hierarchyFilters = CreateHierarchyFilterSet(mdDataSource.Filters, axisHierarchySet);
                ConstructFilterSets(query, mdDataSource.Filters, filterSets, hierarchyFilters);
            }

            // Null when there is no cube or the cube has no measure dimension; measures can then
            // only go into WHERE.
            string measureDimensionUniqueName = GetMeasureDimensionUniqueName(mdDataSource.Cube);
            bool areMeasuresOnAxis = measureDimensionUniqueName != null && axisHierarchySet.Contains(measureDimensionUniqueName);
            MeasureCollection measuresColl = mdDataSource.Measures;

            // Measures are passed to exactly one place: to the axis that carries the measure
            // dimension here, or to WHERE through the null test on the WHERE call, so they never
            // appear twice.
            if (areMeasuresOnAxis)
            {
                ConstructSelectClause(query, mdDataSource.Axes, measuresColl, measureDimensionUniqueName, hierarchyFilters);
            }
            else
            {
                ConstructSelectClause(query, mdDataSource.Axes, null, null, hierarchyFilters);
            }


            ConstructFromClause(query, mdDataSource.CubeName);
            ConstructWhereClause(query, filterSets, areMeasuresOnAxis ? null : measuresColl);

            return query.ToString();
        }

        private static void ConstructSelectClause(StringBuilder query, AxisCollection axes, MeasureCollection measures, string measureDimension, HierarchyFilterSet hierarchyFilters)
        {
            // No space is needed before SELECT because the WITH text, when present, ends with a
            // space.
            query.Append("SELECT ");
            for (int i = 0; i < axes.Count; i++)
            {
                if (i > 0)
                {
                    query.Append(", ");
                }
                // The loop index becomes the axis number written after ON, so axes are numbered in
                // collection order from 0.
                ConstructAxis(query, i, axes[i], measures, measureDimension, hierarchyFilters);
            }
        }

        private static void ConstructFromClause(StringBuilder query, string cubeName)
        {
            // The leading space separates FROM from the ON ordinal of the last axis; for a cube
            // named Sales this appends " FROM [Sales]".
            query.Append(" FROM [");
            query.Append(cubeName);
            query.Append("]");
        }

        private static void ConstructWhereClause(StringBuilder query, List<string> filterSets, MeasureCollection measures)
        {
            // Measures reach this method only when none are on an axis, and a null or empty
            // collection counts as none.
            bool hasMeasures = measures != null && measures.Count > 0;

            if (filterSets.Count == 0 && !hasMeasures) //Don't need where clause
            {
                return;
            }

            query.Append(" WHERE ");
            // More than one set has to be combined with CROSSJOIN: two filter members plus
            // measures give 3 > 1 and " WHERE CROSSJOIN( F0, F1, { M1, M2 } )", while a single
            // filter member alone gives " WHERE F0".
            bool useCrossJoin = filterSets.Count + (hasMeasures ? 1 : 0) > 1;

            if (useCrossJoin)
            {
                query.Append("CROSSJOIN( ");
            }

            bool isFirstFilter = true;
            foreach (string filterSet in filterSets)
            {
                if (!isFirstFilter)
                {
                    query.Append(", ");
                }

                isFirstFilter = false;

                query.Append(filterSet);
            }

            if (hasMeasures)
            {
                // isFirstFilter is still true only when no filter member was written, so no
                // separator goes before the measure set.
                if (!isFirstFilter)
                {
                    query.Append(", ");
                }

                query.Append("{ ");
                bool isFirstMeasure = true;
                foreach (Measure measure in measures)
                {
                    if (!isFirstMeasure)
                    {
                        query.Append(", ");
                    }

                    isFirstMeasure = false;
                    query.Append(measure.UniqueName);
                }

                query.Append(" }");
            }

            if (useCrossJoin)
            {
                query.Append(" )");
            }
        }

        /// <summary>
        /// Returns set of filters using unique filter names as keys which are part of the axis configuration
        /// </summary>
        /// <param name="filters">Filters on the data source</param>
        /// <param name="axisHierarchies">Set of axis hierarchies</param>
        /// <returns>Set of MemberFilters</returns>
        private static HierarchyFilterSet CreateHierarchyFilterSet(FilterCollection filters, AxisHierarchySet axisHierarchies)
        {
            // Keeps only member filters whose hierarchy is on some axis; Dictionary.Add throws
            // ArgumentException if two such filters share a hierarchy unique name.
            HierarchyFilterSet hierarchyFilterSet = new HierarchyFilterSet();

            foreach (Filter filter in filters)
            {
                if (filter is MemberFilter)
                {
                    MemberFilter memberFilter = filter as MemberFilter;

                    if (axisHierarchies.Contains(memberFilter.Hierarchy.UniqueName))
                    {
                        hierarchyFilterSet.Add(memberFilter.Hierarchy.UniqueName, memberFilter);
                    }
                }
            }

            return hierarchyFilterSet;
        }

        private static AxisHierarchySet CreateAxisHierarchySet(AxisCollection axes)
        {
            // Gathers every hierarchy unique name from all axes, and the set drops repeats, so a
            // hierarchy on two axes is listed once.
            AxisHierarchySet axisHierarchySet = new AxisHierarchySet();

            foreach (Axis axis in axes)
            {
                foreach (IUniqueMember uniqueMember in axis.AxisHierarchies)
                {
                    axisHierarchySet.Add(uniqueMember.UniqueName);
                }
            }

            return axisHierarchySet;
        }

        /// <summary>
        /// Writes one calculated member for each filter on an off-axis hierarchy that has at least
        /// one Inclusive (checked) item, and records each member's name for WHERE, which slices on
        /// the included members. For a filter on [Region].[Country] with Inclusive items A and B
        /// (its Exclusive items being left out), the first output is "WITH MEMBER
        /// [Region].[Country].[FilterSet0] AS AGGREGATE( { A, B } ) ", and the next such filter
        /// adds only "MEMBER ...[FilterSet1] ...".
        /// </summary>
        private static void ConstructFilterSets(StringBuilder query, FilterCollection filters, List<string> filterSets, HierarchyFilterSet hierarchyFilters)
        {
            // Shared across all filters, so WITH is written once, before the first member only.
            bool isFilterSetListEmpty = true;
            // Counts across all filters, which keeps the FilterSet suffixes unique within one
            // query even when two filters use the same hierarchy.
            int filterSetCount = 0;
            foreach (Filter filter in filters)
            {
                if (filter is MemberFilter)
                {
                    MemberFilter memberFilter = filter as MemberFilter;

                    // Filters on axis hierarchies are left to the axis code, and a filter with no
                    // items produces nothing.
                    if (!hierarchyFilters.ContainsKey(memberFilter.Hierarchy.UniqueName) && memberFilter.Items.Count != 0)
                    {
                        bool isFirstFilterSetItem = true;
                        //Generate filter set
                        foreach (MemberFilterItem memberFilterItem in memberFilter.Items)
                        {
                            // Items of other filter types are skipped; if a filter has no
                            // Inclusive item, no MEMBER is opened and nothing is written for it.
                            if (memberFilterItem.FilterType == MemberFilterType.Inclusive)
                            {
                                if (isFilterSetListEmpty)
                                {
                                    isFilterSetListEmpty = false;
                                    query.Append("WITH ");
                                }

                                // The first Inclusive item of a filter opens its MEMBER
                                // definition; later items only add a separator.
                                if (isFirstFilterSetItem)
                                {
                                    isFirstFilterSetItem = false;

                                    query.Append("MEMBER ");
                                    string filterSetName = string.Format("{0}.[FilterSet{1}]", memberFilter.Hierarchy.UniqueName, filterSetCount++);
                                    filterSets.Add(filterSetName);
                                    query.Append(filterSetName);
                                    query.Append(" AS AGGREGATE( { ");
                                }
                                else
                                {
                                    query.Append(", ");
                                }

                                query.Append(memberFilterItem.Member.UniqueName);
                            }
                        }

                        // Closes the AGGREGATE only if a member was opened; the trailing space
                        // separates it from the next MEMBER or from SELECT.
                        if (!isFirstFilterSetItem)
                        {
                            query.Append(" } ) ");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the axis set in NON EMPTY, requests the two dimension properties and ends with ON
        /// and the axis ordinal, for example "NON EMPTY { ... } DIMENSION PROPERTIES
        /// CHILDREN_CARDINALITY, PARENT_UNIQUE_NAME ON 0".
        /// </summary>
        private static void ConstructAxis(StringBuilder query, int axisOrdinal, Axis axis, MeasureCollection measures, string measuresUniqueName, HierarchyFilterSet hierarchyFilters)
        {
            query.Append("NON EMPTY { ");
            // The raw expression is used only for an axis of the Xmla.MD subtype that has no
            // members, no hierarchies and a non-null Expression, and it is inserted unchanged.
            if (axis.Members.Count == 0 && axis.AxisHierarchies.Count == 0 && axis is ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD.Axis && (axis as ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD.Axis).Expression != null)
            {
                //raw axis expression
                query.Append((axis as ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD.Axis).Expression);
            }
            else
            {
                MemberNodeCollection memberNodes = axis.Members;
                // Found before the tree walk so that the walk can leave out a collapsed trigger
                // node's descendants.
                MemberNode triggerNode = GetTriggerNode(memberNodes);
                DimensionOrderSet dimensionOrderSet = CreateDimensionOrderSet(axis);
                // Builds the map from axis position to per-depth member names that the overload
                // below renders.
                DimensionSet dimensionSet = CreateDimensionSet(memberNodes, triggerNode, dimensionOrderSet);

                ConstructAxis(query, axisOrdinal, dimensionSet, measures, measuresUniqueName, hierarchyFilters);
            }

            query.Append(" } DIMENSION PROPERTIES CHILDREN_CARDINALITY, PARENT_UNIQUE_NAME ON ");
            query.Append(axisOrdinal.ToString());
        }

        /// <summary>
        /// Maps each axis hierarchy's unique name to its position on the axis; if a name appears
        /// twice, the later position overwrites the earlier one.
        /// </summary>
        private static DimensionOrderSet CreateDimensionOrderSet(Axis axis)
        {
            DimensionOrderSet dimensionOrderSet = new DimensionOrderSet();

            for (int i = 0; i < axis.AxisHierarchies.Count; i++)
            {
                dimensionOrderSet[axis.AxisHierarchies[i].UniqueName] = i;
            }

            return dimensionOrderSet;
        }

        /// <summary>
        /// Renders one set per axis position and joins the sets with CROSSJOIN when there is more
        /// than one, for example "CROSSJOIN( HIERARCHIZE( ... ), { M1, M2 } )".
        /// </summary>
        private static void ConstructAxis(StringBuilder query, int axisOrdinal, DimensionSet dimensionSet, MeasureCollection measures, string measuresUniqueName, HierarchyFilterSet hierarchyFilters)
        {
            bool useCrossJoin = dimensionSet.Keys.Count > 1;

            if (useCrossJoin)
            {
                query.Append("CROSSJOIN( ");
            }

            bool isFirstDimension = true;
            int dimensionCounter = -1;
            // Visits positions 0, 1, 2 and so on and stops at the first position with no entry, so
            // positions have to run without gaps from 0.
            while (dimensionSet.ContainsKey(++dimensionCounter))
            {
                if (!isFirstDimension)
                {
                    query.Append(", ");
                }

                HierarchySet hierarchySet = dimensionSet[dimensionCounter];

                // Measures are non-null here only for the axis call made when the measure
                // dimension is on an axis.
                if (measures != null && measures.Count > 0)
                {
                    bool isMeasureHierarchy = false;

                    // Only the first depth-0 name is checked; if it begins with the measure
                    // dimension's unique name, the whole hierarchy is replaced by the data
                    // source's measure list.
                    foreach (string memberUniqueName in hierarchySet[0])
                    {
                        if (!memberUniqueName.StartsWith(measuresUniqueName))
                        {
                            break;
                        }

                        query.Append("{ ");

                        //Construct measure member list
                        bool isFirstMemberInMeasureList = true;
                        foreach (Measure measure in measures)
                        {
                            if (!isFirstMemberInMeasureList)
                            {
                                query.Append(", ");
                            }

                            isFirstMemberInMeasureList = false;
                            query.Append(measure.UniqueName);
                        }
                        query.Append(" }");
                        isMeasureHierarchy = true;
                        break;
                    }

                    if (isMeasureHierarchy)
                    {
                        isFirstDimension = false;
                        // Skips the HIERARCHIZE rendering for the measure hierarchy.
                        continue;
                    }
                }

                // POST, appended at the end, orders descendants before their ancestors.
                query.Append("HIERARCHIZE( ");

                // Filters on this axis's hierarchies are applied here: their Exclusive members are
                // found through the first depth-0 name and removed from the set further down.
                List<string> excludedSets = new List<string>();
                foreach(string memberUniqueName in hierarchySet[0])
                {
                    foreach(string hierarchyUniqueName in hierarchyFilters.Keys)
                    {
                        // A filter applies when the member's unique name begins with the filter's
                        // hierarchy unique name.
                        if (memberUniqueName.StartsWith(hierarchyUniqueName))
                        {
                            MemberFilter filter = hierarchyFilters[hierarchyUniqueName];
                            foreach (MemberFilterItem filterItem in filter.Items)
                            {
                                if (filterItem.FilterType == MemberFilterType.Exclusive)
                                {
                                    excludedSets.Add(filterItem.Member.UniqueName);
                                }
                            }

                            // The INTERSECT opened here is closed by the last parenthesis of the
                            // VISUALTOTALS part below.
                            if (excludedSets.Count > 0)
                            {
                                query.Append("INTERSECT( ");
                            }
                        }
                    }
                    // Only the first depth-0 name is examined.
                    break;
                }

                string rootMemberUniqueName = null;
                bool isDrilldown = hierarchySet.IsDrilldown;
                // The first depth-0 name becomes the root for DRILLDOWNMEMBER and for DESCENDANTS
                // in the exclusion part, whether or not drill-down is used.
                foreach(string memberUniqueName in hierarchySet[0])
                {
                    rootMemberUniqueName = memberUniqueName;
                    if (!isDrilldown)
                    {
                        break;
                    }

                    // DRILLDOWNMEMBER with RECURSIVE expands the root and then every resulting
                    // member that also appears in the list below, so that list names the members
                    // whose children should show.
                    query.Append("DRILLDOWNMEMBER( { ");
                    query.Append(memberUniqueName);
                    query.Append(" }, ");
                    break;
                }

                query.Append("{ ");
                bool isFirstTuple = true;
                
                // All depths are flattened into one comma-separated list, for example "{ R, C1, C2
                // }".
                foreach (int hierarchyCounter in hierarchySet.Keys)
                {
                    MemberSet memberTuple = hierarchySet[hierarchyCounter];
                    foreach (var memberUniqueName in memberTuple)
                    {
                        if (!isFirstTuple)
                        {
                            query.Append(", ");
                        }
                        query.Append(memberUniqueName);
                        isFirstTuple = false;
                    }
                }
                query.Append(" }");

                if (isDrilldown)
                {
                    query.Append(", RECURSIVE )");
                }

                // With excluded members X and Y and root R this appends ", VISUALTOTALS( EXCEPT(
                // DESCENDANTS( R,, SELF_AND_AFTER), { DESCENDANTS( X,, SELF_AND_AFTER),
                // DESCENDANTS( Y,, SELF_AND_AFTER) } ) ) )". Only members outside the excluded
                // subtrees are kept, and parent totals reflect only what remains.
                if (excludedSets.Count > 0)
                {
                    bool isFirstExcludedSet = true;
                    foreach (string excludedMember in excludedSets)
                    {
                        if (isFirstExcludedSet)
                        {
                            isFirstExcludedSet = false;
                            query.Append(", VISUALTOTALS( EXCEPT( DESCENDANTS( ");
                            query.Append(rootMemberUniqueName);
                            query.Append(",, SELF_AND_AFTER), { ");
                        }
                        else
                        {
                            query.Append(", ");
                        }

                        query.Append("DESCENDANTS( ");
                        query.Append(excludedMember);
                        query.Append(",, SELF_AND_AFTER)");
                    }

                    query.Append(" } ) ) )");
                }

                // Closes the HIERARCHIZE opened above.
                query.Append(", POST )");

                isFirstDimension = false;
            }

            if (useCrossJoin)
            {
                query.Append(" )");
            }
        }

        /// <summary>
        /// Fills positions from the member-node tree, then adds a set for each axis hierarchy that
        /// got no members. That set holds just the hierarchy unique name and has no drill-down, so
        /// every axis hierarchy is present in the result.
        /// </summary>
        private static DimensionSet CreateDimensionSet(MemberNodeCollection memberNodes, MemberNode triggerNode, DimensionOrderSet dimensionOrderSet)
        {
            DimensionSet dimensionSet = new DimensionSet();
            // The walk starts at dimension ordinal 0 and depth 0.
            CreateDimensionSet(memberNodes, triggerNode, dimensionOrderSet, dimensionSet, 0, 0);

            foreach (string uniqueName in dimensionOrderSet.Keys)
            {
                if (!dimensionSet.ContainsKey(dimensionOrderSet[uniqueName]))
                {
                    MemberSet memberTuple = new MemberSet();
                    memberTuple.Add(uniqueName);

                    HierarchySet hierarchySet = new HierarchySet();
                    hierarchySet.Add(0, memberTuple);

                    hierarchySet.IsDrilldown = false;

                    dimensionSet[dimensionOrderSet[uniqueName]] = hierarchySet;
                }
            }

            return dimensionSet;
        }

        /// <summary>
        /// Walks the node tree depth-first for one dimension ordinal at a time, and the depth in
        /// the tree is used as the hierarchyOrdinal key of the member sets.
        /// </summary>
        private static void CreateDimensionSet(MemberNodeCollection memberNodes, MemberNode triggerNode, DimensionOrderSet dimensionOrderSet, DimensionSet dimensionSet, int dimensionOrdinal, int hierarchyOrdinal)
        {
            foreach (MemberNode memberNode in memberNodes)
            {
                // Nodes of a lower dimension ordinal are skipped; each node of a higher ordinal
                // restarts the scan of the same collection one ordinal up.
                if (memberNode.DimensionOrdinal == dimensionOrdinal)
                {
                    int orderedDimensionOrdinal = dimensionOrdinal;
                    bool isTriggerNode = false;

                    string hierarchyUniqueName = memberNode.Member.HierarchyName;
                    // Nodes whose hierarchy is not on the axis add nothing, but their children are
                    // still visited.
                    if (dimensionOrderSet.ContainsKey(hierarchyUniqueName))
                    {
                        // The member's axis position, not the node's own dimension ordinal,
                        // decides where its members go.
                        orderedDimensionOrdinal = dimensionOrderSet[hierarchyUniqueName];

                        if (!dimensionSet.ContainsKey(orderedDimensionOrdinal))
                        {
                            dimensionSet[orderedDimensionOrdinal] = new HierarchySet();
                        }

                        HierarchySet hierarchySet = dimensionSet[orderedDimensionOrdinal];

                        if (!hierarchySet.ContainsKey(hierarchyOrdinal))
                        {
                            hierarchySet[hierarchyOrdinal] = new MemberSet();
                        }

                        MemberSet memberTuple = hierarchySet[hierarchyOrdinal];

                        // A node counts as the trigger only while the trigger is not expanded, and
                        // matching is by unique name, so every node with that name counts.
                        isTriggerNode = triggerNode != null && !triggerNode.IsExpanded && memberNode.Member.UniqueName == triggerNode.Member.UniqueName;
                        // Any depth above 0 turns drill-down on. At depth 0 an expanded node turns
                        // it on and the collapsed trigger turns it off again, because the flag is
                        // rewritten on every visit.
                        hierarchySet.IsDrilldown = hierarchyOrdinal > 0 || (hierarchySet.IsDrilldown || memberNode.IsExpanded) && !isTriggerNode;
                        
                        if (!memberTuple.Contains(memberNode.Member.UniqueName))
                        {
                            // Depth-0 members are always listed; deeper ones only if they are
                            // leaves or expanded, and never the collapsed trigger. For root R with
                            // expanded child C1 and collapsed expandable child C2, this lists R at
                            // depth 0 and C1 at depth 1, so the query shows R's and C1's children
                            // but not C2's.
                            if (hierarchyOrdinal == 0 || ((!memberNode.IsExpandable || memberNode.IsExpanded) && !isTriggerNode))
                            {
                                memberTuple.Add(memberNode.Member.UniqueName);
                            }
                        }
                    }

                    // Stopping at the collapsed trigger leaves its descendants out of the query.
                    if (!isTriggerNode)
                    {
                        CreateDimensionSet(memberNode.Children, triggerNode, dimensionOrderSet, dimensionSet, dimensionOrdinal, hierarchyOrdinal + 1);
                    }
                }
                else if (memberNode.DimensionOrdinal > dimensionOrdinal)
                {
                    // Repeat visits caused by several such nodes cannot list a member twice,
                    // because of the Contains check above.
                    CreateDimensionSet(memberNodes, triggerNode, dimensionOrderSet, dimensionSet, dimensionOrdinal + 1, 0);
                }
            }
        }

        /// <summary>
        /// Searches the member node tree for a trigger node
        /// </summary>
        /// <param name="memberNodes">Node collection to search</param>
        /// <returns>The first trigger node found. If no trigger node is found in the tree, returns null.</returns>
        private static MemberNode GetTriggerNode(MemberNodeCollection memberNodes)
        {
            // Searches depth-first in collection order, checking a node before its children and
            // never looking below a trigger node.
            foreach (MemberNode node in memberNodes)
            {
                if (node.IsTrigger)
                {
                    return node;
                }
                else
                {
                    MemberNode triggerNode = GetTriggerNode(node.Children);

                    if (triggerNode != null)
                    {
                        return triggerNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unique names of all hierarchies on any axis.
        /// </summary>
        private class AxisHierarchySet : HashSet<string>
        {
        }

        /// <summary>
        /// Maps a hierarchy unique name to the member filter on it, only for hierarchies placed on
        /// an axis.
        /// </summary>
        private class HierarchyFilterSet : Dictionary<string, MemberFilter>
        {
        }

        /// <summary>
        /// Unique member names at one depth of a hierarchy.
        /// </summary>
        private class MemberSet : HashSet<string>
        {
        }

        /// <summary>
        /// Maps depth to member names for one axis position; IsDrilldown selects the
        /// DRILLDOWNMEMBER rendering.
        /// </summary>
        private class HierarchySet : Dictionary<int, MemberSet>
        {
            public bool IsDrilldown
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Maps an axis position to the hierarchy set rendered there.
        /// </summary>
        private class DimensionSet : Dictionary<int, HierarchySet> //Key: ordinal
        {
        }

        /// <summary>
        /// Returns the first MeasureDimension's unique name, or null if the cube is null or has
        /// none.
        /// </summary>
        private static string GetMeasureDimensionUniqueName(Cube cube)
        {
            if (cube != null)
            {
                foreach (DimensionBase dimension in cube.Dimensions)
                {
                    if (dimension is MeasureDimension)
                    {
                        return (dimension as MeasureDimension).UniqueName;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The value is the index in the axis's hierarchy list and is used as the DimensionSet key.
        /// </summary>
        private class DimensionOrderSet : Dictionary<string, int> //Key: hierarchy unique name
        {
        }
    }
}
