/*
 * Reads one value from a data item using a binding path, and exposes it as the Value dependency
 * property with typed views of it. The first DataContext assignment picks how the path is read: a
 * CLR property, a DynamicInstance property, a DataRowView column, or else a parsed expression,
 * with a null-returning fallback. The chosen delegate then runs and its result goes into Value.
 * Later DataContext assignments reuse the same delegate, so every item is read the way the first
 * one was.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Data;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media;
    using CalcEngine;
    using Common;

    class PropertyBinding : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(PropertyBinding),
            new PropertyMetadata(null, new PropertyChangedCallback(OnValueChanged)));

        string bindingPath;
        object dataContext;
        internal ChartBase Chart { get; set; }

        internal PropertyBinding(string bindingPath) { this.bindingPath = bindingPath; }
        /// <summary>
        /// A null source leaves DataContext unassigned, so no strategy is chosen and Value stays
        /// null.
        /// </summary>
        public PropertyBinding(string bindingPath, object source) : this(bindingPath) { if (source != null) DataContext = source; }
        internal bool IsValid { get { return !string.IsNullOrEmpty(bindingPath); } }
        internal object DataContext {
            get { return dataContext; }
            set{
                dataContext = value;
                // The strategy is chosen only once, so an item of a different kind assigned later
                // is still read by it.
                if (getValueStrategy == null) GetValueExtractionStrategy();
                Value = getValueStrategy();
            }
        }

        #region strategy pattern specifics
        delegate object GetValueStrategy();

        GetValueStrategy getValueStrategy;
        PropertyInfo pi;
        DynamicPropertyInfo dynamicPropertyInfo;
        string columnName;

        ExpressionEvaluator evaluator;
        bool expressionSyntaxEror;

        void GetValueExtractionStrategy()
        {
            getValueStrategy = null;
            if (!string.IsNullOrEmpty(bindingPath)){
                // The checks run in priority order: a real CLR property wins over a dynamic
                // property of the same name, and a DataRowView column wins over an expression.
                pi = dataContext.GetType().GetProperty(bindingPath);
                if (pi != null) getValueStrategy = GetValueByPropertyInfo;
                if (getValueStrategy == null && dataContext is DynamicInstance)                     
                {
                    dynamicPropertyInfo = (dataContext as DynamicInstance).GetPropertyInfo(bindingPath); 
                    if (dynamicPropertyInfo != null) getValueStrategy = GetValueFromDynamicTypeItem;
                }
                if (getValueStrategy == null && dataContext is DataRowView)
                {
                    columnName = bindingPath;
                    // Whenever the name starts with '[', the first and last characters are
                    // removed, so "[Sales]" becomes "Sales".
                    if (columnName.StartsWith("[")) columnName = columnName.Substring(1, columnName.Length - 2);
                    getValueStrategy = GetValueFromDataRowView;
                }
                if (getValueStrategy == null)
                {
                    evaluator = new ExpressionEvaluator();
                    try
                    {
                        // Setting Code parses the path. If parsing throws, no strategy is set here
                        // and the binding falls back to GetNullValue.
                        evaluator.Code = bindingPath;
                        getValueStrategy = GetVauleUsingCalc;
                    }
                    catch { }
                }
            }
            if (getValueStrategy == null)
                getValueStrategy = GetNullValue;
        }

        object GetNullValue() { return null; }

        object GetValueByPropertyInfo()
        {
            // The property is looked up again when the current item's type is not the type that
            // declared the cached property, so items of differing types can share the binding.
            if (pi.DeclaringType != dataContext.GetType())
                pi = dataContext.GetType().GetProperty(bindingPath);
            return pi.GetValue(dataContext, null);
        }

        object GetValueFromDynamicTypeItem()
        {
            return dynamicPropertyInfo.GetValue(dataContext as DynamicInstance);
        }

        object GetValueFromDataRowView()
        {
            return (dataContext as DataRowView)[columnName];
        }

        object GetVauleUsingCalc()
        {
            // The evaluator is normally built during strategy selection. Building it here also
            // records whether the path failed to parse, so later calls return null at once.
            if (evaluator == null)
            {
                evaluator = new ExpressionEvaluator();
                try
                {
                    evaluator.Code = bindingPath;
                    expressionSyntaxEror = false;
                }
                catch { expressionSyntaxEror = true; }
            }
            if (expressionSyntaxEror) return null;            
            try
            {
                // Any error during evaluation yields null rather than propagating.
                return evaluator.Evaluate(new ExpressionEvaluationContext(dataContext));
            }
            catch { }
            return null;
        }
        #endregion

        internal double GetDouble { get { return Convert.ToDouble(Value); } }
        internal string GetString { get { return Convert.ToString(Value); } }
        internal Marker GetMarker {
            get{
                if (Value == null) return null;
                if (Value is Marker) return Value as Marker;
                return new Marker(Value.ToString());
            }
        }
        internal Color GetColor
        {
            get 
            {
                // If the trimmed, lower-cased text starts with "p" and a Chart is attached, the
                // value is read as a palette reference. Otherwise a Color is returned as it is,
                // and any other value is parsed from its text.
                string vstr = Value.ToString().Trim().ToLower();
                if (vstr.StartsWith("p") && Chart != null)
                    return Utils.PaletteColorFromString(vstr, Chart);
                return (Value is Color)? (Color)Value 
                    : ComponentArt.Win.DataVisualization.Utils.ColorExt.FromString(Value.ToString());
            }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PropertyBinding propBinding = (PropertyBinding)o;
        }
    }
}
