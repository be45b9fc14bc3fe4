/*
 * Groups data items into a tree of DataHierarchyNode objects and supplies the labels that decide
 * which group each item joins. A date level maps each item's DateTime property to the TimeNode
 * interval that contains it, building and caching a window of intervals per TimeUnit from the
 * hierarchy's TimeContext. A property level uses the grouping property's value itself as the
 * label. Changing the controlling dependency properties invalidates the owning hierarchy so its
 * data set is rebuilt. Nodes get parent links through DataHierarchyNodes.Add, inherit their
 * hierarchy from the parent, and offer two depth-first walks: one over subnodes down to a relative
 * depth, and one over the input items held by leaf nodes.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
  public class DataHierarchyLevelDateTime : DataHierarchyLevel
  {
    /// <summary>
    /// Reflection lookup cached for itemType; both are refreshed together in GetLabel whenever an
    /// item of a different runtime type arrives, so input that alternates types repeats the lookup
    /// at each switch.
    /// </summary>
    private System.Reflection.PropertyInfo propertyInfo;
    private System.Type itemType;
    private TimeUnit _TimeUnit;
    public string DatePropertyName
    {
      get
      {
        return this.GetValue(DataHierarchyLevelDateTime.DatePropertyNameProperty) as string;
      }
      set
      {
        this.SetValue(DataHierarchyLevelDateTime.DatePropertyNameProperty, value);
      }
    }
    public static readonly System.Windows.DependencyProperty DatePropertyNameProperty = System.Windows.DependencyProperty.Register(
           "DatePropertyName", 
           typeof (string), 
           typeof (DataHierarchyLevelDateTime), 
           new System.Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(DataHierarchyLevelDateTime.OnDatePropertyNameChanged)));
    /// <summary>
    /// Invalidates both the levels and the data set, since the date property decides every item's
    /// node; does nothing until the level is attached to a hierarchy.
    /// </summary>
    private static void OnDatePropertyNameChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      DataHierarchyLevelDateTime dataHierarchyLevelDateTime = o as DataHierarchyLevelDateTime;
      if (dataHierarchyLevelDateTime == null || dataHierarchyLevelDateTime.Hierarchy == null)
        return;
      dataHierarchyLevelDateTime.itemType = null;
      dataHierarchyLevelDateTime.Hierarchy.InvalidateLevels();
      dataHierarchyLevelDateTime.Hierarchy.InvalidateDataSet("OnDatePropertyNameChanged");
    }
    /// <summary>
    /// Falls back to the hierarchy's DatePropertyName when this level leaves its own unset and the
    /// hierarchy is a DataHierarchyDateTime; otherwise it returns the level's own value, which may
    /// be null.
    /// </summary>
    internal string ActualDatePropertyName
    {
      get
      {
        if (this.DatePropertyName == null && this.Hierarchy is DataHierarchyDateTime)
          return (this.Hierarchy as DataHierarchyDateTime).DatePropertyName;
        else
          return this.DatePropertyName;
      }
    }
    public TimeUnit TimeUnit
    {
      get
      {
        return this._TimeUnit;
      }
      set
      {
        // Setting the unit also sets Id to the enum name, so TimeUnit.Month gives Id "Month".
        this._TimeUnit = value;
        this.Id = value.ToString();
      }
    }
    public override object GetLabel(object inputDataItem)
    {
      if (inputDataItem.GetType() != this.itemType)
      {
        this.itemType = inputDataItem.GetType();
        this.propertyInfo = this.itemType.GetProperty(this.ActualDatePropertyName);
      }
      System.DateTime dateTime;
      // Any failure reading or unboxing the value, including a property that was not found and
      // left propertyInfo null, is reported as the same not-DateTime exception.
      try
      {
        dateTime = (System.DateTime) this.propertyInfo.GetValue(inputDataItem, null);
      }
      catch
      {
        throw new System.Exception("Data hierarchy error: property '" + this.ActualDatePropertyName + "' in type '" + this.itemType.Name + "' is not DateTime.");
      }
      TimeNode timeNode = this.GetTimeNode(dateTime);
      // Intervals are half-open, Start <= dateTime < End, so a date equal to one node's End
      // belongs to the next node; any other result is rejected.
      if (!(timeNode.Start <= dateTime) || !(dateTime < timeNode.End))
        throw new System.Exception("Node casche implementation error, returned node [" + timeNode.Start + ", " + timeNode.End + "] for date " + dateTime.ToString());
      return timeNode;
    }
    /// <summary>
    /// Holds one node array per TimeUnit. Only the latest window per unit is kept: a date outside
    /// it replaces the entry rather than adding another.
    /// </summary>
    private System.Collections.Generic.Dictionary<ComponentArt.Win.DataVisualization.Common.TimeUnit, ComponentArt.Win.DataVisualization.Common.TimeNode[]> cashedTimeNodes = new System.Collections.Generic.Dictionary<ComponentArt.Win.DataVisualization.Common.TimeUnit, ComponentArt.Win.DataVisualization.Common.TimeNode[]>();
    private TimeNode GetTimeNode(System.DateTime dateTime)
    {
      TimeNode[] array = null;
      // A cached array is reused only when dateTime lies in [first Start, last End); otherwise it
      // is dropped and rebuilt around this date.
      if (this.cashedTimeNodes.TryGetValue(this.TimeUnit, out array) && (dateTime < array[0].Start || dateTime >= array[array.Length - 1].End))
        array = null;
      if (array == null)
      {
        System.DateTime minDateTime = new System.DateTime();
        System.DateTime maxDateTime = new System.DateTime();
        // Each unit gets a window centred on dateTime that is wide enough to hold many nodes; for
        // example, Day spans 100 days on either side. Nearby later dates then hit the cache. Root
        // uses a zero-width span.
        switch (this.TimeUnit)
        {
          case TimeUnit.Root:
            minDateTime = dateTime;
            maxDateTime = dateTime;
            break;
          case TimeUnit.Decade:
            minDateTime = dateTime.AddYears(-50);
            maxDateTime = dateTime.AddYears(50);
            break;
          case TimeUnit.Year:
            minDateTime = dateTime.AddYears(-10);
            maxDateTime = dateTime.AddYears(10);
            break;
          case TimeUnit.Quarter:
            minDateTime = dateTime.AddMonths(-20);
            maxDateTime = dateTime.AddMonths(20);
            break;
          case TimeUnit.Month:
            minDateTime = dateTime.AddMonths(-50);
            maxDateTime = dateTime.AddMonths(50);
            break;
          case TimeUnit.Week:
            minDateTime = dateTime.AddMonths(-10);
            maxDateTime = dateTime.AddMonths(10);
            break;
          case TimeUnit.Day:
            minDateTime = dateTime.AddDays(-100.0);
            maxDateTime = dateTime.AddDays(100.0);
            break;
          case TimeUnit.Hour:
            minDateTime = dateTime.AddHours(-50.0);
            maxDateTime = dateTime.AddHours(50.0);
            break;
          case TimeUnit.Minute:
            minDateTime = dateTime.AddMinutes(-50.0);
            maxDateTime = dateTime.AddMinutes(50.0);
            break;
          case TimeUnit.Second:
            minDateTime = dateTime.AddSeconds(-50.0);
            maxDateTime = dateTime.AddSeconds(50.0);
            break;
          case TimeUnit.Millisecond:
            minDateTime = dateTime.AddSeconds(-0.5);
            maxDateTime = dateTime.AddSeconds(0.5);
            break;
          case TimeUnit.Microsecond:
            minDateTime = dateTime.AddMilliseconds(-1.0);
            maxDateTime = dateTime.AddMilliseconds(1.0);
            break;
        }
        // The TimeLevel for this unit comes from the hierarchy's TimeContext; a null entry means
        // that context has no level for the unit.
        TimeLevel timeLevel = this.Hierarchy.TimeContext.LevelMap[this.TimeUnit];
        if (timeLevel == null)
          throw new System.Exception(string.Concat("TimeUnit '", this.TimeUnit, "' is not supported."));
        array = timeLevel.GetNodes(this.Hierarchy.TimeContext, minDateTime, maxDateTime);
        this.cashedTimeNodes[this.TimeUnit] = array;
      }
      int nodeCount = array.Length;
      // Guesses the index by linear interpolation over the array's whole span in days. With 100
      // equal nodes covering 100 days, a date 37.5 days after the first Start gives 37. Truncation
      // and uneven node lengths such as months make this only a starting point.
      int estimatedIndex = (int) ((dateTime - array[0].Start).TotalDays / (array[nodeCount - 1].End - array[0].Start).TotalDays * (double) array.Length);
      // Clamps the guess into 0..nodeCount-1 so the walks below start on a valid element.
      int nodeIndex = System.Math.Max(0, System.Math.Min(nodeCount - 1, estimatedIndex));
      int foundIndex;
      // If the guessed node starts at or before the date, step forward past nodes that end at or
      // before it. Otherwise, step back until a node starts at or before it. Both walks stop at
      // the array ends.
      if (array[nodeIndex].Start <= dateTime)
      {
        while (array[nodeIndex].End <= dateTime && nodeIndex < nodeCount - 1)
          ++nodeIndex;
        foundIndex = nodeIndex;
      }
      else
      {
        while (array[nodeIndex].Start > dateTime && nodeIndex > 0)
          --nodeIndex;
        foundIndex = nodeIndex;
      }
      return array[foundIndex];
    }
  }
  public class DataHierarchyLevelPropertyGrouping : DataHierarchyLevel
  {
    private System.Type dataType;
    private GenericPropertyInfo propertyInfo;
    public string GroupingProperty
    {
      get
      {
        return this.GetValue(DataHierarchyLevelPropertyGrouping.GroupingPropertyProperty) as string;
      }
      set
      {
        this.SetValue(DataHierarchyLevelPropertyGrouping.GroupingPropertyProperty, value);
      }
    }
    public static readonly System.Windows.DependencyProperty GroupingPropertyProperty = System.Windows.DependencyProperty.Register(
           "GroupingProperty", 
           typeof (string), 
           typeof (DataHierarchyLevelPropertyGrouping), 
           new System.Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(DataHierarchyLevelPropertyGrouping.OnGroupingPropertyChanged)));
    /// <summary>
    /// Clearing dataType forces the next GetLabel call to rebuild the GenericPropertyInfo for the
    /// new property name before the data set is invalidated.
    /// </summary>
    private static void OnGroupingPropertyChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      DataHierarchyLevelPropertyGrouping propertyGrouping = o as DataHierarchyLevelPropertyGrouping;
      if (propertyGrouping.Hierarchy == null)
        return;
      propertyGrouping.dataType = null;
      propertyGrouping.Hierarchy.InvalidateDataSet("OnGroupingPropertyChanged");
    }
    public string GroupingPropertyName
    {
      get
      {
        return this.GetValue(DataHierarchyLevelPropertyGrouping.GroupingPropertyNameProperty) as string;
      }
      set
      {
        this.SetValue(DataHierarchyLevelPropertyGrouping.GroupingPropertyNameProperty, value);
      }
    }
    public static readonly System.Windows.DependencyProperty GroupingPropertyNameProperty = System.Windows.DependencyProperty.Register(
           "GroupingPropertyName", 
           typeof (string), 
           typeof (DataHierarchyLevelPropertyGrouping), 
           new System.Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(DataHierarchyLevelPropertyGrouping.OnGroupingPropertyNameChanged)));
    private static void OnGroupingPropertyNameChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
    {
    }
    /// <summary>
    /// Declares a First aggregation on the grouping property, so an aggregated group carries the
    /// grouping value of its first item.
    /// </summary>
    public override System.Collections.ObjectModel.Collection<ComponentArt.Win.DataVisualization.Common.DataHierarchyAggregationRule> GetImpliedAggregationRules()
    {
      return new System.Collections.ObjectModel.Collection<DataHierarchyAggregationRule>()
      {
        new DataHierarchyAggregationRule()
        {
          Rule = AggregationKind.First, 
          PropertyName = this.GroupingProperty
        }
      };
    }
    /// <summary>
    /// Rebuilds the GenericPropertyInfo only when the item's runtime type changes, then returns the
    /// grouping property's value as the label.
    /// </summary>
    public override object GetLabel(object inputDataItem)
    {
      if (inputDataItem.GetType() != this.dataType)
      {
        this.dataType = inputDataItem.GetType();
        this.propertyInfo = new GenericPropertyInfo(this.GroupingProperty);
        if (this.propertyInfo == null)
          throw new System.Exception("Grouping property '" + this.GroupingProperty + "' does not exist in '" + this.dataType.Name + "' type of input data.");
      }
      return this.propertyInfo.GetValue(inputDataItem);
    }
  }
  public class DataHierarchyNode : System.Windows.DependencyObject
  {
    public static readonly System.Windows.DependencyProperty ExpandedProperty = System.Windows.DependencyProperty.Register(
           "Expanded", 
           typeof (bool), 
           typeof (DataHierarchyNode), 
           new System.Windows.PropertyMetadata(false, new System.Windows.PropertyChangedCallback(DataHierarchyNode.OnExpandedChanged)));
    private const double defaultLeafWidth = 1.0;
    private DataHierarchy hierarchy;
    private string caption;
    /// <summary>
    /// Null means the width is derived from the children; assigning NaN to Width returns to that
    /// state.
    /// </summary>
    private double? width;
    /// <summary>
    /// Children is created pointing back at this node so Add can set each child's Parent. Expanded
    /// is set true, overriding the metadata default of false; Children is still empty here, so the
    /// change callback invalidates nothing.
    /// </summary>
    public DataHierarchyNode()
    {
      this.Children = new DataHierarchyNodes()
      {
        ParentNode = this
      };
      this.InputDataCollection = new System.Collections.ObjectModel.Collection<object>();
      this.Expanded = true;
    }
    /// <summary>
    /// A leaf counts as 1.0, and a node sums its children recursively. A node with two leaves and
    /// one child set to 2.5 has Width 4.5. An explicit width overrides the sum even on a node with
    /// children.
    /// </summary>
    public virtual double Width
    {
      get
      {
        if (this.width.HasValue)
          return this.width.Value;
        if (this.Children.Count == 0)
          return defaultLeafWidth;
        double total = 0.0;
        for (int index = 0; index < this.Children.Count; ++index)
          total += this.Children[index].Width;
        return total;
      }
      set
      {
        if (double.IsNaN(value))
          this.width = new double?();
        else
          this.width = new double?(value);
      }
    }
    public virtual object XMinimum { get; set; }
    public virtual object XMaximum { get; set; }
    public object Label { get; set; }
    public bool Expanded
    {
      get
      {
        return (bool) this.GetValue(DataHierarchyNode.ExpandedProperty);
      }
      set
      {
        this.SetValue(DataHierarchyNode.ExpandedProperty, value);
      }
    }
    /// <summary>
    /// The change only matters when the node has children and belongs to a hierarchy; in that case
    /// the hierarchy rebuilds its data set.
    /// </summary>
    private static void OnExpandedChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      DataHierarchyNode dataHierarchyNode = o as DataHierarchyNode;
      if (dataHierarchyNode.Children.Count <= 0 || dataHierarchyNode.Hierarchy == null)
        return;
      dataHierarchyNode.Hierarchy.InvalidateDataSet("OnExpandedChanged");
    }
    public object InputData { get; internal set; }
    public System.Collections.ObjectModel.Collection<object> InputDataCollection { get; private set; }
    /// <summary>
    /// Precedence is the explicit caption, then Label.ToString(), then the empty string.
    /// </summary>
    public virtual string Caption
    {
      get
      {
        if (this.caption != null)
          return this.caption;
        if (this.Label != null)
          return this.Label.ToString();
        return "";
      }
      set
      {
        this.caption = value;
      }
    }
    public DataHierarchyNode Parent { get; set; }
    public DataHierarchyNodes Children { get; private set; }
    /// <summary>
    /// The root at Depth 0 has no level; a node at depth d belongs to Levels[d - 1], so the root's
    /// direct children map to the first level.
    /// </summary>
    public DataHierarchyLevel Level
    {
      get
      {
        if (this.Depth != 0)
          return this.Hierarchy.Levels[this.Depth - 1];
        return null;
      }
    }
    public bool HasChildren
    {
      get
      {
        if (this.Children != null)
          return this.Children.Count > 0;
        return false;
      }
    }
    /// <summary>
    /// Labels are compared with object ==, which compares references, so only the same label
    /// instance matches.
    /// </summary>
    public DataHierarchyNode GetChild(object label)
    {
      if (this.HasChildren)
      {
        for (int index = 0; index < this.Children.Count; ++index)
        {
          if (this.Children[index].Label == label)
            return this.Children[index];
        }
      }
      return null;
    }
    /// <summary>
    /// Computed by walking Parent links on every read, so the cost grows with depth.
    /// </summary>
    public int Depth
    {
      get
      {
        if (this.Parent == null)
          return 0;
        else
          return this.Parent.Depth + 1;
      }
    }
    /// <summary>
    /// A node without its own hierarchy takes its parent's on first read and caches it; later
    /// reparenting does not change a value that is already cached.
    /// </summary>
    public DataHierarchy Hierarchy
    {
      get
      {
        if (this.hierarchy == null && this.Parent != null)
          this.hierarchy = this.Parent.Hierarchy;
        return this.hierarchy;
      }
      set
      {
        this.hierarchy = value;
      }
    }
    /// <summary>
    /// Overloaded so that == and != on nodes go through Eq, including the null checks elsewhere in
    /// this code.
    /// </summary>
    public static bool operator ==(DataHierarchyNode x, DataHierarchyNode y)
    {
      return DataHierarchyNode.Eq(x, y);
    }
    public static bool operator !=(DataHierarchyNode x, DataHierarchyNode y)
    {
      return !DataHierarchyNode.Eq(x, y);
    }
    /// <summary>
    /// Two nulls are equal, and one null is not. Nodes whose labels are both TimeNode are equal
    /// when Start and End match, so two distinct nodes for the same period compare equal. All other
    /// nodes compare by reference.
    /// </summary>
    private static bool Eq(object x, object y)
    {
      DataHierarchyNode dataHierarchyNode1 = x as DataHierarchyNode;
      DataHierarchyNode dataHierarchyNode2 = y as DataHierarchyNode;
      if (object.ReferenceEquals(dataHierarchyNode1, null) && object.ReferenceEquals(dataHierarchyNode2, null))
        return true;
      if (object.ReferenceEquals(dataHierarchyNode1, null) || object.ReferenceEquals(dataHierarchyNode2, null))
        return false;
      if (dataHierarchyNode1.Label is TimeNode && dataHierarchyNode2.Label is TimeNode)
        return (dataHierarchyNode1.Label as TimeNode).Start == (dataHierarchyNode2.Label as TimeNode).Start && (dataHierarchyNode1.Label as TimeNode).End == (dataHierarchyNode2.Label as TimeNode).End;
      return object.ReferenceEquals(dataHierarchyNode1, dataHierarchyNode2);
    }
    /// <summary>
    /// Each call returns a fresh lazy walk; the tree is read only as enumeration advances.
    /// </summary>
    public System.Collections.IEnumerable GetInputItems()
    {
      return new InputItemsEnumerable(this);
    }
    public System.Collections.IEnumerable GetSubnodes(int relativeDepth)
    {
      return new SubnodesEnumerable(this, relativeDepth);
    }
  }
  internal class SubnodesEnumerable : System.Collections.IEnumerable
  {
    private DataHierarchyNode node;
    private int relativeDepth;
    public SubnodesEnumerable(DataHierarchyNode node, int relativeDepth)
    {
      this.node = node;
      this.relativeDepth = relativeDepth;
    }
    public System.Collections.IEnumerator GetEnumerator()
    {
      return new SubnodesEnumerator(this.node, this.relativeDepth);
    }
  }
  internal class SubnodesEnumerator : System.Collections.IEnumerator
  {
    private DataHierarchyNode rootNode;
    private DataHierarchyNode currentNode;
    private object current;
    /// <summary>
    /// Positioning is deferred to the first MoveNext, which places the walk on rootNode.
    /// </summary>
    private bool isReset;
    /// <summary>
    /// depthIndex is the current node's depth below rootNode; levelIndex[d] is the current
    /// ancestor's position among its siblings at depth d.
    /// </summary>
    private int depthIndex;
    private int[] levelIndex;
    private int relativeDepth;
    public SubnodesEnumerator(DataHierarchyNode node, int relativeDepth)
    {
      // A negative depth is treated as unlimited, so the walk yields every leaf under the node.
      this.relativeDepth = relativeDepth >= 0 ? relativeDepth : int.MaxValue;
      // Requires node.Hierarchy to be set; there is one slot for each depth a node can reach below
      // the root.
      this.levelIndex = new int[node.Hierarchy.Levels.Count + 1];
      this.rootNode = node;
      this.Reset();
    }
    public object Current
    {
      get
      {
        return this.current;
      }
    }
    /// <summary>
    /// Pre-order, depth-first walk that yields a node when it is exactly relativeDepth below the
    /// root, or when it is a leaf above that depth. For relativeDepth 1 under a root with children
    /// A (which has children) and B, it yields A, then B. relativeDepth 0 yields only the root, and
    /// a childless root with relativeDepth above 0 yields nothing.
    /// </summary>
    public bool MoveNext()
    {
      if (this.isReset)
      {
        this.isReset = false;
        this.currentNode = this.rootNode;
        if (this.relativeDepth == 0)
        {
          this.current = this.currentNode;
          return true;
        }
      }
      while (this.currentNode != null)
      {
        // Descends to the first child while the walk is still above the target depth.
        if (this.currentNode.HasChildren && this.depthIndex < this.relativeDepth)
        {
          ++this.depthIndex;
          this.levelIndex[this.depthIndex] = 0;
          this.currentNode = this.currentNode.Children[0];
          // Stops on this child if it reached the target depth or has nothing below it; otherwise
          // the outer loop keeps descending.
          if (this.depthIndex == this.relativeDepth || !this.currentNode.HasChildren)
          {
            this.current = this.currentNode;
            return true;
          }
        }
        else
        {
          // Backtracks by trying the next sibling at this depth; when none are left, it climbs to
          // the parent and repeats. Reaching rootNode ends the walk, so siblings of the starting
          // node are never visited.
          while (this.depthIndex >= 0)
          {
            if (this.currentNode == this.rootNode)
              return false;
            DataHierarchyNodes childrenNodes = this.currentNode.Parent.Children;
            ++this.levelIndex[this.depthIndex];
            if (this.levelIndex[this.depthIndex] < childrenNodes.Count)
            {
              this.currentNode = childrenNodes[this.levelIndex[this.depthIndex]];
              if (this.depthIndex == this.relativeDepth || !this.currentNode.HasChildren)
              {
                this.current = this.currentNode;
                return true;
              }
              // A sibling that has children and lies above the target depth is not yielded;
              // breaking out lets the outer loop descend into it.
              break;
            }
            this.currentNode = this.currentNode.Parent;
            --this.depthIndex;
          }
        }
      }
      return false;
    }
    public void Reset()
    {
      this.current = null;
      this.depthIndex = 0;
      // Slot 0 belongs to rootNode, which never steps to a sibling; the rootNode check in MoveNext
      // ends the walk before that slot is read.
      this.levelIndex[0] = int.MaxValue;
      this.isReset = true;
    }
  }
  internal class InputItemsEnumerable : System.Collections.IEnumerable
  {
    private DataHierarchyNode node;
    public InputItemsEnumerable(DataHierarchyNode node)
    {
      this.node = node;
    }
    public System.Collections.IEnumerator GetEnumerator()
    {
      return new InputItemsEnumerator(this.node);
    }
  }
  internal class InputItemsEnumerator : System.Collections.IEnumerator
  {
    private DataHierarchyNode rootNode;
    private DataHierarchyNode currentNode;
    private object current;
    /// <summary>
    /// depthIndex starts at -1 for rootNode, so its children are at depth 0 and levelIndex[0]
    /// indexes among them.
    /// </summary>
    private int depthIndex;
    private int itemIndex;
    private int[] levelIndex;
    public InputItemsEnumerator(DataHierarchyNode node)
    {
      this.levelIndex = new int[node.Hierarchy.Levels.Count + 1];
      this.rootNode = node;
      this.Reset();
    }
    public object Current
    {
      get
      {
        return this.current;
      }
    }
    /// <summary>
    /// Yields the InputDataCollection items of every leaf under rootNode in depth-first order.
    /// Items on nodes with children are skipped, and a childless rootNode yields its own items.
    /// Expanded is not consulted, so collapsed branches are walked too. For a root with leaves L1
    /// (items a, b) and L2 (no items), the walk yields a, then b, then ends.
    /// </summary>
    public bool MoveNext()
    {
      while (this.currentNode != null)
      {
        if (this.currentNode.Children != null && this.currentNode.Children.Count > 0)
        {
          ++this.depthIndex;
          this.levelIndex[this.depthIndex] = 0;
          this.currentNode = this.currentNode.Children[0];
          // Set to -1 so the next pass's increment reads item 0 of the node just entered.
          this.itemIndex = -1;
        }
        else
        {
          ++this.itemIndex;
          if (this.currentNode.InputDataCollection != null && this.currentNode.InputDataCollection.Count > this.itemIndex)
          {
            this.current = this.currentNode.InputDataCollection[this.itemIndex];
            return true;
          }
          // Moves to the next sibling, or climbs and retries; climbing out of rootNode's children
          // leaves depthIndex at -1, which ends the walk.
          while (this.depthIndex >= 0)
          {
            DataHierarchyNodes childrenNodes = this.currentNode.Parent.Children;
            ++this.levelIndex[this.depthIndex];
            if (this.levelIndex[this.depthIndex] < childrenNodes.Count)
            {
              this.currentNode = childrenNodes[this.levelIndex[this.depthIndex]];
              break;
            }
            if (this.currentNode == this.rootNode)
              return false;
            this.currentNode = this.currentNode.Parent;
            --this.depthIndex;
          }
          if (this.depthIndex < 0)
            return false;
          this.itemIndex = -1;
        }
      }
      return false;
    }
    public void Reset()
    {
      this.current = null;
      this.depthIndex = -1;
      this.itemIndex = -1;
      this.currentNode = this.rootNode;
    }
  }
  public class DataHierarchyNodes
  {
    internal DataHierarchyNode ParentNode { get; set; }
    private System.Collections.ObjectModel.Collection<DataHierarchyNode> nodes = new System.Collections.ObjectModel.Collection<DataHierarchyNode>();
    public int Count
    {
      get
      {
        return this.nodes.Count;
      }
    }
    /// <summary>
    /// Out-of-range indexes return null instead of throwing.
    /// </summary>
    public DataHierarchyNode this[int index]
    {
      get
      {
        if (index >= this.Count || index < 0)
          return null;
        return this.nodes[index];
      }
    }
    public void Clear()
    {
      this.nodes.Clear();
    }
    /// <summary>
    /// Sets the node's Parent to the owning node; Depth, Level and Hierarchy inheritance all climb
    /// through these links.
    /// </summary>
    public void Add(DataHierarchyNode node)
    {
      node.Parent = this.ParentNode;
      this.nodes.Add(node);
    }
    public void Remove(DataHierarchyNode node)
    {
      node.Parent = null;
      this.nodes.Remove(node);
    }
    /// <summary>
    /// An out-of-range index skips the Parent reset but still reaches Collection.RemoveAt, which
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public void RemoveAt(int index)
    {
      DataHierarchyNode dataHierarchyNode = this[index];
      if (dataHierarchyNode != null)
        dataHierarchyNode.Parent = null;
      this.nodes.RemoveAt(index);
    }
  }
}
