/*
 * Loads map shapes from a shapefile (.shp) and its .dbf attribute table into an observable list of
 * MapItem objects, from application resources or by asynchronous web download, and then matches
 * those items to records of a bound ItemsSource by a metadata key. Shapes are always read before
 * records, and the records are applied from an item offset so they line up with the shapes that
 * this load appended. The two web downloads coordinate through the _shpLoaded, _dbfLoaded and
 * _dbfStream fields. The first layer of the owning map sets the map's coordinate bounding box and,
 * once loaded, starts loading the other layers, the zoom box and the grid. Geometry helpers
 * compute areas, centres and bounds, and render helpers place paths, bubbles, labels and templates
 * on the map's canvases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    public class MapLayer : FrameworkElement
    {
        private bool _allowSelection = true;
        private bool _allowMultipleSelection = true;
        private MapPopupVisibility _popupVisibility = MapPopupVisibility.On;
        private bool _popupShowDefaultChrome = true;
        /// <summary>
        /// A value of -1 turns UTM conversion off; any value of zero or more makes LoadShp,
        /// LoadPoint and LoadPoly pass every coordinate through the map's ConvertUtmToLongLat with
        /// this zone.
        /// </summary>
        private int _shapeFileUtmZone = -1;
        /// <summary>
        /// Maps the lower-case string of each bound data item's DataBindingItemPropertyName value
        /// to that data item; a later item with the same key replaces the earlier one. Its count
        /// also sizes the palette in GetPaletteFillColor.
        /// </summary>
        private Dictionary<string, object> _itemsSourceCache = new Dictionary<string, object>();

        /// <summary>
        /// Initialize needs the owning map, so this constructor defers it to the Initialized event,
        /// where it runs only if a map is already attached.
        /// </summary>
        public MapLayer()
        {
            this.Initialized += new EventHandler(MapLayer_Initialized);
        }

        void MapLayer_Initialized(object sender, EventArgs e)
        {
            if (this.OwningMap != null)
                Initialize(this.OwningMap);
        }

        /// <summary>
        /// Attaches the map and initializes at once, so the DataContext and PathStyle defaults
        /// exist before any load.
        /// </summary>
        public MapLayer(Map owningMap)
        {
            _map = owningMap;
            Initialize(this.OwningMap);
        }

        /// <summary>
        /// One .dbf field descriptor as read by LoadDbf: the name, the byte width of the value
        /// inside each record, and the type letter. Only 'C' and 'N' are converted; other types
        /// store null.
        /// </summary>
        private struct DbfField
        {
            public string Name;
            public int Length;
            public char Type;
        }

        #region Public Properties
        public bool AllowSelection
        {
            get { return _allowSelection; }
            set { _allowSelection = value; }
        }

        public bool AllowMultipleSelection
        {
            get { return _allowMultipleSelection; }
            set { _allowMultipleSelection = value; }
        }

        public ObservableCollection<Brush> BubbleFillBrushes
        {
            get
            {
                if (_bubbleFillBrushes == null)
                {
                    _bubbleFillBrushes = new ObservableCollection<Brush>();
                }

                return _bubbleFillBrushes;
            }
        }

        public MapLayerFillRule BubbleFillRule { get; set; }

        public MapLayerSizeRule BubbleSizeRule { get; set; }

        /// <summary>
        /// DataBindingItemPropertyName names a property read by reflection on each ItemsSource
        /// object, and DataBindingMetaDataKey names the .dbf field whose value must match it,
        /// ignoring case. With an empty key the item's first metadata value is used instead.
        /// </summary>
        public string DataBindingMetaDataKey { get; set; }
        public string DataBindingItemPropertyName { get; set; }

        public ObservableCollection<Brush> FillBrushes
        {
            get
            {
                if (_fillBrushes == null)
                {
                    _fillBrushes = new ObservableCollection<Brush>();
                }

                return _fillBrushes;
            }
        }

        public MapLayerFillRule FillRule { get; set; }

        public MapItemCenterPosition ItemCenterPosition { get; set; }
        /// <summary>
        /// When both paths are set, every data item becomes a new point item placed at the values
        /// of these two properties, in addition to any match against loaded shapes.
        /// </summary>
        public string ItemPointXPath { get; set; }
        public string ItemPointYPath { get; set; }
        /// <summary>
        /// Created on first access together with its change handler, which detaches the elements of
        /// removed items from the canvases and binds data to added items.
        /// </summary>
        public ObservableCollection<MapItem> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<MapItem>();
                    _items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                }
                return _items;
            }
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate { get; set; }

        public DataTemplate ItemSelectedTemplate { get; set; }

        public Binding LabelBinding { get; set; }
        public string LabelField { get; set; }
        public Brush LabelForeground { get; set; }

        public Map OwningMap
        {
            get { return _map; }
        }

        public Style PathStyle
        {
            get { return GetValue(PathStyleProperty) as Style; }
            set { SetValue(PathStyleProperty, value); }
        }

        public string PopupIndexField { get; set; }
        public DataTemplate PopupIndexTemplate { get; set; }
        public DataTemplate PopupValueTemplate { get; set; }

        public MapPopupVisibility PopupVisibility
        {
            get { return _popupVisibility; }
            set { _popupVisibility = value; }
        }

        public bool PopupShowDefaultChrome
        {
            get { return _popupShowDefaultChrome; }
            set { _popupShowDefaultChrome = value; }
        }

        /// <summary>
        /// Adding or removing entries updates each item's selected style through
        /// SelectedItems_CollectionChanged.
        /// </summary>
        public ObservableCollection<MapItem> SelectedItems
        {
            get
            {
                if (_selectedItems == null)
                {
                    _selectedItems = new ObservableCollection<MapItem>();
                    _selectedItems.CollectionChanged += new NotifyCollectionChangedEventHandler(SelectedItems_CollectionChanged);
                }
                return _selectedItems;
            }
        }

        public string ShapeFile { get; set; }

        public int ShapeFileUtmZone
        {
            get { return _shapeFileUtmZone; }
            set { _shapeFileUtmZone = value; }
        }

        /// <summary>
        /// Shadows the inherited Visibility with a plain property. A change is pushed to every
        /// item, and the value is read when new points and paths are rendered. It starts as
        /// Visible, the first enum value.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;

                    foreach (MapItem item in this.Items)
                    {
                        item.Visibility = _visibility;
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Only lines and areas take point collections; any other type throws. The item is added
        /// first, which binds its data, and Render is queued on the dispatcher so it runs after the
        /// current UI work.
        /// </summary>
        public void AddItem(MapItem item, List<PointCollection> pointCollections)
        {
            if (item.ItemType == MapItemType.Line || item.ItemType == MapItemType.Area)
            {
                item.Points = pointCollections;
                Items.Add(item);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    item.Render();
                }));
            }
            else
            {
                throw new Exception("An item of type " + item.ItemType + " can't be defined by a list of PointCollections.");
            }
        }

        /// <summary>
        /// Same pattern for a single point: only point items are accepted, added at once and
        /// rendered later through the dispatcher.
        /// </summary>
        public void AddItem(MapItem item, Point p)
        {
            if (item.ItemType == MapItemType.Point)
            {
                item.Point = p;
                Items.Add(item);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    item.Render();
                }));
            }
            else
            {
                throw new Exception("An item of type " + item.ItemType + " can't be defined by a point.");
            }
        }

        /// <summary>
        /// Compares each item's DataContext by reference and returns the first match, or null.
        /// </summary>
        public MapItem FindItem(object dataItem)
        {
            foreach (MapItem item in Items)
            {
                if (item.DataContext == dataItem)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares lower-cased strings, so the number 42 and the text "42" match. A null value
        /// becomes the empty string and so matches the first item whose field is missing or null.
        /// With no key, each item's first metadata value is compared.
        /// </summary>
        public MapItem FindItem(string metaDataKey, object metaDataValue)
        {
            string value = metaDataValue == null ? "" : metaDataValue.ToString().ToLower();
            foreach (MapItem it in Items)
            {
                object mdValue = null;
                if (String.IsNullOrEmpty(metaDataKey))
                {
                    mdValue = it.MetaData.Values.FirstOrDefault();
                }
                else if (it.MetaData.ContainsKey(metaDataKey))
                {
                    mdValue = it.MetaData[metaDataKey];
                }

                string stringValue = mdValue == null ? "" : mdValue.ToString().ToLower();
                if (stringValue == value)
                {
                    return it;
                }
            }
            return null;
        }

        public Point GetCenter(MapItem item)
        {
            return GetCenter(item, true);
        }

        /// <summary>
        /// Picks a centre according to ItemCenterPosition. In every mode except the whole bounding
        /// box, items without point collections fall back to their single Point. The result stays
        /// in shape coordinates unless convertForScreen is true, in which case it goes through
        /// ConvertPointForMap at the end.
        /// </summary>
        public Point GetCenter(MapItem item, Boolean convertForScreen)
        {
            Point p = new Point();
            if (ItemCenterPosition == MapItemCenterPosition.CentroidOfLargestPolygon)
            {
                if (item.Points != null && item.Points.Count > 0)
                {
                    p = GetCenterOfMass(GetLargestPolygon(item.Points));
                }
                else
                {
                    System.Diagnostics.Debug.Assert(item.Point != null);
                    p = item.Point;
                }
            }
            else if (ItemCenterPosition == MapItemCenterPosition.WeightedAverageOfCentroids)
            {
                if (item.Points != null && item.Points.Count > 0)
                {
                    // Area-weighted mean of the part centres. Parts of area 3 and 1 centred at
                    // (0,0) and (4,0) give (0*3/4 + 4*1/4, 0) = (1,0).
                    double totalArea = 0;
                    foreach (PointCollection pl in item.Points)
                    {
                        totalArea += GetArea(pl);
                    }

                    Point centroid = new Point();
                    foreach (PointCollection pl in item.Points)
                    {
                        double area = GetArea(pl);
                        Point plCenter = GetCenterOfMass(pl);
                        centroid.X += plCenter.X * (area / totalArea);
                        centroid.Y += plCenter.Y * (area / totalArea);
                    }

                    p = centroid;
                }
                else
                {
                    System.Diagnostics.Debug.Assert(item.Point != null);
                    p = item.Point;
                }
            }
            else if (ItemCenterPosition == MapItemCenterPosition.CenterOfBoundingBox)
            {
                // This mode returns early and skips the final conversion. With convertForScreen
                // the item's own bounding rectangle is used; otherwise the rectangle of its
                // largest polygon is used.
                Rect r = convertForScreen ? item.GetBoundingRectangle() : item.GetLargestPolygonBoundingRectangle();
                return new Point(r.X + (r.Width / 2), r.Y + (r.Height / 2));
            }
            else if (ItemCenterPosition == MapItemCenterPosition.CenterOfBoundingBoxOfLargestPolygon)
            {
                if (item.Points != null && item.Points.Count > 0)
                {
                    Rect r = GetBoundingRectangle(GetLargestPolygon(item.Points));
                    p = new Point(r.X + (r.Width / 2), r.Y + (r.Height / 2));
                }
                else
                {
                    System.Diagnostics.Debug.Assert(item.Point != null);
                    p = item.Point;
                }
            }
            else if (ItemCenterPosition == MapItemCenterPosition.AverageOfVerticesOfLargestPolygon)
            {
                if (item.Points != null && item.Points.Count > 0)
                {
                    PointCollection pc = GetLargestPolygon(item.Points);
                    Point sum = new Point();
                    foreach (Point pt in pc)
                    {
                        sum.X += pt.X;
                        sum.Y += pt.Y;
                    }
                    p = new Point(sum.X / pc.Count, sum.Y / pc.Count);
                }
                else
                {
                    System.Diagnostics.Debug.Assert(item.Point != null);
                    p = item.Point;
                }
            }
            else if (ItemCenterPosition == MapItemCenterPosition.AverageOfVertices)
            {
                if (item.Points != null && item.Points.Count > 0)
                {
                    // Counts every vertex of every part, so a closing vertex that repeats the
                    // first one is counted twice. Two parts (0,0),(2,0) and (4,0),(6,0) average to
                    // 12/4 = (3,0).
                    int vertexCount = 0;
                    Point sum = new Point();
                    foreach (PointCollection poly in item.Points)
                    {
                        foreach (Point pt in poly)
                        {
                            sum.X += pt.X;
                            sum.Y += pt.Y;
                            vertexCount++;
                        }
                    }
                    p = new Point(sum.X / vertexCount, sum.Y / vertexCount);
                }
                else
                {
                    System.Diagnostics.Debug.Assert(item.Point != null);
                    p = item.Point;
                }
            }

            if (convertForScreen)
            {
                p = OwningMap.ConvertPointForMap(p);
            }
            return p;
        }

        /// <summary>
        /// Appends .shp unless the string already contains it in any case, then picks the URI kind.
        /// Strings with :// become absolute URIs, which are skipped in the designer unless they
        /// are pack:// URIs; strings containing ;component/ or starting with / or . become
        /// relative URIs. Any other string loads nothing. For example, /Maps;component/world becomes the relative URI
        /// /Maps;component/world.shp.
        /// </summary>
        public void Load(string shpUrl)
        {
            string shpFilePath = shpUrl.ToLower().Contains(".shp") ? shpUrl : shpUrl + ".shp";
            Uri shpFileUri = null;
            if (shpFilePath.Contains("://") && !shpFilePath.StartsWith("pack://"))
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    shpFileUri = new Uri(shpFilePath, UriKind.Absolute);
                }
            }
            else if (shpFilePath.StartsWith("pack://"))
            {
                shpFileUri = new Uri(shpFilePath, UriKind.Absolute);
            }
            else if (shpFilePath.Contains(";component/"))
            {
                shpFileUri = new Uri(shpFilePath, UriKind.Relative);
            }
            else if (shpFilePath.StartsWith("/") || shpFilePath.StartsWith("."))
            {
                shpFileUri = new Uri(shpFilePath, UriKind.Relative);
            }

            if (shpFileUri != null)
            {
                Load(shpFileUri);
            }
        }

        /// <summary>
        /// Derives the .dbf URI by replacing .shp, in any case, with .dbf in the text, keeping the
        /// absolute or relative kind. Relative, pack and ;component/ URIs are read synchronously as
        /// resources; all others take the web path.
        /// </summary>
        public void Load(Uri shpUri)
        {
            string s = shpUri.ToString();
            Uri dbfUri = new Uri(System.Text.RegularExpressions.Regex.Replace(s, @"\.shp", ".dbf", System.Text.RegularExpressions.RegexOptions.IgnoreCase), shpUri.IsAbsoluteUri == true ? UriKind.Absolute : UriKind.Relative);

            if (s.Contains(";component/") || !shpUri.IsAbsoluteUri || shpUri.Scheme == "pack")
            {
                LoadFromResource(shpUri, dbfUri);
            }
            else
            {
                LoadFromWeb(shpUri, dbfUri);
            }
        }

        /// <summary>
        /// An exception from the .shp resource lookup is swallowed, and then nothing loads. Both
        /// flags are set here because loading is complete by the time Load returns.
        /// </summary>
        private void LoadFromResource(Uri shpUri, Uri dbfUri)
        {
            StreamResourceInfo shpResource = null;
            try
            {
                shpResource = Application.GetResourceStream(shpUri);
            }
            catch
            {
            }

            if (shpResource != null && shpResource.Stream != null)
            {
                // A missing .dbf resource throws here as well; the shapes then load without a table.
                StreamResourceInfo dbfResource = null;
                try
                {
                    dbfResource = Application.GetResourceStream(dbfUri);
                }
                catch
                {
                }
                Load(shpResource.Stream, dbfResource == null ? null : dbfResource.Stream);
                shpResource.Stream.Close();
                _shpLoaded = true;
                _dbfLoaded = true;

                // If this is the first layer to be loaded, 
                // we need to load all of the subsequent layers and
                // re-render all of the layers
                if (OwningMap.Layers.IndexOf(this) == 0)
                {
                    // The other layers load only here, after this base layer's LoadShp has already
                    // set the map's coordinate bounding box.
                    foreach (MapLayer layer in OwningMap.Layers)
                    {
                        if (layer != this && layer.ShapeFile != null)
                        {
                            layer.Load(layer.ShapeFile);
                        }
                    }
                    if (OwningMap.ZoomBoxVisibility != MapElementVisibility.Hidden)
                    {
                        RenderZoomBox(OwningMap.ZoomCanvas);
                    }
                    OwningMap.RenderGrid();
                }
            }
        }

        /// <summary>
        /// Only http and https URIs outside the designer are fetched. Both downloads start at once
        /// and may finish in either order, and the reset flags let the handlers tell which arrived
        /// first. The .dbf request carries the current item count as its user state, which is the
        /// offset where this load's shapes will start.
        /// </summary>
        private void LoadFromWeb(Uri shpUri, Uri dbfUri)
        {
            if (!DesignerProperties.GetIsInDesignMode(this) && shpUri.Scheme.StartsWith("http"))
            {
                _shpLoaded = false;
                _dbfLoaded = false;

                WebClient shpDownloader = new WebClient();
                shpDownloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ShpDownloader_DownloadProgressChanged);
                shpDownloader.OpenReadCompleted += new OpenReadCompletedEventHandler(ShpDownloader_OpenReadCompleted);
                shpDownloader.OpenReadAsync(shpUri);

                // Account for progress of the .shp file; progress for the .dbf file will be discarded
                if (OwningMap.Layers.IndexOf(this) == 0)
                {
                    OwningMap.ShowProgressIndicator(0);
                }

                WebClient dbfDownloader = new WebClient();
                dbfDownloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DbfDownloader_DownloadProgressChanged);
                dbfDownloader.OpenReadCompleted += new OpenReadCompletedEventHandler(DbfDownloader_OpenReadCompleted);
                dbfDownloader.OpenReadAsync(dbfUri, Items.Count);
            }
        }

        /// <summary>
        /// Reads the shapes first so that LoadDbf can assign record i to Items[itemOffset + i],
        /// leaving items loaded earlier untouched. With 10 items present and 5 new shapes, records
        /// 0 to 4 fill Items[10] to Items[14]. A null .dbf stream loads the shapes alone.
        /// </summary>
        public void Load(Stream shpStream, Stream dbfSteam)
        {
            int itemOffset = Items.Count;  // Offset for where we start adding items, based on previous layers
            LoadShp(shpStream);
            if (dbfSteam != null)
            {
                LoadDbf(dbfSteam, itemOffset);
            }
        }
        #endregion

        #region Event Handlers
        private void ShpDownloader_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Hide progress on base .shp download
            if (OwningMap.Layers.IndexOf(this) == 0)
            {
                OwningMap.HideProgressIndicator();
            }

            // A failed or cancelled .shp download loads nothing, as a missing .shp resource does.
            if (e.Error != null)
            {
                return;
            }

            // If this is the first layer to be loaded, we need to load all of the subsequent layers and re-render all of the layers
            if (OwningMap.Layers.IndexOf(this) == 0)
            {
                foreach (MapLayer layer in OwningMap.Layers)
                {
                    if (layer != this && layer.ShapeFile != null)
                    {
                        layer.Load(layer.ShapeFile);
                    }
                }
            }

            // The offset is taken before LoadShp appends shapes, so a .dbf that arrived first and
            // was buffered lines up with the new items.
            int itemOffset = Items.Count;
            LoadShp(e.Result);
            // A .dbf that finished first is waiting in _dbfStream; it is applied now, and the
            // reference is dropped so it is not applied again.
            if (!_dbfLoaded && _dbfStream != null)
            {
                OnDbfReady(_dbfStream, itemOffset);
                _dbfStream = null;
            }
            _shpLoaded = true;
            OwningMap.Redraw();
        }

        private void ShpDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (OwningMap.Layers.IndexOf(this) == 0)
            {
                OwningMap.ShowProgressIndicator(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// A failed .dbf download is dropped, which leaves the shapes without metadata. If the
        /// shapes are already in, the records apply at the offset sent with the request; otherwise
        /// the stream waits for the .shp handler.
        /// </summary>
        private void DbfDownloader_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                return;
            }

            if (_shpLoaded)
            {
                OnDbfReady(e.Result, Convert.ToInt32(e.UserState));
            }
            else
            {
                _dbfStream = e.Result;
            }
        }

        private void DbfDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Setting each element's DataContext to null and then back to the same item forces its
        /// bindings to evaluate again, even though the object has not changed.
        /// </summary>
        private void OnDbfReady(Stream dbfStream, int itemOffset)
        {
            LoadDbf(dbfStream, itemOffset);

            // Refresh all of the items of the layer to show the loaded DataContext and content
            for (int i = itemOffset; i < Items.Count; i++)
            {
                MapItem item = Items[i];
                foreach (FrameworkElement e in item.Elements)
                {
                    e.DataContext = null;
                    e.DataContext = item;
                }
            }

            _dbfLoaded = true;
        }

        /// <summary>
        /// In point mode, where both point paths are set, the point made for this data item, which
        /// carries no metadata, is removed from the layer. Every other item bound to it, such as a
        /// shape, stays, loses its data and renders again.
        /// </summary>
        private void ClearDataFromItemsSource(object dataItem)
        {
            MapItem itemToLoad;
            while ((itemToLoad = FindItem(dataItem)) != null)
            {
                if ((this.ItemPointXPath != null) && (this.ItemPointYPath != null) && itemToLoad.ItemType == MapItemType.Point && itemToLoad.MetaData.Count == 0)
                {
                    Items.Remove(itemToLoad);
                }
                else
                {
                    itemToLoad.DataContext = null;
                    itemToLoad.Render();
                }
            }
        }

        /// <summary>
        /// Rebuilds all bindings from scratch: it empties the cache, removes in point mode the points
        /// made from data items, which carry no metadata, clears every item's data, then processes
        /// each data item in order. A missing or non-enumerable source therefore leaves every item
        /// unbound.
        /// </summary>
        private void LoadDataFromItemsSource()
        {
            _itemsSourceCache.Clear();

            if ((this.ItemPointXPath != null) && (this.ItemPointYPath != null))
            {
                foreach (var item in Items.Where(i => i.ItemType == MapItemType.Point && i.DataContext != null && i.MetaData.Count == 0).ToList())
                {
                    Items.Remove(item);
                }
            }

            foreach (var item in Items)
            {
                item.DataContext = null;
            }

            var itemsSource = this.ItemsSource as System.Collections.IEnumerable;
            if (itemsSource != null)
            {
                foreach (object dataItem in itemsSource)
                {
                    LoadDataFromItemsSource(dataItem);
                }
            }
        }

        /// <summary>
        /// Matching a shape and creating a point are independent steps: one data item may bind to a
        /// shape and also add a point item. A property missing from the object skips its step. A
        /// null value is not cached, but it is still looked up with FindItem.
        /// </summary>
        private void LoadDataFromItemsSource(object dataItem)
        {
            if (!String.IsNullOrEmpty(DataBindingItemPropertyName))
            {
                PropertyInfo p = dataItem.GetType().GetProperty(DataBindingItemPropertyName);
                if (p != null)
                {
                    var value = p.GetValue(dataItem, null);
                    string key = value == null ? null : value.ToString().ToLowerInvariant();

                    if (key != null)
                    {
                        if (_itemsSourceCache.ContainsKey(key))
                        {
                            _itemsSourceCache.Remove(key);
                        }
                        _itemsSourceCache.Add(key, dataItem);
                    }
                    // The shape is found by its metadata value, and its data is then read from the
                    // cache, so the last data item with a given key wins.
                    var itemToLoad = FindItem(DataBindingMetaDataKey, value);
                    if (itemToLoad != null)
                    {
                        LoadDataFromItemsSourceForItem(itemToLoad);
                    }
                }
            }

            if ((this.ItemPointXPath != null) && (this.ItemPointYPath != null))
            {
                var pX = dataItem.GetType().GetProperty(ItemPointXPath);
                var pY = dataItem.GetType().GetProperty(ItemPointYPath);
                if ((pX != null) && (pY != null))
                {
                    var valX = Convert.ToDouble(pX.GetValue(dataItem, null));
                    var valY = Convert.ToDouble(pY.GetValue(dataItem, null));
                    AddItem(new MapItem(this, MapItemType.Point) { DataContext = dataItem }, new Point(valX, valY));
                }
            }
        }

        /// <summary>
        /// Looks up the item's key value, lower-cased invariantly, in the cache. Render is called
        /// only when the item gains its first DataContext and an ItemTemplate exists; items that
        /// already had data simply take the new object.
        /// </summary>
        private void LoadDataFromItemsSourceForItem(MapItem item)
        {
            object value = null;
            if (String.IsNullOrEmpty(DataBindingMetaDataKey))
            {
                value = item.MetaData.Values.FirstOrDefault();
            }
            else if (item.MetaData.ContainsKey(DataBindingMetaDataKey))
            {
                value = item.MetaData[DataBindingMetaDataKey];
            }

            string key = value == null ? null : value.ToString().ToLowerInvariant();
            if (key != null && _itemsSourceCache.ContainsKey(key))
            {
                bool wasNull = item.DataContext == null;
                item.DataContext = _itemsSourceCache[key];
                if (wasNull && ItemTemplate != null)
                {
                    item.Render();
                }
            }
        }

        /// <summary>
        /// Parses the .dbf table. The 32-byte header holds the record count at byte 4 and the
        /// record size at byte 10. Field descriptors of 32 bytes follow until a terminator byte.
        /// Each record starts with a one-byte deletion flag, so field values begin at offset 1 and
        /// follow in descriptor order.
        /// </summary>
        private void LoadDbf(Stream stream, int itemOffset)
        {
            byte[] dbfHeader = new byte[32];
            ReadRecord(stream, 32).CopyTo(dbfHeader, 0);
            int recordCount = GetLittleEndianInt32(dbfHeader, 4);
            int recordSize = System.BitConverter.ToUInt16(dbfHeader, 10);

            List<DbfField> fields = new List<DbfField>();
            byte[] fieldDescriptorBuffer = new byte[32];
            while (true)
            {
                // Reads only the first byte, so the terminator can be recognised without consuming
                // a whole descriptor. A stream that ends first ends the descriptors too.
                if (stream.Read(fieldDescriptorBuffer, 0, 1) <= 0 || fieldDescriptorBuffer[0] == 13)  // See DBF spec for reference-this is the terminator byte
                {
                    break;
                }
                ReadRecord(stream, 31).CopyTo(fieldDescriptorBuffer, 1);  // Defined size is actually 2 unsigned shorts, but we don't need the last byte, anyway
                string name = "";
                int nameTerminator;
                for (nameTerminator = 0; nameTerminator < 10; nameTerminator++)  // Field name is defined as up to 11 16-bit chars, but we don't expect any characters over 255, so we inefficiently read one at a time
                {
                    if (fieldDescriptorBuffer[nameTerminator] == 0)
                    {
                        break;
                    }
                    name += (char)fieldDescriptorBuffer[nameTerminator];
                }

                char type = (char)fieldDescriptorBuffer[11];
                // Byte 11 of a descriptor holds the type letter and byte 16 the field width in
                // bytes.
                int length = fieldDescriptorBuffer[16];

                fields.Add(new DbfField() { Name = name, Length = length, Type = type });
            }

            for (int i = 0; i < recordCount; i++)
            {
                // A stream that ends early stops the loop; every record read advances through the
                // stream even when no item matches it.
                byte[] record = ReadRecord(stream, recordSize);
                if (record.Length <= 0 && recordSize > 0)
                {
                    break;
                }

                // Record i belongs to the shape at itemOffset + i. If the .shp held fewer shapes
                // than there are records, the extra records are skipped.
                MapItem item = Items.Count > (itemOffset + i) ? Items[i + itemOffset] : null;
                if (item != null)
                {
                    int offset = 1;
                    foreach (DbfField field in fields)
                    {
                        object value = null;
                        string s = "";
                        // Bytes are taken as single-byte characters up to the field width or the
                        // first zero byte, then trimmed. A field that reaches past the record is
                        // cut at the record's end.
                        for (int j = offset; j < offset + field.Length && j < record.Length; j++)
                        {
                            if (record[j] == 0)
                            {
                                break;
                            }
                            s += (char)record[j];
                        }
                        s = s.Trim();

                        switch (field.Type)
                        {
                            case 'C':
                                value = s;
                                break;
                            case 'N':
                                // Numeric text containing a dot becomes a double, other numeric
                                // text an int, and blank text null: "  42 " gives 42 and "3.50"
                                // gives 3.5. Every field is stored, so fields of unhandled types
                                // appear as null entries.
                                value = s.Length > 0 ? s.Contains(".") ? (object)Convert.ToDouble(s, System.Globalization.CultureInfo.InvariantCulture) : (object)Convert.ToInt32(s) : null;
                                break;
                        }
                        item.MetaData[field.Name] = value;

                        offset += field.Length;
                    }

                    if (ItemsSource != null)
                    {
                        LoadDataFromItemsSourceForItem(item);
                    }

                    // Refresh item view to show loaded DataContext
                    foreach (FrameworkElement e in item.Elements)
                    {
                        e.DataContext = null;
                        e.DataContext = item;
                    }

                    if (DataLoadedForItem != null)
                    {
                        DataLoadedForItem(this, new MapItemEventArgs() { Item = item });
                    }
                }
            }

            if (DataLoaded != null)
            {
                DataLoaded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads a shapefile. Its 100-byte header holds the bounding box as little-endian doubles
        /// at bytes 36 to 67. Records follow, each with an 8-byte big-endian header giving the
        /// record number and the content length in 16-bit words. Each supported shape becomes one
        /// appended MapItem in file order, which is the order LoadDbf relies on.
        /// </summary>
        private void LoadShp(Stream stream)
        {
            byte[] header = new byte[100];
            ReadRecord(stream, 100).CopyTo(header, 0);

            var xMin = System.BitConverter.ToDouble(header, 36);
            var yMin = System.BitConverter.ToDouble(header, 44);
            var xMax = System.BitConverter.ToDouble(header, 52);
            var yMax = System.BitConverter.ToDouble(header, 60);

            Point minPoint = new Point(xMin, yMin);
            Point maxPoint = new Point(xMax, yMax);

            if (this.ShapeFileUtmZone >= 0)
            {
                minPoint = OwningMap.ConvertUtmToLongLat(minPoint, this.ShapeFileUtmZone);
                maxPoint = OwningMap.ConvertUtmToLongLat(maxPoint, this.ShapeFileUtmZone);
            }

            Rect layerBoundingBox = new Rect(minPoint, maxPoint);

            // Only the first layer changes the map's coordinate box. An empty box is replaced;
            // otherwise, when auto-adjust is on, the box is widened to include this layer.
            if (OwningMap.Layers.IndexOf(this) == 0 && layerBoundingBox != OwningMap.CoordinateBoundingBox)
            {
                if (OwningMap.CoordinateBoundingBox == new Rect())
                {
                    OwningMap.CoordinateBoundingBox = layerBoundingBox;
                }
                else if (OwningMap.CoordinateBoundingBoxAutoAdjust)
                {
                    Rect r = OwningMap.CoordinateBoundingBox;
                    r.Union(layerBoundingBox);
                    OwningMap.CoordinateBoundingBox = r;
                }
            }

            while (true)
            {
                byte[] recordHeader = ReadRecord(stream, 8);
                if (recordHeader.Length < 8)
                    break;

                int number = GetBigEndianInt32(recordHeader, 0);
                int contentLength = GetBigEndianInt32(recordHeader, 4);
                // A negative length, or one whose byte count would overflow an int, ends the read.
                // A content length of 64 means 128 bytes.
                if (contentLength < 0 || contentLength > int.MaxValue / 2)
                    break;
                int length = contentLength * 2;
                byte[] record = ReadRecord(stream, length);

                // Records shorter than the four-byte shape type count as type 0, and like any
                // other unhandled type they add no item.
                int shapeType = record.Length >= 4 ? GetLittleEndianInt32(record, 0) : 0;
                MapItem item = null;
                switch (shapeType)
                {
                    case 1:  // Point
                        // A point record needs the type plus two doubles, which is 20 bytes.
                        if (record.Length >= 20)
                        {
                            item = new MapItem(this, MapItemType.Point);
                            item.Point = LoadPoint(record);
                        }
                        break;
                    case 3:  // PolyLine
                        item = new MapItem(this, MapItemType.Line);
                        item.Points = LoadPoly(record);
                        break;
                    case 5:  // Polygon
                        item = new MapItem(this, MapItemType.Area);
                        item.Points = LoadPoly(record);
                        break;
                }

                if (item != null)
                {
                    Items.Add(item);

                    if (ItemLoaded != null)
                    {
                        ItemLoaded(this, new MapItemEventArgs() { Item = item });
                    }
                }
            }

            if (ItemsLoaded != null)
            {
                ItemsLoaded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Collects up to length bytes in 4096-byte chunks, because one Read may return fewer bytes
        /// than asked. If the stream ends early, the returned array is shorter: the headers are
        /// copied into zeroed buffers, and the other callers check the length before reading.
        /// </summary>
        private static byte[] ReadRecord(Stream stream, int length)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                byte[] chunk = new byte[4096];
                int remaining = length;
                while (remaining > 0)
                {
                    int read = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    if (read <= 0)
                        break;
                    buffer.Write(chunk, 0, read);
                    remaining -= read;
                }
                return buffer.ToArray();
            }
        }

        internal double GetArea(PointCollection points)
        {
            return GetArea(points, false);
        }

        /// <summary>
        /// Applies the shoelace formula around the ring, closing from the last point back to the
        /// first, and returns the absolute value. For the square (0,0),(2,0),(2,2),(0,2) the terms
        /// 0, 4, 4 and 0 sum to 8, and half of that is 4. With convertToPixels, each point first
        /// goes through ConvertPointForMap.
        /// </summary>
        internal double GetArea(PointCollection points, Boolean convertToPixels)
        {
            if (points == null || points.Count == 0)
            {
                return 0;
            }

            if (convertToPixels)
            {
                PointCollection pc = new PointCollection();
                foreach (Point p in points)
                {
                    pc.Add(OwningMap.ConvertPointForMap(p));
                }
                points = pc;
            }
            double area = 0;
            int count = points.Count;
            for (int pt = 0; pt < count; pt++)
            {
                int nextPoint = (pt == count - 1) ? 0 : pt + 1;
                area += (points[pt].X * points[nextPoint].Y - points[pt].Y * points[nextPoint].X);
            }
            area = area / 2;
            return area >= 0 ? area : -area;
        }

        /// <summary>
        /// Computes the polygon centroid from the area formula; null gives (0,0) and a single point
        /// returns itself. The centroid is kept only if it falls in the central 40 percent of the
        /// bounding box, inset 30 percent on each side. For the ring (0,0),(0,2),(2,2),(2,0), cx
        /// and cy sum to 24 and the area is 4, so the centroid is 24/24 = (1,1), inside the central
        /// box from 0.6 to 1.4.
        /// </summary>
        internal Point GetCenterOfMass(PointCollection points)
        {
            if (points == null)
            {
                return new Point(0, 0);
            }
            else if (points.Count == 1)
            {
                return points[0];
            }

            double area = GetArea(points);
            double cx = 0;
            double cy = 0;

            // for polygon where last vertex == first vertex, we would just compute triangle_over_origin * 0, which does not change anything, so we don't have to do the special check here
            int i = points.Count - 1;
            for (int j = 0; j < points.Count; i = j++)
            {
                Point a = points[j];
                Point b = points[i];

                double f = a.X * b.Y - b.X * a.Y;

                cx += (a.X + b.X) * f;
                cy += (a.Y + b.Y) * f;
            }

            Point p = new Point(cx / (area * 6), cy / (area * 6));

            var boundingRectangle = GetBoundingRectangle(points);
            boundingRectangle = new Rect(boundingRectangle.Left + (boundingRectangle.Width * 0.3), boundingRectangle.Top + (boundingRectangle.Height * 0.3), boundingRectangle.Width * 0.4, boundingRectangle.Height * 0.4);

            if (boundingRectangle.Contains(p))
            {
                return p;
            }

            // The centroid falls outside the central part of the bounding box, so average the vertices instead
            Point sum = new Point();
            for (int k = 0; k < points.Count; k++)
            {
                sum.X += points[k].X;
                sum.Y += points[k].Y;
            }

            return new Point(sum.X / points.Count, sum.Y / points.Count);
        }

        internal double GetDistance(Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        }

        internal Rect GetBoundingRectangle(PointCollection points)
        {
            return GetBoundingRectangle(points, false);
        }

        /// <summary>
        /// Accumulates the minimum and maximum over the points, optionally converting each through
        /// ConvertPointForMap first. With null or no points, the extremes keep their starting
        /// values.
        /// </summary>
        internal Rect GetBoundingRectangle(PointCollection points, Boolean convertToPixels)
        {
            double minX = Double.MaxValue;
            double minY = Double.MaxValue;
            double maxX = Double.MinValue;
            double maxY = Double.MinValue;

            if (points != null)
            {
                Point p;
                foreach (Point tp in points)
                {
                    p = convertToPixels ? OwningMap.ConvertPointForMap(tp) : tp;
                    minX = Math.Min(minX, p.X);
                    minY = Math.Min(minY, p.Y);
                    maxX = Math.Max(maxX, p.X);
                    maxY = Math.Max(maxY, p.Y);
                }
            }

            return new Rect(new Point(minX, minY), new Point(maxX, maxY));
        }

        /// <summary>
        /// Scales each channel by factor, adds shift and caps the result at 255, keeping alpha. R
        /// 100 with factor 1.2 and shift 10 gives 130, while R 240 gives 255.
        /// </summary>
        internal Color GetHighlight(Color color, double factor, double shift)
        {
            byte r = (byte)Math.Min(255, (int)((color.R * factor) + shift));
            byte g = (byte)Math.Min(255, (int)((color.G * factor) + shift));
            byte b = (byte)Math.Min(255, (int)((color.B * factor) + shift));
            return Color.FromArgb(color.A, r, g, b);
        }

        /// <summary>
        /// Callers pass a non-empty list. Only a strictly greater area replaces the current choice,
        /// so ties and all-zero areas keep the earliest part.
        /// </summary>
        internal PointCollection GetLargestPolygon(List<PointCollection> pointCollections)
        {
            if (pointCollections.Count == 1)
            {
                return pointCollections[0];
            }

            double largestArea = 0;
            PointCollection largestPoint = pointCollections[0];
            foreach (PointCollection points in pointCollections)
            {
                var area = GetArea(points);
                if (area > largestArea)
                {
                    largestArea = area;
                    largestPoint = points;
                }
            }

            return largestPoint;
        }

        /// <summary>
        /// Shapefile and .dbf integers here are little-endian, so on a big-endian machine the four
        /// bytes are copied and reversed before conversion.
        /// </summary>
        private static int GetLittleEndianInt32(byte[] buffer, int offset)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt32(buffer, offset);
            }

            byte[] littleBuffer = new byte[4];
            Array.Copy(buffer, offset, littleBuffer, 0, 4);
            Array.Reverse(littleBuffer, 0, 4);

            return BitConverter.ToInt32(littleBuffer, 0);
        }

        /// <summary>
        /// Shapefile record headers are big-endian, so on a little-endian machine the four bytes
        /// are copied and reversed first.
        /// </summary>
        private static int GetBigEndianInt32(byte[] buffer, int offset)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt32(buffer, offset);
            }

            byte[] littleBuffer = new byte[4];
            Array.Copy(buffer, offset, littleBuffer, 0, 4);
            Array.Reverse(littleBuffer, 0, 4);

            return BitConverter.ToInt32(littleBuffer, 0);
        }

        /// <summary>
        /// Bytes 4 to 19 hold x and y as doubles after the shape type; LoadShp has already checked
        /// the 20-byte length.
        /// </summary>
        private Point LoadPoint(byte[] record)
        {
            double x, y;
            x = BitConverter.ToDouble(record, 4);
            y = BitConverter.ToDouble(record, 12);

            Point p = new Point(x, y);
            if (this.ShapeFileUtmZone >= 0)
            {
                p = this.OwningMap.ConvertUtmToLongLat(p, this.ShapeFileUtmZone);
            }
            return p;
        }

        /// <summary>
        /// Polyline and polygon records share one layout: a bounding box after the type, the part
        /// count at byte 36, the point count at byte 40, the part start indices from byte 44, and
        /// then 16-byte x,y pairs. Any record that fails the checks yields an empty list.
        /// </summary>
        private List<PointCollection> LoadPoly(byte[] record)
        {
            List<PointCollection> pointCollections = new List<PointCollection>();

            int pointSize = 16;
            int partOffset = 44;

            if (record.Length < partOffset)
            {
                return pointCollections;
            }

            int numParts = GetLittleEndianInt32(record, 36);
            int numPoints = GetLittleEndianInt32(record, 40);

            // Caps the part count at what fits in the record, so the index array cannot be larger
            // than the data behind it.
            if (numParts < 0 || numPoints < 0 || numParts > (record.Length - partOffset) / 4)
            {
                return pointCollections;
            }

            int pointsOffset = partOffset + (numParts * 4);
            // The record length must match the declared counts exactly, or no parts are built. One
            // part of five points needs 44 + 4 + 80 = 128 bytes.
            if ((long)pointsOffset + ((long)numPoints * pointSize) == record.Length)
            {
                int[] indices = new int[numParts];
                for (int i = 0; i < numParts; i++)
                {
                    indices[i] = GetLittleEndianInt32(record, partOffset + (i * 4));
                }

                for (int i = 0; i < numParts; i++)
                {
                    PointCollection points = new PointCollection();
                    int pointIndex = Math.Max(0, indices[i]);
                    // A part runs from its start index up to the next part's start, or to
                    // numPoints for the last part. Starts 0 and 5 with 8 points give parts of 5
                    // and 3 points.
                    while (pointIndex < numPoints && (i + 1 >= numParts || pointIndex < indices[i + 1]))
                    {
                        int pointDefStart = pointsOffset + (pointIndex * pointSize);
                        if (pointDefStart >= 0 && pointDefStart + pointSize <= record.Length)
                        {
                            Point p = new Point(BitConverter.ToDouble(record, pointDefStart), BitConverter.ToDouble(record, pointDefStart + (pointSize / 2)));

                            if (this.ShapeFileUtmZone >= 0)
                            {
                                p = this.OwningMap.ConvertUtmToLongLat(p, this.ShapeFileUtmZone);
                            }

                            points.Add(p);
                        }

                        pointIndex++;
                    }

                    if (points.Count >= 2)  // Degenerate lines are one point; they're useless to us
                    {
                        pointCollections.Add(points);
                    }
                }
            }

            return pointCollections;
        }

        /// <summary>
        /// Draws the default marker, a white circle of radius 3 with a black stroke, at the
        /// converted position on the template canvas.
        /// </summary>
        internal FrameworkElement RenderPoint(Point point)
        {
            point = OwningMap.ConvertPointForMap(point);

            // When templates do not scale, the template canvas has no zoom transform, so the
            // marker's geometry takes it to follow the map.
            EllipseGeometry ellipse = new EllipseGeometry() { Center = point, RadiusX = 3, RadiusY = 3, Transform = OwningMap.ScaleTemplates ? null : OwningMap.ZoomTransform };
            Path path = new Path() { Data = ellipse, Stroke = new SolidColorBrush(Colors.Black), Fill = new SolidColorBrush(Colors.White) };
            path.Visibility = this.Visibility;
            OwningMap.TemplateCanvas.Children.Add(path);
            return path;
        }

        /// <summary>
        /// Builds one Path per non-empty collection on the shape canvas. The closed flag sets both
        /// closing and filling, so lines draw as open strokes. The map's ZoomTransform is set on
        /// each geometry. Empty collections add nothing to the result.
        /// </summary>
        internal List<FrameworkElement> RenderPoly(List<PointCollection> pointCollections, Boolean closed)
        {
            List<FrameworkElement> tempPath = new List<FrameworkElement>();

            foreach (PointCollection points in pointCollections)
            {
                PathFigure pathFigure = new PathFigure() { IsClosed = closed, IsFilled = closed };
                PathFigureCollection polyFigures = new PathFigureCollection();
                polyFigures.Add(pathFigure);

                PointCollection pc = points;
                if (pc.Count > 0)
                {
                    pathFigure.StartPoint = OwningMap.ConvertPointForMap(pc[0]);
                    for (int pt = 1; pt < pc.Count; pt++)
                    {
                        Point p = OwningMap.ConvertPointForMap(pc[pt]);
                        pathFigure.Segments.Add(new LineSegment() { Point = p });
                    }
                    PathGeometry polyGeometry = new PathGeometry() { Figures = polyFigures };
                    polyGeometry.Transform = OwningMap.ZoomTransform;
                    Path path = new Path() { Data = polyGeometry };
                    path.Visibility = this.Visibility;
                    OwningMap.ShapeCanvas.Children.Add(path);
                    tempPath.Add(path);
                }
            }

            return tempPath;
        }

        /// <summary>
        /// The bubble starts collapsed. Below full opacity, the mask keeps the rule's opacity (0.5
        /// by default) over the inner area and turns solid at the rim. For example, 0.5 gives alpha
        /// 127 out to 90 percent of the radius and full alpha from 95 percent, so the edge stays
        /// opaque.
        /// </summary>
        internal FrameworkElement RenderBubble(Point p)
        {
            Ellipse ellipse = new Ellipse() { Visibility = Visibility.Collapsed };
            double opacity = BubbleFillRule == null ? .5 : BubbleFillRule.Opacity;
            if (opacity < 1)
            {
                ellipse.OpacityMask = new RadialGradientBrush(
                    new GradientStopCollection()
                        {
                            new GradientStop() { Color = Color.FromArgb((byte)(opacity * 255), 0, 0, 0), Offset = 0.0 },
                            new GradientStop() { Color = Color.FromArgb((byte)(opacity * 255), 0, 0, 0), Offset = 0.9 },
                            new GradientStop() { Color = Color.FromArgb(0xFF, 0, 0, 0), Offset = 0.95 },
                            new GradientStop() { Color = Color.FromArgb(0xFF, 0, 0, 0), Offset = 1.0 }
                        }
                );
            }

            // The Tag keeps the untransformed location and the element type. When templates are
            // not scaled, only the canvas position is moved through ZoomTransform.
            ellipse.Tag = new MapItemElementInfo() { Location = p, Type = MapItemElementType.Bubble };

            if (!OwningMap.ScaleTemplates)
            {
                p = OwningMap.ZoomTransform.Transform(p);
            }
            ellipse.SetValue(Canvas.LeftProperty, p.X);
            ellipse.SetValue(Canvas.TopProperty, p.Y);
            OwningMap.TemplateCanvas.Children.Add(ellipse);
            return ellipse;
        }

        internal FrameworkElement RenderItemLabel(Point p)
        {
            // A 400 by 100 grid with margins of -200 and -50 centres the text on the point. It
            // ignores hit testing, so clicks reach the shapes below.
            Grid grid = new Grid() { IsHitTestVisible = false, Width = 400, Height = 100, Margin = new Thickness(-200, -50, 0, 0) };
            grid.Tag = new MapItemElementInfo() { Location = p, Type = MapItemElementType.Label };

            if (!OwningMap.ScaleTemplates)
            {
                p = OwningMap.ZoomTransform.Transform(p);
            }

            TextBlock tb = new TextBlock() { FontFamily = new FontFamily("Calibri"), };
            tb.Effect = new DropShadowEffect() { Color = Colors.Black, ShadowDepth = 0.0, Opacity = 1.0, BlurRadius = 2.0, Direction = 0 };
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.HorizontalAlignment = HorizontalAlignment.Center;
            if (this.LabelForeground != null)
            {
                tb.Foreground = this.LabelForeground;
            }
            else
            {
                tb.Foreground = new SolidColorBrush(Colors.White);
            }

            // Without a custom binding, a converter binding that reads LabelField from the item's
            // metadata is created once and kept on the layer, so later labels reuse it.
            if (this.LabelBinding == null)
            {
                this.LabelBinding = new Binding() { Converter = new MapItemMetaDataConverter(), ConverterParameter = LabelField };
            }
            tb.SetBinding(TextBlock.TextProperty, this.LabelBinding);

            // Font size follows the map's zoom through a converter that also receives the
            // TextBlock.
            Binding b = new Binding("OwningLayer.OwningMap.Zoom") { Converter = new MapLabelFontSizeConverter(), ConverterParameter = tb };
            tb.SetBinding(TextBlock.FontSizeProperty, b);

            grid.Children.Add(tb);

            grid.SetValue(Canvas.LeftProperty, Math.Round(p.X));
            grid.SetValue(Canvas.TopProperty, Math.Round(p.Y));
            grid.SetValue(Panel.ZIndexProperty, 90210);
            OwningMap.TemplateCanvas.Children.Add(grid);
            return grid;
        }

        /// <summary>
        /// Returns null when there is no template or no template canvas. The tag records whether
        /// the selected or the normal template was used, and the element is centred once its size
        /// is known.
        /// </summary>
        internal FrameworkElement RenderItemTemplate(DataTemplate t, Point p)
        {
            if (t == null || OwningMap.TemplateCanvas == null)
            {
                return null;
            }

            FrameworkElement loadedTemplate = t.LoadContent() as FrameworkElement;

            loadedTemplate.Tag = new MapItemElementInfo() { Location = p, Type = t == ItemSelectedTemplate ? MapItemElementType.SelectedTemplate : MapItemElementType.Template };

            if (!OwningMap.ScaleTemplates)
            {
                p = OwningMap.ZoomTransform.Transform(p);
            }
            loadedTemplate.SetValue(Canvas.LeftProperty, Math.Round(p.X));
            loadedTemplate.SetValue(Canvas.TopProperty, Math.Round(p.Y));

            loadedTemplate.SizeChanged += new SizeChangedEventHandler(TemplateContent_SizeChanged);
            OwningMap.TemplateCanvas.Children.Add(loadedTemplate);
            return loadedTemplate;
        }

        /// <summary>
        /// Runs once per element: the handler removes itself, then shifts the element by half of
        /// its first measured size so that its centre sits on the point. A 40 by 20 template gets
        /// margins of -20 and -10.
        /// </summary>
        private void TemplateContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                element.SizeChanged -= new SizeChangedEventHandler(TemplateContent_SizeChanged);
                element.Margin = new Thickness(-e.NewSize.Width / 2, -e.NewSize.Height / 2, 0, 0);
            }
        }

        /// <summary>
        /// Recolours the fill and bubble rules from the palette when they ask for palette colours.
        /// If there is no such bubble rule but a size rule exists, each item's bubble fill is
        /// cleared. The method returns true only when something changed and the map already has
        /// items rendered.
        /// </summary>
        internal bool ApplyPalette(Palette palette)
        {
            bool refresh = false;
            if (FillRule != null && FillRule.ColorFromPalette && FillRule.Colors != null && palette != null)
            {
                ApplyPaletteToFillRule(FillRule, palette);
                refresh = true;
            }

            if (BubbleFillRule != null && BubbleFillRule.ColorFromPalette && BubbleFillRule.Colors != null && palette != null)
            {
                ApplyPaletteToFillRule(BubbleFillRule, palette);
                refresh = true;
            }
            else if (BubbleSizeRule != null)  // Tell MapItems to reload their palette color
            {
                foreach (MapItem i in Items)
                {
                    i.BubbleFill = null;
                }
                refresh = true;
            }

            refresh = refresh && (Items.Count > 0 && OwningMap.HasRenderedElements);

            return refresh;
        }

        /// <summary>
        /// A three-stop ColorTable maps directly onto rules of up to three colours, with the ends
        /// swapped for vertical orientation. One colour takes the first end; two colours make a
        /// ramp from a transparent copy of that end to the opaque one. Otherwise colours come from
        /// the palette's Charting DataPoints set, one per rule colour.
        /// </summary>
        private void ApplyPaletteToFillRule(MapLayerFillRule rule, Palette palette)
        {
            if (rule == null || palette == null)
            {
                return;
            }

            ColorTable pm = palette.MappingStops;
            if (rule.Colors.Count <= pm.Count && pm.Count == 3)
            {
                Color pm1 = rule.ValueOrientation == ValueOrientation.Horizontal ? pm[0] : pm[2];
                Color pm2 = pm[1];
                Color pm3 = rule.ValueOrientation == ValueOrientation.Horizontal ? pm[2] : pm[0];

                switch (rule.Colors.Count)
                {
                    case 1:
                        rule.Colors[0].Color = pm1;
                        break;
                    case 2:
                        rule.Colors[0].Color = Color.FromArgb(0x00, pm1.R, pm1.G, pm1.B);
                        rule.Colors[1].Color = pm1;
                        break;
                    case 3:
                        rule.Colors[0].Color = pm1;
                        rule.Colors[1].Color = pm2;
                        rule.Colors[2].Color = pm3;
                        break;
                }
            }
            else
            {
                Color[] colors = palette.GetColors("Charting", "DataPoints", rule.Colors.Count);
                for (int i = 0; i < rule.Colors.Count; i++)
                {
                    rule.Colors[i].Color = colors[i];
                }
            }
        }

        /// <summary>
        /// Sizes the zoom canvas to the scaled shape canvas and scales its content to match. The
        /// clip is given in the canvas's own, unscaled coordinates. A scale of 0.2 on an 800 by 600
        /// canvas gives a 160 by 120 box.
        /// </summary>
        internal void AdjustZoomBoxScale(Canvas zoomCanvas)
        {
            double scale = OwningMap.ZoomBoxScale;
            zoomCanvas.Height = OwningMap.ShapeCanvas.ActualHeight * scale;
            zoomCanvas.Width = OwningMap.ShapeCanvas.ActualWidth * scale;
            zoomCanvas.RenderTransform = new ScaleTransform { ScaleX = scale, ScaleY = scale };
            zoomCanvas.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, OwningMap.ShapeCanvas.ActualWidth, OwningMap.ShapeCanvas.ActualHeight) };
        }

        /// <summary>
        /// Chooses in this order: a palette bubble rule without colours takes the next layer
        /// palette colour, any other bubble rule gives its colour for value 0, then the map
        /// palette's first stop is used, and finally light gray.
        /// </summary>
        internal Color GetDefaultBubbleFillColor()
        {
            if (this.BubbleFillRule != null)
            {
                if (BubbleFillRule.ColorFromPalette && (BubbleFillRule.Colors == null || BubbleFillRule.Colors.Count == 0))
                {
                    // Use a single color from the layer palette
                    return GetPaletteFillColor();
                }
                else
                {
                    // Use the first color from the layer bubble fill rule
                    return BubbleFillRule.GetColorForValue(this, 0);
                }
            }
            else if (OwningMap.EffectivePalette != null && OwningMap.EffectivePalette.MappingStops.Count > 0)
            {
                // Use a single color from the map palette
                return OwningMap.EffectivePalette.MappingStops[0];
            }
            else
            {
                // No color rules; return default gray color
                return Colors.LightGray;
            }
        }

        // Generates a default fill color based which will be used if no other fill colors are found
        internal Color GetDefaultFillColor()
        {
            // Reads the Fill setter of PathStyle. A non-solid brush stops the search and falls
            // back to mid gray, as does a style that has no Fill setter.
            if (PathStyle != null)
            {
                foreach (Setter s in PathStyle.Setters)
                {
                    if (s.Property == Shape.FillProperty)
                    {
                        if (!(s.Value is SolidColorBrush))
                            break;
                        return (s.Value as SolidColorBrush).Color;
                    }
                }
            }

            return Color.FromArgb(0xFF, 0x7F, 0x7F, 0x7F);
        }

        // Generates a fill color from the map palette, based on the number of bound data items or layer items
        internal Color GetPaletteFillColor()
        {
            // Each call takes the next palette colour, wrapping by the item count: with 5 items,
            // the eighth call (index 7) returns colour 2. The index advances even when Transparent
            // is returned.
            Color fillColor = Colors.Transparent;
            int itemCount = _itemsSourceCache.Count > 0 ? _itemsSourceCache.Count : Items.Count;
            if (itemCount > 0 && OwningMap.EffectivePalette != null)
            {
                Color[] colors = OwningMap.EffectivePalette.GetColors("Charting", "DataPoints", itemCount);
                fillColor = colors[paletteFillIndex % itemCount];
            }

            paletteFillIndex++;
            return fillColor;
        }

        /// <summary>
        /// Rebuilds the overview from scratch: a white base, then every area part of this layer
        /// filled gray in converted coordinates without the zoom transform, then a translucent
        /// overlay with rounded corners on top.
        /// </summary>
        internal void RenderZoomBox(Canvas zoomCanvas)
        {
            zoomCanvas.Children.Clear();

            this.AdjustZoomBoxScale(zoomCanvas);

            zoomCanvas.Children.Add(new Rectangle() { Fill = new SolidColorBrush(Colors.White), Height = OwningMap.ShapeCanvas.ActualHeight, Width = OwningMap.ShapeCanvas.ActualWidth });

            foreach (MapItem item in Items)
            {
                if (item.ItemType == MapItemType.Area && item.Points != null)
                {
                    foreach (PointCollection points in item.Points)
                    {
                        PathFigure pathFigure = new PathFigure() { IsClosed = true };
                        PathFigureCollection polyFigures = new PathFigureCollection();
                        polyFigures.Add(pathFigure);

                        PointCollection pc = points;
                        if (pc.Count > 0)
                        {
                            pathFigure.StartPoint = OwningMap.ConvertPointForMap(pc[0]);
                            for (int pt = 1; pt < pc.Count; pt++)
                            {
                                Point p = OwningMap.ConvertPointForMap(pc[pt]);
                                pathFigure.Segments.Add(new LineSegment() { Point = p });
                            }
                            PathGeometry polyGeometry = new PathGeometry() { Figures = polyFigures };
                            Path path = new Path() { Data = polyGeometry };
                            path.Fill = new SolidColorBrush(Colors.Gray);
                            path.Visibility = this.Visibility;
                            zoomCanvas.Children.Add(path);
                        }
                    }
                }
            }

            zoomCanvas.Children.Add(new Border() { Background = new SolidColorBrush(Color.FromArgb(0x28, 0, 0, 0)), Height = OwningMap.ShapeCanvas.ActualHeight, Width = OwningMap.ShapeCanvas.ActualWidth, CornerRadius = new CornerRadius(5) });
        }

        /// <summary>
        /// Inherits the map's DataContext when none is set, and creates a default PathStyle with
        /// gray fill, a lighter stroke and thickness 0.5, before colouring the rules from the map's
        /// palette.
        /// </summary>
        internal void Initialize(Map map)
        {
            _map = map;

            if (DataContext == null)
            {
                DataContext = _map.DataContext;
            }

            if (PathStyle == null)
            {
                PathStyle = new Style(typeof(Path));
                PathStyle.Setters.Add(new Setter(Path.FillProperty, new SolidColorBrush(Color.FromArgb(0xFF, 0x80, 0x80, 0x80))));
                PathStyle.Setters.Add(new Setter(Path.StrokeProperty, new SolidColorBrush(Color.FromArgb(0xFF, 0xC0, 0xC0, 0xC0))));
                PathStyle.Setters.Add(new Setter(Path.StrokeThicknessProperty, 0.5));
            }

            if (_map.EffectivePalette != null)
            {
                ApplyPalette(_map.EffectivePalette);
            }
        }

        /// <summary>
        /// These Invoke methods raise the matching public events with this layer as sender; callers
        /// supply the item.
        /// </summary>
        internal void InvokeItemClick(MapItem item)
        {
            if (ItemClick != null)
            {
                ItemClick(this, new MapItemEventArgs() { Item = item });
            }
        }

        internal void InvokeItemDoubleClick(MapItem item)
        {
            if (ItemDoubleClick != null)
            {
                ItemDoubleClick(this, new MapItemEventArgs() { Item = item });
            }
        }

        internal void InvokeItemMouseEnter(MapItem item)
        {
            if (ItemMouseEnter != null)
            {
                ItemMouseEnter(this, new MapItemEventArgs() { Item = item });
            }
        }

        internal void InvokeItemMouseLeave(MapItem item)
        {
            if (ItemMouseLeave != null)
            {
                ItemMouseLeave(this, new MapItemEventArgs() { Item = item });
            }
        }

        internal void InvokeItemRendered(MapItem item)
        {
            if (ItemRendered != null)
            {
                ItemRendered(this, new MapItemEventArgs() { Item = item });
            }
        }

        internal void InvokeItemsRendered()
        {
            if (ItemsRendered != null)
            {
                ItemsRendered(this, EventArgs.Empty);
            }
        }

        internal void InvokeItemSelectionChanged()
        {
            if (ItemSelectionChanged != null)
            {
                ItemSelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removed items lose their elements from whichever map canvas holds them. Added items take
        /// their bound data from the cache when a source is set, and their elements are rebound by
        /// resetting DataContext.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (MapItem item in e.OldItems)
                {
                    foreach (FrameworkElement element in item.Elements)
                    {
                        if (element.Parent == OwningMap.ShapeCanvas)
                        {
                            OwningMap.ShapeCanvas.Children.Remove(element);
                        }
                        else if (element.Parent == OwningMap.TemplateCanvas)
                        {
                            OwningMap.TemplateCanvas.Children.Remove(element);
                        }
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (MapItem item in e.NewItems)
                {
                    if (ItemsSource != null)
                    {
                        LoadDataFromItemsSourceForItem(item);
                    }
                    foreach (FrameworkElement element in item.Elements)
                    {
                        element.DataContext = null;
                        element.DataContext = item;
                    }
                }
            }
        }

        #endregion

        #region Dependency Properties
        /// <summary>
        /// A change of ItemsSource rebinds all items and moves the collection-change subscription
        /// to the new source.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
            typeof(object),
            typeof(MapLayer),
            new PropertyMetadata(new PropertyChangedCallback(OnItemsSourcePropertyChanged)));

        public static DependencyProperty PathStyleProperty = DependencyProperty.Register("PathStyle",
            typeof(Style),
            typeof(MapLayer),
            null);
        #endregion

        /// <summary>
        /// These flags are set once the shapes or records of the current load are in. The web
        /// handlers use them to decide whether a .dbf applies now or waits in _dbfStream.
        /// </summary>
        private bool _shpLoaded;
        private bool _dbfLoaded;
        /// <summary>
        /// Holds a .dbf that finished downloading before its shapefile, until
        /// ShpDownloader_OpenReadCompleted applies it.
        /// </summary>
        private Stream _dbfStream;
        private ObservableCollection<Brush> _bubbleFillBrushes;
        private ObservableCollection<Brush> _fillBrushes;
        private ObservableCollection<MapItem> _items;
        private Map _map;
        private ObservableCollection<MapItem> _selectedItems;
        private Visibility _visibility;

        /// <summary>
        /// Advances on every GetPaletteFillColor call and is never reset, so successive callers
        /// receive successive palette colours.
        /// </summary>
        private int paletteFillIndex = 0;
        #region Event Methods

        /// <summary>
        /// Unsubscribes from the old source before reloading, so its later changes no longer reach
        /// the items. LoadDataFromItemsSource reads the new value through the property, and the new
        /// source is then watched if it raises change notifications.
        /// </summary>
        static void OnItemsSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var layer = o as MapLayer;
            if (layer == null) return;

            if (layer._itemsSourceINotifyCollectionChanged != null)
            {
                layer._itemsSourceINotifyCollectionChanged.CollectionChanged -= layer._itemsSourceINotifyCollectionChanged_CollectionChanged;
            }

            layer.LoadDataFromItemsSource();

            layer._itemsSourceINotifyCollectionChanged = e.NewValue as System.Collections.Specialized.INotifyCollectionChanged;
            if (layer._itemsSourceINotifyCollectionChanged != null)
            {
                layer._itemsSourceINotifyCollectionChanged.CollectionChanged += layer._itemsSourceINotifyCollectionChanged_CollectionChanged;
            }
        }

        System.Collections.Specialized.INotifyCollectionChanged _itemsSourceINotifyCollectionChanged;
        /// <summary>
        /// Additions and removals are applied per data item; any other change, such as replace,
        /// move or reset, rebuilds everything.
        /// </summary>
        void _itemsSourceINotifyCollectionChanged_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (object dataItem in e.NewItems)
                    {
                        LoadDataFromItemsSource(dataItem);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (object dataItem in e.OldItems)
                    {
                        ClearDataFromItemsSource(dataItem);
                    }
                }
            }
            else
            {
                LoadDataFromItemsSource();
            }
        }

        /// <summary>
        /// A Reset carries no old items, so every item is unstyled; any new items are then styled
        /// as selected.
        /// </summary>
        void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Need to take everything out since we don't know what the selected items used to be
                foreach (MapItem mi in Items)
                {
                    mi.UpdateSelectedStyle(false);
                }
            }
            else if (e.OldItems != null)
            {
                foreach (MapItem mi in e.OldItems)
                {
                    mi.UpdateSelectedStyle(false);
                }
            }

            if (e.NewItems != null)
            {
                foreach (MapItem mi in e.NewItems)
                {
                    mi.UpdateSelectedStyle(true);
                }
            }
        }
        #endregion

        #region Property Changed Methods
        /// <summary>
        /// Raised after all .dbf records are applied; DataLoadedForItem fires before it, once per
        /// matched record.
        /// </summary>
        public event EventHandler<System.EventArgs> DataLoaded;

        public event EventHandler<MapItemEventArgs> DataLoadedForItem;

        public event EventHandler<MapItemEventArgs> ItemClick;

        public event EventHandler<MapItemEventArgs> ItemDoubleClick;

        /// <summary>
        /// Raised for each shape as LoadShp appends it; ItemsLoaded follows once the whole file is
        /// read.
        /// </summary>
        public event EventHandler<MapItemEventArgs> ItemLoaded;

        public event EventHandler<MapItemEventArgs> ItemMouseEnter;

        public event EventHandler<MapItemEventArgs> ItemMouseLeave;

        public event EventHandler<MapItemEventArgs> ItemRendered;

        public event EventHandler<System.EventArgs> ItemsLoaded;

        public event EventHandler<System.EventArgs> ItemsRendered;

        public event EventHandler<System.EventArgs> ItemSelectionChanged;

        #endregion
    }

}
