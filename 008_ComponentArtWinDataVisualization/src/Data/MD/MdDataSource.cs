/*
 * Serves as the base for cube data sources. It holds the connection settings, the axis, filter and
 * measure collections, and two ready states. Subclasses supply the query, the cell lookup and the
 * metadata fetching through abstract members. Every change to the axes, filters or measures goes
 * through Refresh(false), which either runs OnRefresh or only marks a refresh as pending. It does
 * the latter while the source is uninitialized, deferred or suppressed. Property notifications
 * stay silent until EndInit. After that, changing the Uri, catalog or cube clears each axis's
 * cached members and hierarchies.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public abstract class MdDataSource : INotifyPropertyChanged, ISupportInitialize
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected MdDataSource()
        {
            // Design mode is read once, here. While it is set, Refresh never reaches OnRefresh.
            DependencyObject designElement = (Application.Current != null && Application.Current.MainWindow != null)
                ? Application.Current.MainWindow
                : new DependencyObject();
            this.InDesignMode = DesignerProperties.GetIsInDesignMode(designElement);

            // Both states start as Ready, and their setters fire only on a real change, so a
            // subclass that sets Ready first raises no event.
            this.cubeState = ReadyState.Ready;
            this.dataState = ReadyState.Ready;

            // The three collections are created once and have private setters, so these handlers
            // stay attached for the source's whole life. Each handler only requests a non-forced
            // refresh.
            this.Axes = new AxisCollection();
            this.Axes.HierarchyChanged += new EventHandler<HierarchyChangedEventArgs>(Axes_HierarchyChanged);
            this.Axes.CollectionChanged += new NotifyCollectionChangedEventHandler(Axes_CollectionChanged);

            this.Filters = new FilterCollection();
            this.Filters.FilterChanged += new EventHandler(Filters_FilterChanged);
            this.Filters.CollectionChanged += new NotifyCollectionChangedEventHandler(Filters_CollectionChanged);

            this.Measures = new MeasureCollection();
            this.Measures.CollectionChanged += new NotifyCollectionChangedEventHandler(Measures_CollectionChanged);
        }

        #region Database Properties

		public Uri Uri
        {
            get
            {
                return this.uri;
            }
            set
            {
                // Assigning the same Uri again neither clears the axes nor raises PropertyChanged.
                if (!object.Equals(this.uri, value))
                {
                    this.uri = value;
                    // Before EndInit the axes are left alone, so connection values set during
                    // initialization do not clear axis contents.
                    if (this.IsInitialized)
                    {
                        InvalidateAxes();
                    }
                    OnPropertyChanged("Uri");
                }
            }
        }
        Uri uri;

		/// <summary>
		/// Unlike Uri, CatalogName and CubeName, changing Caption never invalidates the axes; it
		/// only notifies.
		/// </summary>
		public string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                if (!object.Equals(this.caption, value))
                {
                    this.caption = value;
                    OnPropertyChanged("Caption");
                }
            }
        }
        private string caption;

		public string CatalogName
        {
            get
            {
                return this.catalogName;
            }
            set
            {
                if (!object.Equals(this.catalogName, value))
                {
                    this.catalogName = value;
                    if (this.IsInitialized)
                    {
                        this.InvalidateAxes();
                    }
                    OnPropertyChanged("CatalogName");
                }
            }
        }
        private string catalogName;

		public string CubeName
        {
            get
            {
                return this.cubeName;
            }
            set
            {
                if (!object.Equals(this.cubeName, value))
                {
                    this.cubeName = value;
                    if (this.IsInitialized)
                    {
                        this.InvalidateAxes();
                    }
                    OnPropertyChanged("CubeName");
                }
            }
        }
        private string cubeName;

        public Cube Cube
        {
            get
            {
                return this.cube;
            }
            // Only subclasses assign the cube; this base class never sets it.
            protected set
            {
                if (!object.Equals(this.cube, value))
                {
                    this.cube = value;
                    OnPropertyChanged("Cube");
                }
            }
        }
        private Cube cube;

        public AxisCollection Axes
        {
            get;
            private set;
        }

        public FilterCollection Filters
        {
            get;
            private set;
        }

        public MeasureCollection Measures
        {
            get;
            private set;
        }

        /// <summary>
        /// False until EndInit runs, and BeginInit sets it back to false. While it is false,
        /// Refresh only records a pending request and OnPropertyChanged(string) raises nothing.
        /// </summary>
        public bool IsInitialized
        {
            get;
            private set;
        }

        #endregion

        #region State

        private ReadyState cubeState;
        private ReadyState dataState;

        public ReadyState CubeState
        {
            get { return cubeState; }
            // Unlike the other property setters, state changes raise CubeStateChanged even before
            // initialization, and they do not go through PropertyChanged.
            protected set
            {
                if (!object.Equals(cubeState, value))
                {
                    cubeState = value;
                    OnCubeStateChanged(new ReadyStateChangedEventArgs(value));
                }
            }
        }

        public event EventHandler<ReadyStateChangedEventArgs> CubeStateChanged;
		protected virtual void OnCubeStateChanged(ReadyStateChangedEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            var eh = CubeStateChanged;
            if (eh != null) eh(this, e);
        }

        public ReadyState DataState
        {
            get { return dataState; }
            protected set
            {
                if (!object.Equals(dataState, value))
                {
                    dataState = value;
                    OnDataStateChanged(new ReadyStateChangedEventArgs(value));
                }
            }
        }

        public event EventHandler<ReadyStateChangedEventArgs> DataStateChanged;
        protected virtual void OnDataStateChanged(ReadyStateChangedEventArgs e)
        {
            var eh = DataStateChanged;
            if (eh != null) eh(this, e);
        }

		/// <summary>
		/// Refresh resets this to null before each query attempt, so an error set by a subclass
		/// belongs to the latest refresh.
		/// </summary>
		public Exception Error
        {
            get
            {
                return this.error;
            }
            protected set
            {
                if (!object.Equals(this.error, value))
                {
                    this.error = value;
                    OnPropertyChanged("Error");
                }
            }
        }
        private Exception error;

        protected bool InDesignMode
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Provides synchronous access to cell data.
        /// </summary>
        /// <param name="rowOrdinal">The index of the row collection from which to obtain the cell value.</param>
        /// <param name="columnOrdinal">The index of the column collection from which to obtain the cell value.</param>
        /// <returns>The value of the given row and column.</returns>
        public virtual Cell GetCellData(int rowOrdinal, int columnOrdinal)
        {
            // Needs at least two axes, with ordinal 0 as the column and ordinal 1 as the row. Any
            // further axes stay at index 0 because a new int array is zero-filled. With fewer than
            // two axes, writing ordinals[1] throws IndexOutOfRangeException.
            int[] ordinals = new int[Axes.Count];
            ordinals.Initialize();
            ordinals[0] = columnOrdinal;
            ordinals[1] = rowOrdinal;
            return GetCellData(ordinals);
        }

        /// <summary>
        /// Provides synchronous access to cell data.
        /// </summary>
        /// <param name="ordinals">
        /// An array of indices to access the cell value, one for each axis.
        /// </param>
        /// <param name="fixedAxis">
        /// Index of the axis whose ordinal varies across the returned cells.
        /// </param>
        /// <returns>A cell array collection of cell values.</returns>
        public virtual Cell[] GetCellData(int[] ordinals, int fixedAxis)
        {
            // Every axis needs an ordinal, including the one that the loop overwrites.
            if (ordinals.Length != Axes.Count)
            {
                throw new InvalidOperationException("Ordinal count does not equal Hierarchy count.");
            }

            // The result holds one cell per position on the given axis, indexed by that position.
            int fixedAxisCount = Axes[fixedAxis].Length;
            Cell[] cells = new Cell[fixedAxisCount];

            // get a copy of the ordinals
            int[] ordinalsCopy = new int[ordinals.Length];
            // Works on a copy so the caller's ordinals array comes back unchanged.
            ordinals.CopyTo(ordinalsCopy, 0);

            // Counts down. For example, ordinals {2, 5}, fixedAxis 0 and an axis length of 3 fill
            // cells[2] from {2,5}, cells[1] from {1,5} and cells[0] from {0,5}. A length of 0
            // returns an empty array without calling the abstract lookup.
            while (fixedAxisCount-- > 0)
            {
                ordinalsCopy[fixedAxis] = fixedAxisCount;
                cells[fixedAxisCount] = GetCellData(ordinalsCopy);
            }

            return cells;
        }

        /// <summary>
        /// Provides access to cell data for the specified coordinates stored in the provider.
        /// </summary>
        /// <param name="ordinals">
        /// An array of indices to access the cell value, one for each axis.
        /// </param>
        /// <returns>The value of the given coordinates of the cell.</returns>
        public abstract Cell GetCellData(int[] ordinals);

        /// <summary>
        /// Passes a null userState. Every parameterless or single-argument Get...Async overload
        /// below follows the same pattern.
        /// </summary>
        public void GetCatalogsAsync()
        {
            GetCatalogsAsync(null);
        }

        /// <summary>
        /// An implementation starts the lookup and reports back by calling OnGetCatalogsCompleted,
        /// which raises GetCatalogsCompleted. The other lookups pair up the same way.
        /// </summary>
        public abstract void GetCatalogsAsync(object userState);

        public event EventHandler<GetCatalogsCompletedEventArgs> GetCatalogsCompleted;
        protected virtual void OnGetCatalogsCompleted(GetCatalogsCompletedEventArgs e)
        {
            var eh = GetCatalogsCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetCubesAsync()
        {
            GetCubesAsync(null);
        }

        public abstract void GetCubesAsync(object userState);

        public event EventHandler<GetCubesCompletedEventArgs> GetCubesCompleted;
        protected virtual void OnGetCubesCompleted(GetCubesCompletedEventArgs e)
        {
            var eh = GetCubesCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetDimensionsAsync()
        {
            GetDimensionsAsync(null);
        }

        public abstract void GetDimensionsAsync(object userState);

        public event EventHandler<GetDimensionsCompletedEventArgs> GetDimensionsCompleted;
        protected virtual void OnGetDimensionsCompleted(GetDimensionsCompletedEventArgs e)
        {
            var eh = GetDimensionsCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetMeasureGroupsAsync()
        {
            GetMeasureGroupsAsync(null);
        }

        public abstract void GetMeasureGroupsAsync(object userState);

        public event EventHandler<GetMeasureGroupsCompletedEventArgs> GetMeasureGroupsCompleted;
        protected virtual void OnGetMeasureGroupsCompleted(GetMeasureGroupsCompletedEventArgs e)
        {
            var eh = GetMeasureGroupsCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetMeasureGroupDimensionsAsync(MeasureGroup measureGroup)
        {
            GetMeasureGroupDimensionsAsync(measureGroup, null);
        }

        public abstract void GetMeasureGroupDimensionsAsync(MeasureGroup measureGroup, object userState);

        public event EventHandler<GetMeasureGroupDimensionsCompletedEventArgs> GetMeasureGroupDimensionsCompleted;
        protected virtual void OnGetMeasureGroupDimensionsCompleted(GetMeasureGroupDimensionsCompletedEventArgs e)
        {
            var eh = GetMeasureGroupDimensionsCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetMeasuresAsync()
        {
            GetMeasuresAsync(null);
        }

        public abstract void  GetMeasuresAsync(object userState);

        public event EventHandler<GetMeasuresCompletedEventArgs> GetMeasuresCompleted;
        protected virtual void OnGetMeasuresCompleted(GetMeasuresCompletedEventArgs e)
        {
            var eh = GetMeasuresCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetHierarchiesAsync(Dimension dimension)
        {
            GetHierarchiesAsync(dimension, null);
        }

        public abstract void GetHierarchiesAsync(Dimension dimension, object userState);

        public event EventHandler<GetHierarchiesCompletedEventArgs> GetHierarchiesCompleted;
        protected virtual void OnGetHierarchiesCompleted(GetHierarchiesCompletedEventArgs e)
        {
            var eh = GetHierarchiesCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetLevelsAsync(Hierarchy hierarchy)
        {
            GetLevelsAsync(hierarchy, null);
        }

        public abstract void GetLevelsAsync(Hierarchy hierarchy, object userState);

        public event EventHandler<GetLevelsCompletedEventArgs> GetLevelsCompleted;
        protected virtual void OnGetLevelsCompleted(GetLevelsCompletedEventArgs e)
        {
            var eh = GetLevelsCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetMembersAsync(Level level)
        {
            GetMembersAsync(level, null);
        }

        public abstract void GetMembersAsync(Level level, object userState);

        public event EventHandler<GetMembersCompletedEventArgs> GetMembersCompleted;
        protected virtual void OnGetMembersCompleted(GetMembersCompletedEventArgs e)
        {
            var eh = GetMembersCompleted;
            if (eh != null) eh(this, e);
        }

        public void GetChildMembersAsync(Member member)
        {
            GetChildMembersAsync(member, null);
        }

        public abstract void GetChildMembersAsync(Member member, object userState);

        public event EventHandler<GetChildMembersCompletedEventArgs> GetChildMembersCompleted;
        protected virtual void OnGetChildMembersCompleted(GetChildMembersCompletedEventArgs e)
        {
            var eh = GetChildMembersCompleted;
            if (eh != null) eh(this, e);
        }

        #endregion

        #region Refreshing data

        /// <summary>
        /// True while at least one DeferRefresh call is unmatched; deferrals nest.
        /// </summary>
        public bool IsRefreshDeferred
        {
            get
            {
                return deferRefreshCount > 0;
            }
        }
        public void DeferRefresh()
        {
            deferRefreshCount++;
        }
        /// <summary>
        /// Example: DeferRefresh is called twice, then an axis change marks a refresh as pending.
        /// The first EndDeferRefresh leaves the count at 1 and does nothing. The second brings it
        /// to 0 and runs one non-forced Refresh. Extra calls at 0 keep the count at 0.
        /// </summary>
        public void EndDeferRefresh()
        {
            if (deferRefreshCount > 0)
                deferRefreshCount--;

            // That refresh can still be held back if the source is suppressed or uninitialized,
            // and then it stays pending.
            if (deferRefreshCount == 0 && refreshPending)
                Refresh(false);
        }
        private int deferRefreshCount;

        protected bool IsRefreshSuppressed
        {
            get
            {
                return suppressRefreshCount > 0;
            }
        }
        protected void SuppressRefresh()
        {
            suppressRefreshCount++;
        }
        /// <summary>
        /// Unlike EndDeferRefresh, this never runs a pending refresh. A refresh held back while
        /// suppressed waits for a later Refresh or EndDeferRefresh.
        /// </summary>
        protected void EndSuppressRefresh()
        {
            if (suppressRefreshCount > 0)
                suppressRefreshCount--;
        }
        private int suppressRefreshCount;

        /// <summary>
        /// Set when a refresh is held back. Cleared whenever a refresh passes the gate, even in
        /// design mode.
        /// </summary>
        private bool refreshPending;

        /// <summary>
        /// Signals this data source to perform the query and make the data available.
        /// </summary>
        public void Refresh()
        {
            // The public call is forced: it ignores deferral and suppression but still waits for
            // initialization.
            Refresh(true);
        }

        protected void Refresh(bool forceRefresh)
        {
            // A forced refresh is blocked only by missing initialization. A non-forced refresh is
            // also blocked by suppression or deferral. In every blocked case the request is
            // remembered.
            if (!this.IsInitialized ||
                (!forceRefresh && (this.IsRefreshSuppressed || this.IsRefreshDeferred)))
            {
                refreshPending = true;
                return;
            }

            refreshPending = false;
            // Cleared before the design-mode check, so a previous failure never outlives a refresh
            // that passes the gate.
            this.Error = null;

            // In design mode no query runs, but the pending flag and Error are still reset.
            if (this.InDesignMode)
            {
                return;
            }

            OnRefresh();
        }

        protected abstract void OnRefresh();

        /// <summary>
        /// All five collection handlers request the same non-forced refresh, so edits made between
        /// DeferRefresh and EndDeferRefresh collapse into one query.
        /// </summary>
        void Axes_HierarchyChanged(object sender, HierarchyChangedEventArgs e)
        {
            Refresh(false);
        }

        void Axes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh(false);
        }

        void Filters_FilterChanged(object sender, EventArgs e)
        {
            Refresh(false);
        }

        void Filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh(false);
        }

        void Measures_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh(false);
        }

        #endregion

        /// <summary>
        /// Clear cached members and hierarchies in axis.
        /// </summary>
        protected virtual void InvalidateAxes()
        {
            // While suppressed, any non-forced refresh triggered by clearing the axes only marks
            // itself as pending. EndSuppressRefresh does not run it, so the cleared axes are
            // queried at the next refresh that gets through.
            SuppressRefresh();
            try
            {
                foreach (Axis axis in this.Axes)
                {
                    axis.Members.Clear();
                    axis.AxisHierarchies.Clear();
                }
            }
            finally
            {
                EndSuppressRefresh();
            }
        }

        /// <summary>
        /// Makes IsInitialized false again, which pauses refreshes and property notifications until
        /// EndInit.
        /// </summary>
        protected virtual void BeginInit()
        {
            this.IsInitialized = false;
        }

        #region ISupportInitialize Members

        void ISupportInitialize.BeginInit()
        {
            this.BeginInit();
        }

        void ISupportInitialize.EndInit()
        {
            this.EndInit();
        }

        /// <summary>
        /// Only sets the flag. A refresh requested during initialization stays pending until a
        /// later Refresh or EndDeferRefresh.
        /// </summary>
        protected virtual void EndInit()
        {
            this.IsInitialized = true;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Notifications raised while uninitialized are dropped, not queued.
            if (this.IsInitialized)
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var eh = PropertyChanged;
            if (eh != null) eh(this, e);
        }

        #endregion
    }
}
