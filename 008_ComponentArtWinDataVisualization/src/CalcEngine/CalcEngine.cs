/*
 * Evaluates the Expression formula against a context built from the Inputs collection and
 * publishes Output, Variables and Error, showing the error text in its template when one is
 * present. Refreshes come from the internal _DataContext binding, from changes to Expression or to
 * the Inputs property, from items added to Inputs, and from ValueChanged raised by single inputs;
 * all but the first act only while AutoRefresh is true. Every refresh goes through _refresh, which
 * reuses one ExpressionEvaluator and one ExpressionEvaluationContext for the engine's lifetime and
 * clears the context before extensions, the data context and input values are registered again. In
 * design mode inputs are filled with generated sample data instead of their live values.
 */
using ComponentArt.Win.DataVisualization.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{

    /// <summary>
    /// The ComponentArt calculation engine.
    /// </summary>
    [ContentProperty("Inputs")]
    public partial class CalcEngine : Control, INotifyPropertyChanged
    {

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised when a public property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Override this method to raise the PropertyChanged event with a new event type.
        /// </summary>
        /// <param name="e">Event args of the property changed event.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Raising only when there are subscribers avoids invoking a null delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion

        #region _DataContext property

        /// <summary>
        /// Internal instance property for binding to the data context of this calc engine.
        /// </summary>
        internal object _DataContext
        {
            // The constructor binds this property to the control's own DataContext, so its change
            // callback fires whenever DataContext changes and that triggers Refresh, whatever
            // AutoRefresh says.
            get { return GetValue(_DataContextProperty); }
            set { SetValue(_DataContextProperty, value); }
        }

        /// <summary>
        /// Internal DependencyProperty field for binding to the DataContext of this calc engine.
        /// </summary>
        public static readonly DependencyProperty _DataContextProperty =
            DependencyProperty.Register("_DataContext", typeof(object), typeof(CalcEngine),
               new PropertyMetadata(null, On_DataContextChanged));

        /// <summary>
        /// Refreshes when the data context is changed.
        /// </summary>
        /// <param name="o">The dependency object being changed.</param>
        /// <param name="e">The event args of the dependency property changed event.</param>
        private static void On_DataContextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CalcEngine calcEngine = (CalcEngine)o;
            // Refresh passes allowNullableInputs as false, so after a data context change the
            // formula is evaluated only once every non-nullable input has a value.
            calcEngine.Refresh();
        }
        #endregion

        #region Inputs Property

        /// <summary>
        /// Gets or sets the Inputs property.
        /// </summary>
        public ObservableCollection<CalcEngineInput> Inputs
        {
            // The constructor assigns a new collection to each instance; assigning another one
            // through this setter runs Inputs_PropertyChanged, which refreshes with non-nullable
            // checks while AutoRefresh is on.
            get { return GetValue(InputsProperty) as ObservableCollection<CalcEngineInput>; }
            set { SetValue(InputsProperty, value); }
        }

        /// <summary>
        /// Identifies the Inputs dependency property.
        /// </summary>
        public static readonly DependencyProperty InputsProperty =
            DependencyProperty.Register("Inputs", typeof(ObservableCollection<CalcEngineInput>), typeof(CalcEngine),
               new PropertyMetadata(null, Inputs_PropertyChanged));


        #endregion

        #region Output Property

        /// <summary>
        /// Called when the Output property is changed.
        /// </summary>
        /// <param name="d">The dependency object being changed.</param>
        /// <param name="e">The event args of the dependency property changed event.</param>
        private static void OnOutputPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            // The callback is registered on CalcEngine, so d is this type or a subclass.
            CalcEngine engine = d as CalcEngine;
            engine.OnOutputPropertyChanged(e.OldValue, e.NewValue);

        }

        /// <summary>
        /// Called when the Output property is changed; raises PropertyChanged for Output.
        /// </summary>
        /// <param name="oldValue">The previous output.</param>
        /// <param name="newValue">The new output.</param>
        private void OnOutputPropertyChanged(object oldValue, object newValue)
        {
            // Bridges the dependency property to INotifyPropertyChanged so that PropertyChanged
            // listeners see Output updates; the old and new values are not needed for that.
            OnPropertyChanged(new PropertyChangedEventArgs("Output"));
        }

        /// <summary>
        /// Gets or sets the Output property.
        /// </summary>
        public object Output
        {
            get { return GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        /// <summary>
        /// Identifies the Output dependency property.
        /// </summary>
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(object), typeof(CalcEngine),
               new PropertyMetadata(null, OnOutputPropertyChanged));

        #endregion

        #region Expression Property

        /// <summary>
        /// Gets or sets the Expression property.
        /// </summary>
        public string Expression
        {
            // Setting the expression refreshes with allowNullableInputs true, so evaluation runs
            // even while some non-nullable inputs are still null.
            get { return GetValue(ExpressionProperty) as string; }
            set { SetValue(ExpressionProperty, value); }
        }

        /// <summary>
        /// Identifies the Expression dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty =
            DependencyProperty.Register("Expression", typeof(string), typeof(CalcEngine),
               new PropertyMetadata(null, Expression_PropertyChanged));

        #endregion

        #region Public Instance Properties

        /// <summary>
        /// Shows or hides the error message of the current Error.
        /// </summary>
        private void RegisterError()
        {
#pragma warning disable  
            // MessageTextBlock is assigned only in OnApplyTemplate, so before the template is
            // applied this does nothing and leaves visibility alone.
            if (MessageTextBlock != null)
            {
                if (this.Error != null)
                {
                    // An error makes the whole control visible and fully opaque so that its
                    // message can be seen.
                    MessageTextBlock.Text = Error.Message;
                    this.Visibility = Visibility.Visible;
                    this.Opacity = 1;
                }
                else
                {
                    // Without an error the control hides completely: the text is emptied, opacity
                    // drops to zero and the layout collapses.
                    MessageTextBlock.Text = "";
                    this.Opacity = 0;
                    this.Visibility = Visibility.Collapsed;
                }
            }
        }

#pragma warning restore

        /// <summary>
        /// Gets or sets the Error property.
        /// </summary>
        public Exception Error
        {
            get { return _error; }
            private set
            {
                // PropertyChanged is raised on every assignment, even when the same exception is
                // assigned again.
                _error = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Error"));
            }
        }

        /// <summary>
        /// Gets or sets whether or not to self refresh the formula whenever an input has changed.
        /// </summary>
        public bool AutoRefresh
        {
            // Defaults to true; when false, only explicit Refresh calls and data context changes
            // evaluate the formula.
            get { return _autoRefresh; }
            set { _autoRefresh = value; }
        }

        /// <summary>
        /// Gets or sets the Extensions property.
        /// </summary>
        public string Extensions
        {
            // Comma-separated extension names that RegisterExtensions reads on every refresh; the
            // empty default registers nothing.
            get { return _extensions; }
            set { _extensions = value; }
        }

        /// <summary>
        /// Gets the Variables property.
        /// </summary>
        public Dictionary<string, object> Variables
        {
            // Filled from the evaluation context after a successful evaluation, and set to null
            // when the expression cannot be assigned to the evaluator.
            get { return (Dictionary<string, object>)GetValue(VariablesProperty); }
            set { SetValue(VariablesProperty, value); }
        }

        /// <summary>
        /// Identifies the Variables dependency property.
        /// </summary>
        public static readonly DependencyProperty VariablesProperty =
            DependencyProperty.Register("Variables", typeof(Dictionary<string, object>), typeof(CalcEngine),
               new PropertyMetadata(null, OnVariablesChanged));

        private static void OnVariablesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CalcEngine calcEngine = (CalcEngine)o;
        }

        /// <summary>
        /// Call Refresh() to update the value of the output.  This would only need be used when AutoRefresh is false.
        /// </summary>
        public void Refresh()
        {
            // Same as Refresh(false): evaluation is skipped while any non-nullable input has a
            // null Value.
            _refresh(false);
        }

        /// <summary>
        /// Updates the value of the output.
        /// </summary>
        /// <param name="AllowNullableInputs">Whether to evaluate even when a non-nullable input has no value.</param>
        public void Refresh(bool AllowNullableInputs)
        {
            _refresh(AllowNullableInputs);
        }


        /// <summary>
        /// Evaluates the expression against the inputs and updates Output, Variables and Error.
        /// </summary>
        /// <param name="allowNullableInputs">Whether to evaluate even when a non-nullable input has no value.</param>
        private void _refresh(bool allowNullableInputs)
        {
            // With no expression or no data context there is nothing to evaluate, so Output,
            // Variables and Error keep their previous values.
            if (string.IsNullOrEmpty(this.Expression) || this.DataContext == null)
                return;

            // The previous error is dropped and its message hidden before any step of this refresh
            // can fail.
            Error = null;
            string errorMessage = "";

            object result = null;

            RegisterError();

            try
            {
                // Assigning Code may throw for a malformed expression; that path records the
                // error, clears Variables and returns with Output unchanged.
                _expressionEvaluator.Code = this.Expression;

            }
            catch (Exception e)
            {
                Error = e;
                RegisterError();
                result = null;
                Variables = null;
                return;
            }
            try
            {
                // First pass: an input without its own data context takes the engine's, and an
                // unset non-nullable input ends the refresh without any error, leaving Output as
                // it was.
                foreach (CalcEngineInput input in this.Inputs)
                {
                    if (input.DataContext == null)
                    {
                        input.DataContext = this.DataContext;
                    }
                    if (!allowNullableInputs)
                        if (!input.Nullable && input.Value == null) return;
                }

                // The shared context is cleared so that values from the previous refresh cannot
                // carry over, and extensions are registered after the clear.
                _context.Clear();
                RegisterExtensions(_context);

                if (this.DataContext != null)
                    _context.Self = this.DataContext;

                foreach (CalcEngineInput input in this.Inputs)
                {
                    // In design mode each input's entry comes from generated sample data rather
                    // than from its live Value.
                    bool IsInDesignMode = FrameworkElementExt.IsInDesignMode(this);

                    if (IsInDesignMode)
                    {
                        try
                        {
                            // An explicit DesignTimeDataType wins when Type.GetType resolves it,
                            // which needs a name from this assembly or the core library, or an
                            // assembly-qualified name.
                            if (input.DesignTimeDataType != null && input.DesignTimeDataType != string.Empty && Type.GetType(input.DesignTimeDataType) != null)
                            {
                                _context.Add(input.Id, DesignTimeData.GenerateDesignTimeData(Type.GetType(input.DesignTimeDataType), input.DesignTimeDataRecords, input.DesignTimeDataAlgorithm));
                            }
                            else
                            {
                                // Otherwise the input's existing binding is applied again before
                                // its DataItem is read, and sample data comes from that item; a
                                // ListCollectionView item with an explicit binding Source uses the
                                // Source instead. Any failure, for example an input without a
                                // binding, is swallowed and that input is then missing from the
                                // context.
                                BindingExpression bindingExp = input.GetBindingExpression(CalcEngineInput.ValueProperty);
                                Binding bindingEl = bindingExp.ParentBinding;
                                input.SetBinding(CalcEngineInput.ValueProperty, bindingEl);
                                var bindingType = input.GetBindingExpression(CalcEngineInput.ValueProperty).DataItem.GetType();
                                if (bindingType.ToString().Contains("ListCollectionView") && input.GetBindingExpression(CalcEngineInput.ValueProperty).ParentBinding != null && input.GetBindingExpression(CalcEngineInput.ValueProperty).ParentBinding.Source != null)
                                {
                                    _context.Add(input.Id, DesignTimeData.GenerateDesignTimeData(input.GetBindingExpression(CalcEngineInput.ValueProperty).ParentBinding.Source, input.DesignTimeDataRecords, input.DesignTimeDataAlgorithm));
                                }
                                else
                                {
                                    _context.Add(input.Id, DesignTimeData.GenerateDesignTimeData(input.GetBindingExpression(CalcEngineInput.ValueProperty).DataItem, input.DesignTimeDataRecords, input.DesignTimeDataAlgorithm));
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // At run time the input's current Value is stored under its Id, the name
                        // the formula uses for it.
                        _context.Add(input.Id, input.Value);
                    }

                    
                }

                // Variables are read only after a successful evaluation, so a failed one leaves
                // the previous Variables in place.
                result = _expressionEvaluator.Evaluate(_context);
                this.Variables = _context.GetVariableValues();
            }
            catch (Exception e)
            {
                // Failures are not reported in design mode; Output still becomes null below
                // because result stays null.
                if (!FrameworkElementExt.IsInDesignMode(this))
                {
                    errorMessage = e.Message;
                    Error = e;
                    RegisterError();
                }
            }
            try
            {
                // Output is assigned even after a failed evaluation, so an error resets it to
                // null.
                this.Output = result;
            }
            catch (Exception e)
            {
                this.Output = null;
                // Messages are joined with a newline: an evaluation error "A" followed by an
                // Output failure "B" gives A, a newline, then B.
                if (errorMessage != "") errorMessage += "\n";
                errorMessage += e.Message;
            }

            // Error is replaced with a new plain Exception carrying the collected text, so even a
            // single failure is exposed with the Exception type, not its original type.
            if (errorMessage != "")
                Error = new Exception(errorMessage);
        }

        private bool InDesignMode()
        {
            return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
        }

        #endregion

        #region Event Handlers


        /// <summary>
        /// Replacing the Inputs collection refreshes with non-nullable checks enabled.
        /// </summary>
        private static void Inputs_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalcEngine engine = d as CalcEngine;
            if (engine.AutoRefresh)
            {
                engine._refresh(false);
            }
        }

        /// <summary>
        /// Expression changes refresh with nullable inputs allowed; see the Expression property.
        /// </summary>
        private static void Expression_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalcEngine engine = d as CalcEngine;
            if (engine.AutoRefresh)
            {
                engine._refresh(true);
            }
        }

        private void Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            // Only notifications that carry new or removed items go further; one with neither
            // returns here.
            if (e.NewItems == null && e.OldItems == null)
                return;
            if (e.OldItems != null)
            {
                // Old items stop notifying this engine; new items are wired to Input_ValueChanged
                // and given this engine as parent, which their design-time callbacks use to
                // refresh it.
                foreach (CalcEngineInput input in e.OldItems)
                {
                    if (input != null)
                    {
                        input.ValueChanged -= Input_ValueChanged;
                    }
                }
            }
            if (e.NewItems != null)
            foreach (CalcEngineInput input in e.NewItems)
            {
                if (input != null)
                {
                    input.ValueChanged += Input_ValueChanged;
                    input.ParentCalcEngine = this;
                }

            }
            // When the template provides an InputsContainer grid, every input is added to it again
            // in collection order so its children follow Inputs.
            Grid origInputsGrid = this.GetTemplateChild("InputsContainer") as Grid;
            if (origInputsGrid != null)
            {

                origInputsGrid.Children.Clear();
                foreach (CalcEngineInput input in this.Inputs)
                {
                    origInputsGrid.Children.Add(input);
                }
            }

            // A change to the collection refreshes through Refresh, so non-nullable inputs must
            // have values.
            if (_autoRefresh)
            {
                Refresh();
            }
        }


        private void Input_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CalcEngine calcEngine;
            // Inputs pass their ParentCalcEngine as sender; a null sender falls back to this
            // engine, and a sender that is not a CalcEngine leads to no refresh.
            if (sender != null)
            {
                calcEngine = sender as CalcEngine;
            }
            else
            {
                calcEngine = this;
            }
            if (calcEngine != null)
            {
                if (calcEngine.AutoRefresh)
                {
                    calcEngine._refresh(false);
                }
            }
        }


        ///<summary>
        /// Register input math functionality to use in equations.
        ///</summary>
        ///<param name="context">Expression Evaluation context.</param>
        private void RegisterExtensions(ExpressionEvaluationContext context)
        {
            // Each comma-separated name is used exactly as written to build a type name, for
            // example "Stats" gives
            // ComponentArt.Win.DataVisualization.CalcExtensions.Stats.CustomOperators; spaces are
            // not trimmed and names that do not resolve are skipped without error.
            if (_extensions == "") return;
            string[] extensions = _extensions.Split(',');
            foreach (string extension in extensions)
            {
                Type extensionType = Type.GetType("ComponentArt.Win.DataVisualization.CalcExtensions." + extension + ".CustomOperators");
                if (extensionType != null)
                {
                    context.RegisterCustomOperator(extensionType);
                }
            }

        }
        #endregion

        #region Private Instance Fields

        private Exception _error;
        /// <summary>
        /// Set from the template in OnApplyTemplate; stays null until then.
        /// </summary>
        private TextBlock MessageTextBlock;
        private Boolean _autoRefresh = true;
        private String _extensions = "";
        /// <summary>
        /// A single context and evaluator are kept for the engine's lifetime and reused by every
        /// refresh.
        /// </summary>
        private ExpressionEvaluationContext _context = new ExpressionEvaluationContext(null);
        private ExpressionEvaluator _expressionEvaluator = new ExpressionEvaluator();
        #endregion
    }
}
