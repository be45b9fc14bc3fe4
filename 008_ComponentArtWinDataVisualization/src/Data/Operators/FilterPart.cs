/*
 * Filters an enumerable input by evaluating a script once per item and keeps the items for which
 * it returns true. Input changes, script changes, EnsureConsistency and changes on extra input
 * points all go through ScheduleComputation. That method merges bursts of triggers into one
 * dispatcher callback. DoComputation parses the script once, caches the tree and copies every
 * input point's value into the evaluation context. It then sets each item as Self, evaluates the
 * script and publishes a new collection. Any failure replaces the part's children with an error
 * panel, and a successful pass removes the panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Parts;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Data.Operators
{
    public class FilterPart: Grid, IPart, INotifyPropertyChanged
    {
        public FilterPart()
            : base()
        {
        }

        /// <summary>
        /// The script is held as a WPF dependency property, unlike Input and Output, which live on
        /// connection points.
        /// </summary>
        public static readonly DependencyProperty CalcCodeProperty =
            DependencyProperty.Register("CalcCode", typeof(string), typeof(FilterPart),
                new PropertyMetadata(null, new PropertyChangedCallback(OnCalcCodeChanged)));
        public string CalcCode
        {
            get { return (string)GetValue(CalcCodeProperty); }
            set { SetValue(CalcCodeProperty, value); }
        }

        private static void OnCalcCodeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FilterPart calcOperator = (FilterPart)o;
            // Changing the script drops the cached tree so the next computation parses the new
            // code.
            calcOperator.InvalidateProgram();
        }
        /// <summary>
        /// Input Data
        /// </summary>
        public static readonly InputProperty InputProperty = InputProperty.DeclareInputProperty
            ("Input", typeof(FilterPart), OnInputPropertyChanged, /*Constraints*/null);
        public object Input
        {
            // Goes straight to PartImplementation; each new value fires OnInputPropertyChanged.
            get { return PartImplementation.GetValue(InputProperty); }
            set { PartImplementation.SetValue(InputProperty, value); }
        }

        private static void OnInputPropertyChanged(object part, ConnectionPoint point, object oldValue, object newValue)
        {
            FilterPart filter = part as FilterPart;
            // Each new input value queues a recomputation instead of filtering synchronously.
            filter.ScheduleComputation();
        }

        /// <summary>
        /// Filtered Output
        /// </summary>
        public static readonly OutputProperty OutputProperty = OutputProperty.DeclareOutputProperty
            ("Output", typeof(FilterPart), null, null);

        public object Output
        {
            get { return GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        public void EnsureConsistency()
        {
            // Recomputation is deferred to the dispatcher here as well, so the filtered output
            // appears after this method returns.
            ScheduleComputation();
        }
        /// <summary>
        /// Set while a dispatcher callback is pending, so extra triggers before it runs add no
        /// second callback.
        /// </summary>
        private bool computationScheduled; //Multiple inputs can trigger rendering
        private void DoComputation()
        {
            try
            {
                // Cleared first, so a trigger that arrives during this pass queues a new pass
                // instead of being lost.
                computationScheduled = false;
                object input = Input;
                if (input == null)
                {
                    // A null input leaves both Output and any error panel as they are.
                    return;
                }
                System.Collections.IEnumerable dataToBeFiltered = input as System.Collections.IEnumerable;
                if (dataToBeFiltered == null)
                {
                    // Non-enumerable input ends up in the error panel through the general catch
                    // below.
                    throw new Exception("Type '" + input.GetType().Name + "' of input object is not supported for filtering. It should be IEnumerable");
                }
                // Parsing happens only when no tree is cached; an empty script returns silently
                // and leaves Output unchanged.
                if (programNode == null)
                {
                    if (string.IsNullOrEmpty(CalcCode))
                    {
                        return;
                    }
                    if (evaluator == null)
                    {
                        Parser parser = new Parser();
                        evaluator = new ExpressionEvaluator();
                    }
                    evaluator.Code = CalcCode;
                    programNode = evaluator.RootNode;
                }
                if (programNode == null)
                {
                    return;
                }
                if (evaluationContext == null)
                {
                    // The context is kept between passes, so variables from earlier passes stay in
                    // it until overwritten.
                    evaluationContext = new ExpressionEvaluationContext(null);
                }
                // Every input point, including Input itself and points added by GetInputPoint,
                // becomes a script variable named by its Id.
                foreach (ConnectionPoint connPoint in InputPoints)
                {
                    evaluationContext[connPoint.Id] = connPoint.GetValue();
                }

                // Data is the Enumerator or collection object.
                {
                    // A new collection on each pass, so consumers never see an earlier result
                    // change.
                    Collection<object> filteredObjects = new Collection<object>();
                    {
                        foreach (object o in dataToBeFiltered)
                        {
                            // Self is the current item, which the script evaluates against.
                            evaluationContext.Self = o;
                            object result = evaluator.Evaluate(evaluationContext);
                            // For example, with items 1, 5, 8 and a script true only for values
                            // above 4, the output holds 5 and 8 in source order. An empty source
                            // yields an empty collection.
                            if (result is bool)
                            {
                                if ((bool)result)
                                {
                                    filteredObjects.Add(o);
                                }
                            }
                            else
                            {
                                // A single non-boolean result aborts the whole pass: Output keeps
                                // its previous value and the error panel shows this message.
                                throw new Exception ("Filter expression must be a logical expression");;
                            }
                        }
                        // Output is published only after every item has been evaluated.
                        Output = filteredObjects;
                        // Passing no messages clears any earlier error panel and adds nothing.
                        ReportError(null, null, 0);
                    }
                }
            }
            catch (ExpressionEvaluatorException ex)
            {
                // Script errors carry a position message, which the panel prefers over the plain
                // message.
                ReportError(ex.PositionMessage, ex.Message, ex.Position);
            }
            catch (Exception ex)
            {
                ReportError(null, ex.Message, 0);
            }
        }
        /// <summary>
        /// Owns the part's visual children: every call first removes whatever was shown, then adds
        /// a panel only when there is text to show.
        /// </summary>
        private void ReportError(string positionMessage, string exceptionMessage, int position)
        {
            Children.Clear();
            string errorBlockText = null;
            // The positional message wins when present; otherwise the exception message is used,
            // and with neither, nothing is drawn.
            if (!string.IsNullOrEmpty(positionMessage))
            {
                //Calc script error at position .. Unexpected or unrecognized expression found at ...
                errorBlockText = positionMessage;
            }
            else if (!string.IsNullOrEmpty(exceptionMessage))
            {
                //Other exception: ...
                errorBlockText = exceptionMessage;
            }
            if (errorBlockText != null)
            {
                // The panel has a bordered box with a title bar reading "Calc Error!" above the
                // error text.
                Border errorBorder = new Border()
                    {
                        Background = new SolidColorBrush(Color.FromArgb((byte)255, (byte)255, (byte)255, (byte)200)),
                        BorderBrush = new SolidColorBrush(Color.FromArgb((byte)255, (byte)255, (byte)0, (byte)0)),
                        BorderThickness = new Thickness(3.0)
                    };
                StackPanel vertPanel = new StackPanel() { Orientation = Orientation.Vertical };
                Border titleBlockBorder = new Border()
                {
                    Background = new SolidColorBrush(Color.FromArgb((byte)255, (byte)200, (byte)200, (byte)200))
                };
                titleBlockBorder.Child = new TextBlock()
                {
                    Text = "Calc Error!",
                    Foreground = new SolidColorBrush(Color.FromArgb((byte)255, (byte)255, (byte)0, (byte)0)),
                    FontWeight = FontWeights.Bold
                };
                vertPanel.Children.Add(titleBlockBorder);
                vertPanel.Children.Add(new TextBlock()
                {
                    Text = errorBlockText,
                    Padding = new Thickness(3.0)
                });
                errorBorder.Child = vertPanel;
                this.Children.Add(errorBorder);
            }
        }
        /// <summary>
        /// Clearing the tree before scheduling means the queued pass reparses with the current
        /// CalcCode.
        /// </summary>
        private void InvalidateProgram()
        {
            programNode = null;
            ScheduleComputation();
        }
        private void ScheduleComputation()
        {
            // Several triggers in one dispatcher cycle, such as a new input and a new script, lead
            // to a single DoComputation.
            if (!computationScheduled)
            {
                computationScheduled = true;
                // BeginInvoke returns at once; filtering runs later on the control's dispatcher
                // thread.
                this.Dispatcher.BeginInvoke((Action)delegate()
                {
                    DoComputation();
                });
            }
        }

        /// <summary>
        /// Attached to input points created on demand by GetInputPoint, so their changes also queue
        /// recomputation.
        /// </summary>
        private void InputChangedVallBack(object target, ConnectionPoint connectionPoint, object oldValue, object newValue)
        {
            ScheduleComputation();
        }



        // Implementation

        private ASNode programNode;
        /// <summary>
        /// Reused across passes; it is created only once, the first time a script has to be parsed.
        /// </summary>
        private ExpressionEvaluator evaluator;
        private ExpressionEvaluationContext evaluationContext;

        PartImplementation _partImplementation;

        public PartImplementation PartImplementation
        {
            get 
            {
                if (_partImplementation == null)
                {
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
            // These private overloads keep input and output values in PartImplementation rather
            // than in the dependency-property store.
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
            // The output value is stored before PropertyChanged fires, so handlers read the new
            // collection.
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
        //======================================================================
        public Collection<Connection> Connections
        {
            get { return PartImplementation.Connections; }
        }
        //======================================================================
        public ConnectionPoint GetInputPoint(string pointName)
        {
            ConnectionPoint connectionPoint = PartImplementation.GetInputPoint(pointName);
            if (connectionPoint == null)
            {
                // Unknown names become new object-typed input points on demand, which lets a
                // connection supply extra script variables.
                connectionPoint = PartImplementation.CreateInputPoint(pointName, typeof(object),
                    new ConnectionPointValueChangeHandler(InputChangedVallBack));
            }
            return connectionPoint;
        }
        //======================================================================
        public ConnectionPoint GetOutputPoint(string pointName)
        {
            ConnectionPoint connectionPoint = PartImplementation.GetOutputPoint(pointName);
            if (connectionPoint == null)
            {
                // Output points are also created on demand, but they get no change handler.
                connectionPoint = PartImplementation.CreateOutputPoint(pointName, typeof(object), null);
            }
            return connectionPoint;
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
