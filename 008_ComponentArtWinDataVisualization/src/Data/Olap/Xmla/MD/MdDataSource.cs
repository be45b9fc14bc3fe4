/*
 * Connects the multidimensional data source to an OLAP server over XML for Analysis. Discover
 * requests list schema objects, and an execute request fetches cell data for the configured axes.
 * Each Get...Async method sends a Discover request with the configured catalog and cube as
 * restrictions. Its completion handler turns the returned rowsets into model objects and raises
 * the matching completed event. Changes to Uri, CatalogName or CubeName, or the end of
 * initialization, queue a cube reload on the dispatcher. A finished load queues a query, and the
 * query result feeds LoadDataSet. LoadDataSet maps the result onto Axes and keeps a reader that
 * later answers GetCellData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client;
using ComponentArt.Win.DataVisualization.Data.MD;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD
{
    /// <summary>
    /// Every discover method follows one pattern. It makes a fresh XmlaClient for the current Uri,
    /// attaches a private completion handler and starts the request. The caller's userState is
    /// carried through to the completed event. Cancelled is checked before Error, and in both cases
    /// the event carries a null list.
    /// </summary>
    public class MdDataSource : ComponentArt.Win.DataVisualization.Data.MD.MdDataSource
    {
        /// <summary>
        /// Null until a query result has been loaded, and reset to null whenever the cube is
        /// reloaded; GetCellData depends on it.
        /// </summary>
        MdDataSetReader reader;
        /// <summary>
        /// Coalesces cube reloads: set when a RefreshCube is posted to the dispatcher and cleared
        /// when it runs, so several property changes made in one turn cause a single reload.
        /// </summary>
        bool isRefreshCubeQueued = false;
        /// <summary>
        /// Same coalescing for query execution, so repeated refresh requests before the dispatcher
        /// runs lead to one ExecuteQuery.
        /// </summary>
        bool isExecuteQueryQueued = false;
        /// <summary>
        /// The cube context whose load is awaited; completions from any other context are ignored.
        /// </summary>
        XmlaCubeContext currentCubeContext;

        public MdDataSource()
        {
        }

        /// <summary>
        /// Returns null before any data has been loaded or when the reader has no cell for the
        /// given ordinals; otherwise it converts the reader's text value to a double and keeps the
        /// server's formatted text.
        /// </summary>
        public override ComponentArt.Win.DataVisualization.Data.MD.Cell GetCellData(int[] ordinals)
        {
            if (reader == null)
                return null;
            Cell result = reader.GetCellData(ordinals);
            if (result != null)
            {
                double value = 0;
                // TryParse uses the current culture and leaves value at 0 when the text is null or
                // not a number, so a cell whose value is "abc" becomes 0 while its formatted value
                // is still shown unchanged.
                Double.TryParse(result.Value.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
                return new ComponentArt.Win.DataVisualization.Data.MD.Cell(value, result.FormattedValue.Value);
            }
            else
                return null;
        }

        /// <summary>
        /// Lists every catalog on the server; unlike the other discover calls it sends no Catalog
        /// property and no restrictions.
        /// </summary>
        public override void GetCatalogsAsync(object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.DBSCHEMA_CATALOGS;
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverCatalogsRequestCompleted);
            // The request runs asynchronously; the result arrives only through the completion
            // handler, which raises GetCatalogsCompleted.
            method.BeginRequest(client, userState);
        }

        void m_DiscoverCatalogsRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetCatalogsCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetCatalogsCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetCatalogsCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                // The response's ReturnValue is treated as a collection of rowsets; foreach casts
                // each item to CatalogRowset, so an item of another type would throw
                // InvalidCastException.
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Catalog> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Catalog>();
                foreach(CatalogRowset catalogRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Catalog catalog = new ComponentArt.Win.DataVisualization.Data.MD.Catalog();
                    catalog.Name = catalogRowset.CatalogName;
                    catalog.Description = catalogRowset.Description;
                    catalog.Roles = catalogRowset.Roles;
                    catalog.DateModified = catalogRowset.DateModified;
                    list.Add(catalog);
                }
                // The list is empty rather than null when the server returns no catalogs.
                ea = new GetCatalogsCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetCatalogsCompleted(ea);
        }

        /// <summary>
        /// The Catalog property selects the catalog the request runs against, and the CATALOG_NAME
        /// and CUBE_NAME restrictions limit the rowset to the configured catalog and cube.
        /// </summary>
        public override void GetCubesAsync(object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_CUBES;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverCubesRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverCubesRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetCubesCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetCubesCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetCubesCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                // Only name and caption are copied from each cube row.
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Cube> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Cube>();
                foreach (CubeRowset cubeRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Cube cube = new ComponentArt.Win.DataVisualization.Data.MD.Cube();
                    cube.Name = cubeRowset.CubeName;
                    cube.Caption = cubeRowset.CubeCaption;
                    list.Add(cube);
                }
                ea = new GetCubesCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetCubesCompleted(ea);
        }

        /// <summary>
        /// Uses the same catalog and cube restrictions as GetCubesAsync, so only dimensions of the
        /// configured cube come back.
        /// </summary>
        public override void GetDimensionsAsync(object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_DIMENSIONS;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverDimensionsRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverDimensionsRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetDimensionsCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetDimensionsCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetDimensionsCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Dimension> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Dimension>();
                // Each row is copied field by field into a new Dimension, including the name of
                // its default hierarchy.
                foreach (DimensionRowset dimensionRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Dimension dimension = new ComponentArt.Win.DataVisualization.Data.MD.Dimension();
                    dimension.Name = dimensionRowset.DimensionName;
                    dimension.Caption = dimensionRowset.DimensionCaption;
                    dimension.UniqueName = dimensionRowset.DimensionUniqueName;
                    dimension.Description = dimensionRowset.Description;
                    dimension.DefaultHierarchy = dimensionRowset.DefaultHierarchy;
                    list.Add(dimension);
                }
                ea = new GetDimensionsCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetDimensionsCompleted(ea);
        }

        /// <summary>
        /// Lists the measure groups of the configured cube; a group's dimensions are fetched
        /// separately with GetMeasureGroupDimensionsAsync.
        /// </summary>
        public override void GetMeasureGroupsAsync(object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_MEASUREGROUPS;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverMeasureGroupsRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverMeasureGroupsRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetMeasureGroupsCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetMeasureGroupsCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetMeasureGroupsCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.MeasureGroup> list = new List<ComponentArt.Win.DataVisualization.Data.MD.MeasureGroup>();
                foreach (MeasureGroupRowset measureGroupRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.MeasureGroup measureGroup = new ComponentArt.Win.DataVisualization.Data.MD.MeasureGroup();
                    measureGroup.Name = measureGroupRowset.MeasureGroupName;
                    measureGroup.Caption = measureGroupRowset.MeasureGroupCaption;
                    measureGroup.Description = measureGroupRowset.Description;
                    list.Add(measureGroup);
                }
                ea = new GetMeasureGroupsCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetMeasureGroupsCompleted(ea);
        }

        /// <summary>
        /// Adds a MEASUREGROUP_NAME restriction taken from measureGroup.Name, so measureGroup must
        /// not be null.
        /// </summary>
        public override void GetMeasureGroupDimensionsAsync(ComponentArt.Win.DataVisualization.Data.MD.MeasureGroup measureGroup, object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_MEASUREGROUP_DIMENSIONS;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "MEASUREGROUP_NAME", Value = measureGroup.Name });
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverMeasureGroupDimensionsRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverMeasureGroupDimensionsRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetMeasureGroupDimensionsCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetMeasureGroupDimensionsCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetMeasureGroupDimensionsCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Dimension> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Dimension>();
                // Each row yields a Dimension that carries only its UniqueName; callers needing
                // captions or hierarchies have to match it against the full dimension list.
                foreach (MeasureGroupDimensionRowset measureGroupDimensionRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Dimension dimension = new ComponentArt.Win.DataVisualization.Data.MD.Dimension();
                    dimension.UniqueName = measureGroupDimensionRowset.DimensionUniqueName;
                    list.Add(dimension);
                }
                ea = new GetMeasureGroupDimensionsCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetMeasureGroupDimensionsCompleted(ea);
        }

        /// <summary>
        /// Lists every measure of the configured cube across all measure groups; no measure group
        /// restriction is sent.
        /// </summary>
        public override void GetMeasuresAsync(object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_MEASURES;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverMeasuresRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverMeasuresRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetMeasuresCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetMeasuresCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetMeasuresCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Measure> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Measure>();
                // Besides names, each measure keeps its expression, units and numeric precision
                // and scale as reported by the server.
                foreach (MeasureRowset measureRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Measure measure = new ComponentArt.Win.DataVisualization.Data.MD.Measure();
                    measure.Name = measureRowset.MeasureName;
                    measure.Caption = measureRowset.MeasureCaption;
                    measure.UniqueName = measureRowset.MeasureUniqeName;
                    measure.Description = measureRowset.Description;
                    measure.Expression = measureRowset.Expression;
                    measure.Units = measureRowset.MeasureUnits;
                    measure.NumericPrecision = measureRowset.NumericPrecision;
                    measure.NumericScale = measureRowset.NumericScale;
                    list.Add(measure);
                }
                ea = new GetMeasuresCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetMeasuresCompleted(ea);
        }

        /// <summary>
        /// With a null dimension no DIMENSION_UNIQUE_NAME restriction is added, so the reply holds
        /// the hierarchies of all dimensions in the cube.
        /// </summary>
        public override void GetHierarchiesAsync(ComponentArt.Win.DataVisualization.Data.MD.Dimension dimension, object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_HIERARCHIES;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            if (dimension != null)
            {
                method.Restrictions.Add(new XmlaMethodParameter() { Name = "DIMENSION_UNIQUE_NAME", Value = dimension.UniqueName });
            }
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverHierarchiesRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverHierarchiesRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetHierarchiesCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetHierarchiesCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetHierarchiesCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Hierarchy> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Hierarchy>();
                foreach (HierarchyRowset hierarchyRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Hierarchy hierarchy = new ComponentArt.Win.DataVisualization.Data.MD.Hierarchy();
                    hierarchy.Name = hierarchyRowset.HierarchyName;
                    hierarchy.Caption = hierarchyRowset.HierarchyCaption;
                    hierarchy.UniqueName = hierarchyRowset.HierarchyUniqueName;
                    hierarchy.Description = hierarchyRowset.Description;
                    hierarchy.DisplayFolder = hierarchyRowset.HierarchyDisplayFolder;
                    hierarchy.DefaultMember = hierarchyRowset.DefaultMember;
                    // The origin is cast by numeric value from the rowset's type to the model's
                    // HierarchyOrigin, so both must use the same numbers for each origin.
                    hierarchy.HierarchyOrigin = (ComponentArt.Win.DataVisualization.Data.MD.HierarchyOrigin)hierarchyRowset.HierarchyOrigin;
                    list.Add(hierarchy);
                }
                ea = new GetHierarchiesCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetHierarchiesCompleted(ea);
        }

        /// <summary>
        /// With a null hierarchy the reply holds the levels of every hierarchy in the cube;
        /// otherwise it is restricted by the hierarchy's unique name.
        /// </summary>
        public override void GetLevelsAsync(ComponentArt.Win.DataVisualization.Data.MD.Hierarchy hierarchy, object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_LEVELS;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            if (hierarchy != null)
            {
                method.Restrictions.Add(new XmlaMethodParameter() { Name = "HIERARCHY_UNIQUE_NAME", Value = hierarchy.UniqueName });
            }
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverLevelsRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverLevelsRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetLevelsCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetLevelsCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetLevelsCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Level> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Level>();
                foreach (LevelRowset levelRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Level level = new ComponentArt.Win.DataVisualization.Data.MD.Level();
                    level.Name = levelRowset.LevelName;
                    level.Caption = levelRowset.LevelCaption;
                    level.UniqueName = levelRowset.LevelUniqueName;
                    level.Description = levelRowset.Description;
                    // LevelNumber is copied as reported by the server, giving each level's
                    // position within its hierarchy.
                    level.LevelNumber = levelRowset.LevelNumber;
                    list.Add(level);
                }
                ea = new GetLevelsCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetLevelsCompleted(ea);
        }

        /// <summary>
        /// With a level the reply is restricted to that level's members; with null it is limited
        /// only by catalog and cube, which can return every member in the cube.
        /// </summary>
        public override void GetMembersAsync(ComponentArt.Win.DataVisualization.Data.MD.Level level, object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_MEMBERS;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            if (level != null)
            {
                method.Restrictions.Add(new XmlaMethodParameter() { Name = "LEVEL_UNIQUE_NAME", Value = level.UniqueName });
            }
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverMembersRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverMembersRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetMembersCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetMembersCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetMembersCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Member> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Member>();
                foreach (MemberRowset memberRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Member member = new ComponentArt.Win.DataVisualization.Data.MD.Member();
                    member.Caption = memberRowset.MemberCaption;
                    member.UniqueName = memberRowset.MemberUniqueName;
                    // HierarchyName receives the hierarchy's unique name, not its plain name.
                    member.HierarchyName = memberRowset.HierarchyUniqueName;
                    member.Description = memberRowset.Description;
                    list.Add(member);
                }
                ea = new GetMembersCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetMembersCompleted(ea);
        }

        /// <summary>
        /// Shares the MDSCHEMA_MEMBERS request and row mapping with GetMembersAsync but raises
        /// GetChildMembersCompleted instead.
        /// </summary>
        public override void GetChildMembersAsync(ComponentArt.Win.DataVisualization.Data.MD.Member member, object userState)
        {
            XmlaClient client = new XmlaClient(Uri);
            XmlaDiscoverMethod method = new XmlaDiscoverMethod();
            method.RequestType = RequestType.MDSCHEMA_MEMBERS;
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
            method.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
            if (member != null)
            {
                method.Restrictions.Add(new XmlaMethodParameter() { Name = "MEMBER_UNIQUE_NAME", Value = member.UniqueName });
                // TREE_OP 1 asks for the children of the restricted member rather than the member
                // itself; with a null member neither restriction is sent, so the reply is
                // unfiltered by member.
                method.Restrictions.Add(new XmlaMethodParameter() { Name = "TREE_OP", Value = 1 });
            }
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverChildMembersRequestCompleted);
            method.BeginRequest(client, userState);
        }

        void m_DiscoverChildMembersRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            GetChildMembersCompletedEventArgs ea;
            if (e.Cancelled)
            {
                ea = new GetChildMembersCompletedEventArgs(null, true, e.UserState, null);
            }
            else if (e.Error != null)
            {
                ea = new GetChildMembersCompletedEventArgs(e.Error, false, e.UserState, null);
            }
            else
            {
                XmlaDiscoverResponse response = e.Result as XmlaDiscoverResponse;
                RowsetCollection rowsetCollection = response.ReturnValue as RowsetCollection;
                List<ComponentArt.Win.DataVisualization.Data.MD.Member> list = new List<ComponentArt.Win.DataVisualization.Data.MD.Member>();
                foreach (MemberRowset memberRowset in rowsetCollection)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Member member = new ComponentArt.Win.DataVisualization.Data.MD.Member();
                    member.Caption = memberRowset.MemberCaption;
                    member.UniqueName = memberRowset.MemberUniqueName;
                    member.HierarchyName = memberRowset.HierarchyUniqueName;
                    member.Description = memberRowset.Description;
                    list.Add(member);
                }
                ea = new GetChildMembersCompletedEventArgs(null, false, e.UserState, list);
            }
            OnGetChildMembersCompleted(ea);
        }

        /// <summary>
        /// A change to any of the three connection settings makes the loaded cube stale, so a
        /// reload is queued; other properties only reach the base handler.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Uri":
                case "CatalogName":
                case "CubeName":
                    // In design mode no server traffic is started.
                    if (!InDesignMode)
                        QueueRefreshCube();
                    break;
            }
            // The base handler runs after the reload is queued; since the reload is only posted to
            // the dispatcher, it still runs after this notification completes.
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Refresh re-runs only the query against the already loaded cube; it does not reload cube
        /// metadata.
        /// </summary>
        protected override void OnRefresh()
        {
            if (!InDesignMode)
                QueueExecuteQuery();
        }

        /// <summary>
        /// The base EndInit runs first, then the first cube load is queued, so settings assigned
        /// during initialization are all in place before RefreshCube reads them.
        /// </summary>
        protected override void EndInit()
        {
            base.EndInit();
            if (!InDesignMode)
                QueueRefreshCube();
        }

        /// <summary>
        /// Posting through Application.Current.Dispatcher runs the reload on the application's
        /// dispatcher thread after the current work finishes; the flag keeps a second post from
        /// being made while one is pending.
        /// </summary>
        void QueueRefreshCube()
        {
            if (!isRefreshCubeQueued)
            {
                isRefreshCubeQueued = true;
                Application.Current.Dispatcher.BeginInvoke((Action)(() => { RefreshCube(); }));
            }
        }

        /// <summary>
        /// Clears the flag first so that a change arriving during the load can queue another
        /// reload. The cube, reader and error are then dropped, and CubeState is set to Changing
        /// before anything can fail.
        /// </summary>
        void RefreshCube()
        {
            isRefreshCubeQueued = false;
            Cube = null;
            reader = null;
            Error = null;
            CubeState = ReadyState.Changing;
            currentCubeContext = null;
            // If any connection setting is missing, nothing is loaded, and CubeState remains
            // Changing with Cube and reader left null.
            if (Uri == null ||
                CatalogName == null ||
                CubeName == null)
                 return;
            // Cube metadata loading is handed to XmlaCubeContext; the result is picked up in
            // cubeContext_LoadCompleted.
            XmlaCubeContext cubeContext = new XmlaCubeContext(Uri, CatalogName, CubeName);
            cubeContext.LoadCompleted += new AsyncCompletedEventHandler(cubeContext_LoadCompleted);
            currentCubeContext = cubeContext;
            cubeContext.LoadAsync();
        }

        /// <summary>
        /// On failure the error is stored, CubeState becomes Error and no query is queued. On
        /// success the cube is built from the loaded context, then axis placeholders are resolved,
        /// the query is queued and the state set to Ready.
        /// </summary>
        void cubeContext_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (sender != currentCubeContext)
                return;
            if (e.Error != null)
            {
                Error = e.Error;
                CubeState = ReadyState.Error;
                return;
            }
            // sender is the XmlaCubeContext that raised the event, which is the one created in
            // RefreshCube.
            XmlaCubeBuilder cubeBuilder = new XmlaCubeBuilder(sender as XmlaCubeContext);
            Cube = cubeBuilder.Cube;
            // Must run after Cube is assigned, because FindUniqueMember searches Cube; placeholder
            // hierarchies left on the axes are swapped for the cube's own objects.
            UpdateUniqueMembers();
            QueueExecuteQuery();
            // The query is only queued, so it runs on a later dispatcher turn, after CubeState is
            // already Ready.
            CubeState = ReadyState.Ready;
        }

        /// <summary>
        /// Like QueueRefreshCube, several calls in one dispatcher turn lead to a single
        /// ExecuteQuery.
        /// </summary>
        void QueueExecuteQuery()
        {
            if (!isExecuteQueryQueued)
            {
                isExecuteQueryQueued = true;
                Application.Current.Dispatcher.BeginInvoke((Action)(() => { ExecuteQuery(); }));
            }
        }

        /// <summary>
        /// Clears the pending flag and any earlier error and marks DataState as Changing while the
        /// request is in flight. The command text comes from XmlaQueryBuilder using this data
        /// source's current state.
        /// </summary>
        void ExecuteQuery()
        {
            isExecuteQueryQueued = false;
            Error = null;
            DataState = ReadyState.Changing;
            XmlaClient client = new XmlaClient(Uri);
            XmlaExecuteMethod method = new XmlaExecuteMethod();
            method.Command = XmlaQueryBuilder.ConstructQuery(this);
            method.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
            method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_ExecuteQueryRequestCompleted);
            // No userState is passed here, since completion is handled only by
            // m_ExecuteQueryRequestCompleted.
            method.BeginRequest(client);
        }

        /// <summary>
        /// On error the data state becomes Error and the previous reader stays as it was. Otherwise
        /// the returned data set is loaded and DataState set to Ready afterwards, so listeners see
        /// Ready only once axes and reader are in place.
        /// </summary>
        void m_ExecuteQueryRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Error = e.Error;
                DataState = ReadyState.Error;
                return;
            }
            XmlaExecuteResponse response = e.Result as XmlaExecuteResponse;
            LoadDataSet(response.ReturnValue);
            DataState = ReadyState.Ready;
        }

        /// <summary>
        /// Replaces the reader and rebuilds Axes from a query result. Existing Axis objects and
        /// hierarchy slots are reused by position, and new ones are appended only when the result
        /// has more.
        /// </summary>
        public void LoadDataSet(MdDataSet mdDataSet)
        {
            // Paired with EndSuppressRefresh in the finally block, so the pair stays balanced even
            // if mapping an axis throws.
            SuppressRefresh();
            try
            {
                reader = new MdDataSetReader(mdDataSet);
                // The last axis of the data set is not mapped: with three data set axes, only
                // indices 0 and 1 are copied into Axes. AxesInfo is indexed in parallel with Axes,
                // so the two are assumed to have matching order.
                for (int i = 0; i < mdDataSet.Axes.Count - 1; i++)
                {
                    ComponentArt.Win.DataVisualization.Data.MD.Axis axis;
                    // Axes beyond those already configured are created and appended, so Axes grows
                    // to at least the number of mapped data set axes but never shrinks here.
                    if (i < Axes.Count)
                        axis = Axes[i];
                    else
                    {
                        axis = new ComponentArt.Win.DataVisualization.Data.MD.Axis();
                        Axes.Add(axis);
                    }
                    int j = 0;
                    // j counts the hierarchies written to this axis, and the loop after this one
                    // uses it to trim leftovers.
                    foreach (HierarchyInfo hierarchyInfo in mdDataSet.OlapInfo.AxesInfo[i].Hierarchies)
                    {
                        ComponentArt.Win.DataVisualization.Data.MD.IUniqueMember uniqueMember = FindUniqueMember(hierarchyInfo.Name);
                        // When the cube has no object with this unique name, a Hierarchy
                        // placeholder is made whose Caption equals its UniqueName.
                        // UpdateUniqueMembers later recognizes placeholders by that equality.
                        if (uniqueMember == null)
                        {
                            uniqueMember = new ComponentArt.Win.DataVisualization.Data.MD.Hierarchy()
                            {
                                Caption = hierarchyInfo.Name,
                                UniqueName = hierarchyInfo.Name
                            };
                        }
                        // Existing slots are overwritten in place and extra ones appended.
                        if (j < axis.AxisHierarchies.Count)
                            axis.AxisHierarchies[j] = uniqueMember;
                        else
                            axis.AxisHierarchies.Add(uniqueMember);
                        j++;
                    }
                    // Removes slots left from an earlier layout. For example, an axis that held
                    // three hierarchies and now receives two keeps slots 0 and 1 and loses slot 2.
                    while (j < axis.AxisHierarchies.Count)
                        axis.AxisHierarchies.RemoveAt(j);
                    // Only axes of the unqualified Axis type have their Expression cleared; other
                    // axis types are left as they are.
                    if (axis is Axis)
                        (axis as Axis).Expression = null;
                    // The member tree for axis i is read from the new reader, so it always matches
                    // the cell data served by GetCellData.
                    axis.Members = reader.GetMemberTree(i);
                }
            }
            finally
            {
                EndSuppressRefresh();
            }
        }

        /// <summary>
        /// After the base class invalidates the axes, any Expression held by an axis of the
        /// unqualified Axis type is cleared as well.
        /// </summary>
        protected override void InvalidateAxes()
        {
            base.InvalidateAxes();
            foreach (ComponentArt.Win.DataVisualization.Data.MD.Axis axis in Axes)
            {
                if (axis is Axis)
                    (axis as Axis).Expression = null;
            }
        }

        /// <summary>
        /// Searches the loaded cube depth first for an object with the given unique name and
        /// returns the first match. It checks each dimension, then either its measures or its
        /// hierarchies, levels and members in order. Returns null when no cube is loaded or nothing
        /// matches.
        /// </summary>
        ComponentArt.Win.DataVisualization.Data.MD.IUniqueMember FindUniqueMember(string uniqueName)
        {
            if (Cube != null)
            {
                foreach (ComponentArt.Win.DataVisualization.Data.MD.DimensionBase dimensionBase in Cube.Dimensions)
                {
                    // A dimension is checked by its own unique name before any of its contents, so
                    // it wins over a child that shares the name.
                    if (dimensionBase.UniqueName == uniqueName)
                        return dimensionBase;
                    // Measure dimensions are searched through measure groups and measures; every
                    // other dimension is searched as a Dimension through hierarchies, levels and
                    // members.
                    if (dimensionBase is ComponentArt.Win.DataVisualization.Data.MD.MeasureDimension)
                    {
                        ComponentArt.Win.DataVisualization.Data.MD.MeasureDimension measureDimension = dimensionBase as ComponentArt.Win.DataVisualization.Data.MD.MeasureDimension;
                        foreach (ComponentArt.Win.DataVisualization.Data.MD.MeasureGroup measureGroup in measureDimension.MeasureGroups)
                        {
                            foreach (ComponentArt.Win.DataVisualization.Data.MD.Measure measure in measureGroup.Measures)
                            {
                                if (measure.UniqueName == uniqueName)
                                    return measure;
                            }
                        }
                    }
                    else
                    {
                        ComponentArt.Win.DataVisualization.Data.MD.Dimension dimension = dimensionBase as ComponentArt.Win.DataVisualization.Data.MD.Dimension;
                        foreach (ComponentArt.Win.DataVisualization.Data.MD.Hierarchy hierarchy in dimension.Hierarchies)
                        {
                            if (hierarchy.UniqueName == uniqueName)
                                return hierarchy;
                            // Members are searched only as far as each level's Members collection
                            // is filled in the cube model.
                            foreach (ComponentArt.Win.DataVisualization.Data.MD.Level level in hierarchy.Levels)
                            {
                                if (level.UniqueName == uniqueName)
                                    return level;
                                foreach (ComponentArt.Win.DataVisualization.Data.MD.Member member in level.Members)
                                {
                                    if (member.UniqueName == uniqueName)
                                        return member;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Swaps each axis hierarchy whose Caption equals its UniqueName, the mark of a placeholder
        /// made in LoadDataSet, for the result of FindUniqueMember on that name. Entries with
        /// differing caption and unique name are kept as they are.
        /// </summary>
        void UpdateUniqueMembers()
        {
            foreach (ComponentArt.Win.DataVisualization.Data.MD.Axis axis in Axes)
            {
                for (int i = 0; i < axis.AxisHierarchies.Count; i++)
                {
                    if (axis.AxisHierarchies[i].Caption == axis.AxisHierarchies[i].UniqueName)
                    {
                        ComponentArt.Win.DataVisualization.Data.MD.IUniqueMember found = FindUniqueMember(axis.AxisHierarchies[i].UniqueName);
                        if (found != null)
                            axis.AxisHierarchies[i] = found;
                    }
                }
            }
        }
    }
}
