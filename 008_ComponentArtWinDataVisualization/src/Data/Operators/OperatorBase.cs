/*
 * Base for operators that are both WPF elements and connectable parts. The comma-separated Inputs
 * and Outputs strings declare the operator's connection points: depending on
 * InputsAndOutputsDefinedUsingProperties, they either create missing points or only check that
 * matching property points exist. Input callbacks can route to ScheduleComputation, which queues
 * at most one DoComputation per dispatcher turn, while EnsureConsistency computes at once. Every
 * IPart member forwards to one PartImplementation, created on first use, which holds the points,
 * subparts, connections and Id.
 */
using System;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Parts;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
namespace ComponentArt.Win.DataVisualization.Data.Operators {
    public abstract class OperatorBase: FrameworkElement, IPart, INotifyPropertyChanged {
        /// <summary>
        /// When true, Inputs and Outputs only verify points already declared as properties; when
        /// false, they create the named points. The check runs in the change callbacks, so a
        /// subclass must set this before Inputs or Outputs are assigned.
        /// </summary>
        protected bool InputsAndOutputsDefinedUsingProperties;
        /// <summary>
        /// Set while a computation is queued on the dispatcher and cleared when it runs, so a burst
        /// of input changes queues only one pass.
        /// </summary>
        private bool computationScheduled;

        public OperatorBase() {
            this.InputsAndOutputsDefinedUsingProperties = false;
        }

        /// <summary>
        /// Comma-separated list of input point names.
        /// </summary>
        /// <remarks>
        /// If <see cref="InputsAndOutputsDefinedUsingProperties"/> is true,
        /// then all input points must be directly declared as input properties,
        /// and this property simply *declares* them as connectible inputs.
        /// </remarks>
        public String Inputs {
            get { return (String)GetValue(InputsProperty); }
            set { SetValue(InputsProperty, value); }
        }

        /// <summary>
        /// Each change runs CheckOrCreateInputPoints at once; a null or empty value does nothing,
        /// and points created earlier are never removed here.
        /// </summary>
        public static readonly DependencyProperty InputsProperty =
            DependencyProperty.Register("Inputs", typeof(String), typeof(OperatorBase), new PropertyMetadata(null, OnInputsChanged));

        private static void OnInputsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            OperatorBase owner = (OperatorBase)o;
            owner.CheckOrCreateInputPoints();
        }

        /// <summary>
        /// Comma-separated list of output point names.
        /// </summary>
        /// <remarks>
        /// If <see cref="InputsAndOutputsDefinedUsingProperties"/> is true,
        /// then all output points must be directly declared as output properties,
        /// and this property simply *declares* them as available outputs.
        /// </remarks>
        public String Outputs {
            get { return (String)GetValue(OutputsProperty); }
            set { SetValue(OutputsProperty, value); }
        }

        public static readonly DependencyProperty OutputsProperty =
            DependencyProperty.Register("Outputs", typeof(String), typeof(OperatorBase), new PropertyMetadata(null, OnOutputsChanged));

