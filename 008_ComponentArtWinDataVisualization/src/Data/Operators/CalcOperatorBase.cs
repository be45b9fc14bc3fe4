/*
 * Runs a formula script over the values of the input points and writes the script's variables to
 * output points of the same names. The source is parsed once into a syntax tree and cached, and a
 * single evaluation context is reused across runs. Any failure ends the run quietly and leaves the
 * outputs as they were.
 */
using System;
using ComponentArt.Win.DataVisualization.CalcEngine;
using ComponentArt.Win.DataVisualization.Parts;
using System.Windows;
using System.Windows.Threading;
namespace ComponentArt.Win.DataVisualization.Data.Operators {
    public class CalcOperatorBase: OperatorBase {
        /// <summary>
        /// Filled from the first non-empty source; once set, later runs reuse it without parsing
        /// again until the source changes.
        /// </summary>
        ASNode programNode;
        string programSource;
        ExpressionEvaluator evaluator;
        ExpressionEvaluationContext evaluationContext;

        public CalcOperatorBase() {
        }

        /// <summary>
        /// Set by subclasses, either directly in a constructor or from the Source property.
        /// </summary>
        protected string ActualSource { get; set; }
        public override void DoComputation() {
            if (this.ActualSource == null || this.ActualSource == null) {
                return;
            }
            string source = this.ActualSource;
            try {
                if (this.programNode == null || source != this.programSource) {
                    if (String.IsNullOrEmpty(source)) return;
                    this.programSource = source;
                    if (this.evaluator == null) {
                        this.evaluator = new ExpressionEvaluator();
                    }
                    this.evaluator.Code = source;
                    this.programNode = this.evaluator.RootNode;
                }
                if (this.programNode == null) return;

                // Re-use the evaluation context instance.
                if (this.evaluationContext == null) {
                    // Created once, with one variable per output point existing at that moment,
                    // each starting as null.
                    this.evaluationContext = new ExpressionEvaluationContext(null);
                    foreach (ConnectionPoint point in this.OutputPoints) {
                        this.evaluationContext.InsertVariable(point.Id, null);
                    }
                }
                foreach (ConnectionPoint point in this.InputPoints) {
                    object value = point.GetValue();
                    // Any input without a value ends the run before evaluation, so with one of two
                    // inputs still unconnected the outputs keep their previous values.
                    if (value == null) return;
                    this.evaluationContext[point.Id] = value;
                }

                object result = this.evaluator.Evaluate(this.evaluationContext);
                foreach (ConnectionPoint point in this.OutputPoints) {
                    object value = null;
                    // An output takes the variable of the same name; otherwise an output named
                    // "Value" takes the script's overall result, as with source "A+B" and a single
                    // output Value.
                    if (this.evaluationContext.TryGetVariableValue(point.Id, ref value)) {
                        point.SetValue(value);
                    } else if (point.Id == "Value") { // Special notation for single output program.
                        point.SetValue(result);
                    }
                }
            } catch (ExpressionEvaluatorException) {
            } catch (Exception) {
                // Do not crash, ignore the exception.
            }
        }
    }

    /// <summary>
    /// Exposes the script as the Source dependency property and copies each new value into
    /// ActualSource.
    /// </summary>
    public class CalcOperatorWithSource: CalcOperatorBase {
        public CalcOperatorWithSource() {
        }

        public String Source {
            get { return (String)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(String), typeof(CalcOperatorWithSource), new PropertyMetadata(null, OnSourceChanged));

        private static void OnSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            CalcOperatorWithSource owner = (CalcOperatorWithSource)o;
            owner.ActualSource = (String)e.NewValue;
        }

    }
}
