/*
 * Runs a script held in the control's Content against values gathered from named input points,
 * then pushes results to named output points. Inputs and Outputs are comma-separated name lists,
 * and each assignment creates the matching connection points through PartImplementation. When
 * EnsureConsistency is called, the script is parsed once and cached. The input values are copied
 * into a persistent evaluation context and the script is evaluated. Each output point then
 * receives either the context variable with its Id or, for a point named "Value", the script's
 * result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Parts;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Data.Operators
{
    /// <summary>
    /// Arbitrary calculation function.
    /// </summary>
    public class CalcOperator : ContentControl, IPart, INotifyPropertyChanged
    {
        /// <summary>
        /// Parsed script tree, filled on the first run with a non-empty script and reused on every
        /// later run until the script changes.
        /// </summary>
        private ASNode programNode;
        private string programCode;
        private ExpressionEvaluator evaluator;
        /// <summary>
        /// Created on the first run and kept. It holds one variable per output point that existed
        /// at that moment, plus one variable per input point, which is overwritten on each run.
        /// </summary>
        private ExpressionEvaluationContext evaluationContext;
        private object targetObject;
        private System.Collections.ObjectModel.Collection<Connection> connectionsToElement;
        private IPart targetPart;

        public CalcOperator()
        {
            Loaded += new RoutedEventHandler(Component_Loaded);
            // Zero size keeps the part from occupying layout space; Content carries the script
            // text, not visible content.
            Width = 0;
            Height = 0;
        }

        private void Component_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // Declare Dependency Properties
        // ********* Inputs *************
        public string Inputs
        {
            get { return (string)GetValue(InputsProperty); }
            set { SetValue(InputsProperty, value); }
        }

        public static readonly DependencyProperty InputsProperty =
            DependencyProperty.Register("Inputs", typeof(string), typeof(CalcOperator),
                new PropertyMetadata(null, new PropertyChangedCallback(OnInputsChanged)));

        /// <summary>
        /// Runs on every assignment of Inputs, so input points are created as soon as the list is
        /// set.
        /// </summary>
        private static void OnInputsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CalcOperator calcOperator = (CalcOperator)o;
            calcOperator.CreateInputPoints();
        }

        // ********* Outputs *************
        public string Outputs
        {
            get { return (string)GetValue(OutputsProperty); }
            set { SetValue(OutputsProperty, value); }
        }

        public static readonly DependencyProperty OutputsProperty =
            DependencyProperty.Register("Outputs", typeof(string), typeof(CalcOperator),
                new PropertyMetadata(null, new PropertyChangedCallback(OnOutputsChanged)));

        /// <summary>
        /// Runs on every assignment of Outputs, so output points exist before the first evaluation
        /// creates the context.
        /// </summary>
        private static void OnOutputsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CalcOperator calcOp = (CalcOperator)o;
            calcOp.CreateOutputs();
        }

        /// <summary>
        /// Recomputation entry point: a full parse-if-needed, evaluate and publish pass.
        /// </summary>
        public void EnsureConsistency()
        {
            AxecuteTheCode();
        }

        /// <summary>
        /// Execute the 'code' in the context of the current value of the input.
        /// </summary>
        public void AxecuteTheCode()
        {
            // Only string Content counts as script; any other content makes the run a no-op.
            if (Content == null || !(Content is string))
            {
                return;
            }
            string code = (string)Content;
            try
            {
                if (programNode == null || code != programCode)
                {
                    // An empty script leaves programNode null, so a later run with non-empty
                    // Content still gets parsed.
                    if (string.IsNullOrEmpty(code))
                    {
                        return;
                    }
                    programCode = code;
                    if (evaluator == null)
                    {
                        Parser parser = new Parser();
                        evaluator = new ExpressionEvaluator();
                    }
                    // Assigning Code makes the evaluator parse it; RootNode is then taken as the
                    // program tree.
                    evaluator.Code = code;
                    programNode = evaluator.RootNode;
                }
                if (programNode == null)
                {
                    return;
                }
                if (evaluationContext == null)
                {
                    evaluationContext = new ExpressionEvaluationContext(null);
                    // Output names are declared as variables up front so the script can assign
                    // them and TryGetVariableValue can read them back afterwards.
                    foreach (ConnectionPoint connPoint in OutputPoints)
                    {
                        evaluationContext.InsertVariable(connPoint.Id, null);
                    }
                }
                // Inputs are copied in order, and the first null value ends the run before
                // evaluation. Inputs copied before it stay in the context, and no output is
                // changed.
                foreach (ConnectionPoint connPoint in InputPoints)
                {
                    object val = connPoint.GetValue();
                    if (val == null)
                    {
                        return;
                    }
                    evaluationContext[connPoint.Id] = val;
                }
                object val2;
                // The script's overall result is kept for output points named "Value" that are not
                // resolved as a context variable.
                object evaluationResult = this.evaluator.Evaluate(this.evaluationContext);
                foreach (ConnectionPoint connPoint in OutputPoints)
                {
                    val2 = null;
                    // A context variable with the point's Id wins. For example, with Outputs
                    // "Total, Value", Total gets the variable Total. Value gets the variable Value
                    // if one is found, otherwise the evaluation result.
                    if (this.evaluationContext.TryGetVariableValue(connPoint.Id, ref val2))
                    {
                        connPoint.SetValue(val2);
                    }
                    else if (connPoint.Id == "Value")
                    {
                        connPoint.SetValue(evaluationResult);
                    }
                }
            }
            catch (ExpressionEvaluatorException ex)
            {
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Form input points from 'Inputs'
        /// </summary>
        private void CreateInputPoints()
        {
            // A null or empty list leaves existing points as they are.
            if (string.IsNullOrEmpty(Inputs))
            {
                return;
            }
            string thisElementName = Name;
            // The element must already have a Name when Inputs is assigned; otherwise the
            // assignment throws.
            if (string.IsNullOrEmpty(thisElementName))
            {
                throw new Exception("Element doesn't have name - cannot define inputs '" + Inputs + "'.");
            }
            // "a, b" splits into "a" and " b", and trimming yields points "a" and "b"; GetOrCreate
            // reuses a point that already has that name.
            string[] inputsList = Inputs.Split(new char[] { ',' });
            foreach (string input in inputsList)
            {
                string connPropertyName = input.Trim();
                if (!string.IsNullOrEmpty(connPropertyName))
                {
                    this.PartImplementation.GetOrCreateInputPoint(connPropertyName);
                }
            }
        }
        /// <summary>
        /// Form outputs from 'Outputs'
        /// </summary>
        private void CreateOutputs()
        {
            if (string.IsNullOrEmpty(Outputs))
            {
                return;
            }
            string thisElementName = Name;
            if (string.IsNullOrEmpty(thisElementName))
            {
                // As with inputs, a Name is required before Outputs can be assigned.
                throw new Exception("Element doesn't have name - outputs are unaccessible '" + Outputs + "'.");
            }
            string[] outputsList = Outputs.Split(new char[] { ',' });
            foreach (string output in outputsList)
            {
                string connPropertyName = output.Trim();
                // Blank entries are skipped, so "x, ,y" creates only x and y.
                if (!string.IsNullOrEmpty(connPropertyName))
                {
                    this.PartImplementation.GetOrCreateOutputPoint(connPropertyName);
                }
            }
        }

        // Implementation
        PartImplementation _partImplementation;
        
        public PartImplementation PartImplementation
        {
            get
            {
                // Created lazily on first access, so every delegating member below shares one
                // instance bound to this control.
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
            // These private overloads take InputProperty/OutputProperty, so calls route through
            // PartImplementation rather than the WPF dependency-property store.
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
            PartImplementation.SetValue(outputProperty, value);
            // The stored value is set before PropertyChanged fires, so handlers reading the output
            // see the new value.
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
            // These members forward the IPart contract unchanged to the shared PartImplementation.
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