        private static void OnOutputsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            OperatorBase owner = (OperatorBase)o;
            owner.CheckOrCreateOutputPoints();
        }
        
        /// <summary>
        /// Schedules the computation of output properties.
        /// </summary>
        protected void ScheduleComputation(
            object target, ConnectionPoint connectionPoint, object oldValue, object newValue) {

            // The parameters match the connection point callback signature so this method can be
            // assigned as a CallBack; they are not used. For example, if three inputs change in
            // the same turn, the first call sets the flag and queues the work, the other two see
            // the flag and return, and DoComputation runs once.
            if (!this.computationScheduled) {
                this.computationScheduled = true;
                this.Dispatcher.BeginInvoke((Action)(
                    () => this.DoComputationAndHousekeeping()));
            }
        }

        /// <summary>
        /// Computes the outputs of the data origin.
        /// </summary>
        private void DoComputationAndHousekeeping() {
            // The flag is cleared before computing, so an input change raised during DoComputation
            // queues a fresh pass instead of being dropped.
            this.computationScheduled = false;
            this.DoComputation(); // Do the actual work.
        }

        /// <summary>
        /// Computes the outputs based on the input properties.
        /// </summary>
        public abstract void DoComputation();

        /// <summary>
        /// Ensures that this part's state is consistent.
        /// </summary>
        public virtual void EnsureConsistency() {
            // Runs synchronously, without the dispatcher and without touching the scheduling flag.
            this.DoComputation();
        }

        /// <summary>
        /// Registers a callback for each input point that has none,
        /// which schedules the re-evaluation of the outputs.
        /// </summary>
        private void SetupCallbackForNonpartContext() {
            foreach (ConnectionPoint point in this.InputPoints) {
                // Only points without a callback get one, so callbacks set elsewhere are kept.
                if (point.CallBack == null) {
                    point.CallBack = this.ScheduleComputation;
                }
            }
        }

        private void CheckOrCreateInputPoints() {
            if (String.IsNullOrEmpty(Inputs)) {
                return;
            }
            // Each name is trimmed before lookup, so "A, B" yields A and B; empty entries from
            // ",," are skipped.
            string[] pointNames = Inputs.Split(',');
            if (InputsAndOutputsDefinedUsingProperties) {
                // Check that the input points and outputs also declared as properties.
                foreach (String pointName in pointNames) {
                    if (pointName.Trim().Length > 0 && PartImplementation.GetInputPoint(pointName.Trim()) == null) {
                        // Throws on the first name with no declared point; names checked before it
                        // were only looked up, so nothing has changed.
                        throw new Exception(
                            "Input property '" + pointName.Trim() + "' declared in 'Inputs' is not implemented.");
                    }
                }
            } else {
                foreach (String pointName in pointNames) {
                    if (pointName.Trim().Length > 0) {
                        PartImplementation.GetOrCreateInputPoint(pointName.Trim());
                    }
                }
            }
        }
        private void CheckOrCreateOutputPoints() {
            if (String.IsNullOrEmpty(Outputs)) {
                return;
            }
            string[] pointNames = Outputs.Split(',');
            foreach (String pointName in pointNames) {
                String trimmedPointName = pointName.Trim();
                // Empty entries, such as the one after a trailing comma in "A,B,", are skipped.
                if (String.IsNullOrEmpty(trimmedPointName)) {
                    continue;

                }
                if (InputsAndOutputsDefinedUsingProperties) {
                    if (PartImplementation.GetOutputPoint(trimmedPointName) == null) {
                        throw new Exception(
                            "Output property '" + trimmedPointName + "' declared in 'Outputs' is not implemented.");
                    }
                } else {
                    PartImplementation.GetOrCreateOutputPoint(trimmedPointName);
                }
            }
        }
       
        #region Part properties and connections

        private PartImplementation _partImplementation;
        public PartImplementation PartImplementation {
            get {
                // Created on first access, so whichever runs first, the Inputs callback or a part
                // query, creates it.
                if (null == _partImplementation) {
                    _partImplementation = new PartImplementation(this);
                }

                return _partImplementation;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These overloads take InputProperty or OutputProperty and store values in the
        /// PartImplementation; calls with a DependencyProperty, such as those in Inputs and
        /// Outputs, still use WPF's own property store.
        /// </summary>
        void SetValue(InputProperty inputProperty, object value) {
            PartImplementation.SetValue(inputProperty, value);
        }

        object GetValue(InputProperty inputProperty) {
            return PartImplementation.GetValue(inputProperty);
        }

        /// <summary>
        /// After storing the output, PropertyChanged is raised with the output's property name so
        /// bindings to it refresh; input sets raise nothing here.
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
        /// The IPart members below only forward to the PartImplementation.
        /// </summary>
        public Collection<ConnectionPoint> InputPoints {
            get {
                return PartImplementation.InputPoints;
            }
        }

        public Collection<ConnectionPoint> OutputPoints {
            get {
                return PartImplementation.OutputPoints;
            }
        }

        public Collection<IPart> Subparts {
            get {
                return PartImplementation.Subparts;
            }
        }

        public Collection<Connection> Connections {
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
        public Collection<Connection> InputConnections() {
            return PartImplementation.InputConnections();
        }

        #endregion
    }
}
