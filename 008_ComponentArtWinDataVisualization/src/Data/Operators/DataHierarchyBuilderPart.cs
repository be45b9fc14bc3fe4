/*
 * Builds a data hierarchy from an input data source and publishes it on the Output point. Its
 * input points are TimeContext, DateField, Input and Levels, and AggregationRules is a plain
 * collection set in code or markup. Changing an input does not rebuild anything by itself: each
 * change callback only casts the part. The hierarchy is rebuilt only when EnsureConsistency runs.
 * A non-empty DateField selects a date-based hierarchy, and the remaining settings are copied onto
 * whichever hierarchy was chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Parts;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Data.Operators
{
    /// <summary>
    /// Values pass in and out through connection points managed by PartImplementation; the Grid
    /// base only hosts the part in the visual tree.
    /// </summary>
    public class DataHierarchyBuilderPart: Grid, IPart, INotifyPropertyChanged
    {
        public DataHierarchyBuilderPart()
            : base()
        {
            // Starts empty so rules can be added before the first build; the getter never returns
            // null unless a caller overwrites it.
            AggregationRules = new Collection<DataHierarchyAggregationRule>();
        }


        /// <summary>
        /// Declared as part input points, not WPF dependency properties, so values can arrive over
        /// connections from other parts.
        /// </summary>
        public static readonly InputProperty TimeContextProperty = InputProperty.DeclareInputProperty
            ("TimeContext", typeof(DataHierarchyBuilderPart), OnTimeContextChanged, null);

        /// <summary>
        /// Gets or sets the associated Time Context
        /// </summary>
        public TimeContext TimeContext
        {
            // Resolves to the private InputProperty overload, so the value comes from the
            // connection point rather than the dependency-property store.
            get { return (TimeContext)GetValue(TimeContextProperty); }
            set { SetValue(TimeContextProperty, value); }
        }

        private static void OnTimeContextChanged(object part, ConnectionPoint point, object oldValue, object newValue)
        {
            // The cast runs, but nothing is rebuilt here; a new TimeContext takes effect at the
            // next EnsureConsistency.
            DataHierarchyBuilderPart controller = (DataHierarchyBuilderPart)part;
        }


        public static readonly InputProperty DateFieldProperty = InputProperty.DeclareInputProperty
            ("DateField", typeof(DataHierarchyBuilderPart), OnDateFieldChanged, null);

        public string DateField
        {
            // The name of the date property on each source item; a non-empty value switches the
            // build to a date-based hierarchy.
            get { return (string)GetValue(DateFieldProperty); }
            set { SetValue(DateFieldProperty, value); }
        }

        private static void OnDateFieldChanged(object part, ConnectionPoint point, object oldValue, object newValue)
        {
            DataHierarchyBuilderPart controller = (DataHierarchyBuilderPart)part;
        }


        /// <summary>
        /// Carries the raw data source; a null value makes EnsureConsistency leave Output
        /// untouched.
        /// </summary>
        public static readonly InputProperty InputProperty = InputProperty.DeclareInputProperty
            ("Input", typeof(DataHierarchyBuilderPart), OnInputChanged, null);

        public object Input
        {
            get { return GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        private static void OnInputChanged(object part, ConnectionPoint point, object oldValue, object newValue)
        {
            DataHierarchyBuilderPart controller = (DataHierarchyBuilderPart)part;
        }

        public static readonly InputProperty LevelsProperty = InputProperty.DeclareInputProperty
            ("Levels", typeof(DataHierarchyBuilderPart), OnLevelsChanged, null);

        public DataHierarchyLevelCollection Levels
        {
            // Optional level definitions; when null, the new hierarchy keeps whatever levels it
            // starts with.
            get { return (DataHierarchyLevelCollection)GetValue(LevelsProperty); }
            set { SetValue(LevelsProperty, value); }
        }

        private static void OnLevelsChanged(object part, ConnectionPoint point, object oldValue, object newValue)
        {
            DataHierarchyBuilderPart controller = (DataHierarchyBuilderPart)part;
        }

        /// <summary>
        /// Private setter: callers fill or clear this collection but cannot replace it.
        /// </summary>
        public Collection<DataHierarchyAggregationRule> AggregationRules { get; private set; }

        /// <summary>
        /// The only output point; it is written once per successful EnsureConsistency.
        /// </summary>
        public static readonly OutputProperty OutputProperty = OutputProperty.DeclareOutputProperty
            ("Output", typeof(DataHierarchyBuilderPart), OnOutputChanged, null);

        public DataHierarchy Output
        {
            get { return (DataHierarchy)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        private static void OnOutputChanged(object part, ConnectionPoint point, object oldValue, object newValue)
        {
            DataHierarchyBuilderPart controller = (DataHierarchyBuilderPart)part;
        }


        /// <summary>
        /// Builds a fresh hierarchy on every call instead of updating the previous one.
        /// </summary>
        public void EnsureConsistency()
        {
            object input = Input;
            if (input == null)
            {
                // With no input, Output keeps its previous value instead of being cleared.
                return;
            }
            DataHierarchy output = null;
            // For example, DateField "OrderDate" yields a DataHierarchyDateTime reading OrderDate
            // from each item, while null or "" yields a plain DataHierarchy.
            if (!string.IsNullOrEmpty(DateField))
            {
                DataHierarchyDateTime dateHierarchyResult = new DataHierarchyDateTime();
                dateHierarchyResult.DatePropertyName = DateField;
                // A null TimeContext leaves the date hierarchy's own default in place instead of
                // assigning null.
                if (TimeContext != null)
                {
                    dateHierarchyResult.TimeContext = TimeContext;
                }
                output = dateHierarchyResult;
            }
            else
            {
                output = new DataHierarchy();
            }
            if (Levels != null)
            {
                output.Levels = Levels;
            }
            // This part's rules collection is handed to the hierarchy, so later edits to
            // AggregationRules are not snapshotted here.
            output.AggregationRules = AggregationRules;
            // The data source is assigned after levels and rules, so the hierarchy has its full
            // configuration when it receives data.
            output.DataSource = Input;
            // Publishing through the Output setter stores the value on the output point and raises
            // PropertyChanged.
            Output = output;
        }

        // Implementation

        PartImplementation _partImplementation;
        /// <summary>
        /// A separate collection from Connections, which comes from PartImplementation; it is
        /// exposed only through Connections2.
        /// </summary>
        Collection<Connection> connections = new Collection<Connection>();

        public PartImplementation PartImplementation
        {
            get
            {
                if (_partImplementation == null)
                {
                    // Lazily created once and shared by every delegating member below.
                    _partImplementation = new PartImplementation(this);
                }
                return _partImplementation;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        
        /// <summary>
        /// Sets an input property's value.
        /// Fires an event if the input value has changed.
        /// </summary>
        /// <param name="inputProperty">InputProperty to be set</param>
        /// <param name="value">new value</param>
        private void SetValue(InputProperty inputProperty, Object value)
        {
            // All reads and writes of the declared input and output properties go through these
            // overloads, so PartImplementation is the single store.
            PartImplementation.SetValue(inputProperty, value);
        }
        /// <summary>
        /// Gets the value of the given input property.
        /// (If there is a connected point on the inpupt or the output of the supplying part
        /// this value will be returned.)
        /// </summary>
        /// <param name="inputProperty">InputProperty to be retrieved</param>
        /// <returns>Value of the input property</returns>
        private object GetValue(InputProperty inputProperty)
        {
            return PartImplementation.GetValue(inputProperty);
        }

        /// <summary>
        /// Sets an output property's value and notifies all the observers.
        /// </summary>
        /// <param name="outputProperty">OutputProperty to be set</param>
        /// <param name="value">new value</param>
        private void SetValue(OutputProperty outputProperty, Object value)
        {
            // The value is stored first and PropertyChanged fires afterwards, so listeners read
            // the updated output.
            PartImplementation.SetValue(outputProperty, value);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(outputProperty.PropertyName));
            }

        }

        /// <summary>
        /// Gets the value of the given output property.
        /// </summary>
        /// <param name="outputProperty">OutputProperty to be retrieved</param>
        /// <returns>Value of the output property</returns>
        private object GetValue(OutputProperty outputProperty)
        {
            return PartImplementation.GetValue(outputProperty);
        }

        public Collection<ConnectionPoint> InputPoints
        {
            get { return PartImplementation.InputPoints; }
        }
        //======================================================================
        public Collection<ConnectionPoint> OutputPoints
        {
            get { return PartImplementation.OutputPoints; }
        }
        //======================================================================
        public Collection<IPart> Subparts
        {
            get { return PartImplementation.Subparts; }
        }

        public Collection<Connection> Connections2
        {
            // Returns the part's own collection, not PartImplementation.Connections.
            get { return connections; }
        }

        //======================================================================
        public Collection<Connection> Connections
        {
            // The remaining members forward the IPart contract to PartImplementation unchanged.
            get { return PartImplementation.Connections; }
        }

        //======================================================================
        public ConnectionPoint GetInputPoint(string pointName)
        {
            return PartImplementation.GetInputPoint(pointName);
        }
        //======================================================================
        public ConnectionPoint GetOutputPoint(string pointName)
        {
            return PartImplementation.GetOutputPoint(pointName);
        }
        //======================================================================
        public string Id
        {
            get { return PartImplementation.Id; }
            set { PartImplementation.Id = value; }
        }
        //======================================================================
        public IPart GetSubpart(string subpartId)
        {
            return PartImplementation.GetSubpart(subpartId);
        }
        //======================================================================
        public void NotifyValuePassingThroughConnection(Connection connection)
        {
            PartImplementation.NotifyValuePassingThroughConnection(connection);
        }

        //======================================================================
        public Collection<Connection> InputConnections()
        {
            return PartImplementation.InputConnections();
        }
    }
}
