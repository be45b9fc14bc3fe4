/*
 * Turns a data hierarchy into a table: given a DataHierarchy, a level name and a root node, it
 * publishes the data found at that level under that root as its Output. Its inputs and output are
 * declared part properties whose values live in a PartImplementation created on first use, not in
 * WPF's property store. The output is computed in EnsureConsistency, which raises PropertyChanged
 * for Output through the output SetValue overload. The IPart members forward to that
 * PartImplementation.
 */
using System;
using ComponentArt.Win.DataVisualization.Parts;
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;
using System.ComponentModel;
namespace ComponentArt.Win.DataVisualization.Data.Operators {
    public class TableFromDataHierarchyPart: FrameworkElement, IPart, INotifyPropertyChanged {
        public TableFromDataHierarchyPart() {
        }

        /// <summary>
        /// Declared through InputProperty.DeclareInputProperty, so it is read and written through
        /// the part overloads of GetValue and SetValue below.
        /// </summary>
        public readonly static InputProperty LevelProperty = InputProperty.DeclareInputProperty(
            "Level", typeof(TableFromDataHierarchyPart),
            OnLevelChanged, null);
        /// <summary>
        /// Name of the level, resolved through Input.GetLevel each time EnsureConsistency runs.
        /// </summary>
        public String Level {
            get { return (String)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        static void OnLevelChanged(object part, ConnectionPoint point, object oldValue, object newValue) {
            TableFromDataHierarchyPart self = (TableFromDataHierarchyPart)part;
        }

        public readonly static InputProperty InputProperty = InputProperty.DeclareInputProperty(
            "Input", typeof(TableFromDataHierarchyPart),
            OnInputChanged, null);
        /// <summary>
        /// The hierarchy to read; while it is null, EnsureConsistency does nothing and Output keeps
        /// its last value.
        /// </summary>
        public DataHierarchy Input {
            get { return (DataHierarchy)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        static void OnInputChanged(object part, ConnectionPoint point, object oldValue, object newValue) {
            TableFromDataHierarchyPart self = (TableFromDataHierarchyPart)part;
        }

        public readonly static InputProperty TableRootProperty = InputProperty.DeclareInputProperty(
            "TableRoot", typeof(TableFromDataHierarchyPart),
            OnTableRootChanged, null);
        /// <summary>
        /// Node passed to GetData together with the resolved level to select which part of the
        /// hierarchy becomes the table.
        /// </summary>
        public DataHierarchyNode TableRoot {
            get { return (DataHierarchyNode)GetValue(TableRootProperty); }
            set { SetValue(TableRootProperty, value); }
        }

        static void OnTableRootChanged(object part, ConnectionPoint point, object oldValue, object newValue) {
            TableFromDataHierarchyPart self = (TableFromDataHierarchyPart)part;
        }

        public readonly static OutputProperty OutputProperty = OutputProperty.DeclareOutputProperty(
            "Output", typeof(TableFromDataHierarchyPart),
            OnOutputChanged, null);
        /// <summary>
        /// Typed as object; assigning it goes through the output SetValue overload, which also
        /// raises PropertyChanged.
        /// </summary>
        public object Output {
            get { return GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        static void OnOutputChanged(object part, ConnectionPoint point, object oldValue, object newValue) {
            TableFromDataHierarchyPart self = (TableFromDataHierarchyPart)part;
        }

        public void EnsureConsistency() {
            // Every run calls InvalidateLevels and then PrepareLevels before GetLevel and GetData,
            // so the level lookup and data read both follow a fresh preparation of the current
            // hierarchy.
            if (this.Input != null) {
                this.Input.InvalidateLevels();
                this.Input.PrepareLevels();
                // The level is resolved from its name first and then handed to GetData with
                // TableRoot; the result replaces Output whole.
                this.Output = (Input.GetData(this.TableRoot, Input.GetLevel(this.Level)));
            }
        }

        #region IPart Members

        PartImplementation _partImplementation;
        public PartImplementation PartImplementation {
            get {
                // Created on first access so the part exists as soon as any property or IPart
                // member is touched.
                if (null == _partImplementation) {
                    _partImplementation = new PartImplementation(this);
                }

                return _partImplementation;
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The InputProperty overloads store values in the PartImplementation without raising
        /// PropertyChanged.
        /// </summary>
        void SetValue(InputProperty inputProperty, object value) {
            PartImplementation.SetValue(inputProperty, value);
        }

        object GetValue(InputProperty inputProperty) {
            return PartImplementation.GetValue(inputProperty);
        }

        /// <summary>
        /// After storing, PropertyChanged is raised with the output's property name so WPF bindings
        /// to Output refresh.
        /// </summary>
        void SetValue(OutputProperty outputProperty, object value) {
            PartImplementation.SetValue(outputProperty, value);
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(outputProperty.PropertyName));
            }
        }

        object GetValue(OutputProperty outputProperty) {
            return PartImplementation.GetValue(outputProperty);
        }

        /// <summary>
        /// The IPart members from here on only forward to the PartImplementation.
        /// </summary>
        public System.Collections.ObjectModel.Collection<ConnectionPoint> InputPoints {
            get {
                return PartImplementation.InputPoints;
            }
        }

        public System.Collections.ObjectModel.Collection<ConnectionPoint> OutputPoints {
            get {
                return PartImplementation.OutputPoints;
            }
        }

        public System.Collections.ObjectModel.Collection<IPart> Subparts {
            get {
                return PartImplementation.Subparts;
            }
        }

        public System.Collections.ObjectModel.Collection<Connection> Connections {
            get {
                return PartImplementation.Connections;
            }
        }

        public ConnectionPoint GetInputPoint(string pointName) {
            return PartImplementation.GetInputPoint(pointName);
        }

        public ConnectionPoint GetOutputPoint(string pointName) {
            return PartImplementation.GetOutputPoint(pointName);
        }

        public string Id {
            get {
                return PartImplementation.Id;
            }
            set {
                PartImplementation.Id = value;
            }
        }

        public IPart GetSubpart(string subpartId) {
            return PartImplementation.GetSubpart(subpartId);
        }

        public void NotifyValuePassingThroughConnection(Connection connection) {
            PartImplementation.NotifyValuePassingThroughConnection(connection);
        }

        /// <summary>
        /// Returns the bindings into this mappings's input properties.
        /// </summary>
        /// <returns></returns>
        public System.Collections.ObjectModel.Collection<Connection> InputConnections() {
            return PartImplementation.InputConnections();
        }

        #endregion
    }
}
