/*
 * Resolves a binding path against a data object and exposes the result as the Value dependency
 * property, with readers that return it as a number, text or color. Assigning DataContext does the
 * lookup. A path that starts with "[" becomes a WPF indexer Binding. Any other path is tried first
 * as a public property through reflection and then as a calculation expression through
 * ExpressionEvaluator. The PropertyInfo and the parsed evaluator are cached, so one instance can
 * be pointed at one data item after another.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Reflection;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.CalcEngine;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.MicroCharting
{
    class PropertyBinding : DependencyObject
    {
        /// <summary>
        /// Fixed at construction. When it is null or empty, IsValid is false and every DataContext
        /// assignment sets Value to null.
        /// </summary>
        string bindingPath;
        object dataContext;

        /// <summary>
        /// Cached reflected property, reused while new contexts have the same runtime type as its
        /// declaring type.
        /// </summary>
        PropertyInfo pi;
        ExpressionEvaluator evaluator;
        /// <summary>
        /// Recorded when the path is first parsed as an expression; once true, later contexts skip
        /// evaluation entirely.
        /// </summary>
        bool expressionSyntaxEror;


        internal PropertyBinding(string bindingPath)
        {
            this.bindingPath = bindingPath;
        }

        public PropertyBinding(string bindingPath, object source)
            : this(bindingPath)
        {
            // A null source leaves DataContext unassigned, so Value keeps its default until a
            // context is set.
            if (source != null)
                DataContext = source;
        }

        internal bool IsValid { get { return (!string.IsNullOrEmpty(bindingPath)); } }

        internal object DataContext
        {
            get { return (dataContext); }
            set
            {
                dataContext = value;
                if (string.IsNullOrEmpty(this.bindingPath)) Value = null;
                else
                {
                    // An indexer path such as "[0]" is handed to a WPF Binding with the context as
                    // source, so Value then follows the source through the binding system instead
                    // of being read once.
                    if (bindingPath.StartsWith("["))
                    {
                        var b = new Binding(this.bindingPath); b.Source = this.dataContext;
                        BindingOperations.SetBinding(this, ValueProperty, b);
                    }
                    else
                    {
                        if (this.dataContext != null)
                        {
                            // The property is looked up again only when the context's runtime type
                            // differs from the cached property's declaring type.
                            if (this.pi == null || this.pi.DeclaringType != this.dataContext.GetType())
                                this.pi = this.dataContext.GetType().GetProperty(this.bindingPath);
                        }
                        // A property found now or on an earlier call is read directly. Otherwise
                        // the path is treated as an expression, and Value is cleared when that
                        // fails or yields null.
                        if (this.pi != null) Value = (this.dataContext == null) ? null : this.pi.GetValue(this.dataContext, null);
                        else
                            if (!SetVauleUsinCalc()) Value = null;
                    }
                }
            }
        }


        static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PropertyBinding t = (PropertyBinding)o;
        }


        internal double GetDouble
        {
            get { return (Convert.ToDouble(Value)); }
        }

        internal string GetString
        {
            get { return (Convert.ToString(Value)); }
        }

        /// <summary>
        /// A Value that is already a Color is returned unchanged; anything else goes through its
        /// string form to ColorExt.FromString.
        /// </summary>
        internal Color GetColor
        {
            get
            {
                object o = Value; string s; string s1 = s = (o == null) ? "" : o.ToString();
                s = s.Trim().ToLower();
                if (Value is Color) return ((Color)Value);
                else
                {
                    return (ColorExt.FromString(s1));
                }
            }
        }

        /// <summary>
        /// Returns true only when the expression evaluates against the current data context to a
        /// non-null value. Parse and evaluation exceptions are caught and reported as false.
        /// </summary>
        private bool SetVauleUsinCalc()
        {
            if (evaluator == null)
            {
                evaluator = new ExpressionEvaluator();
                try
                {
                    // Assigning Code parses the expression; a syntax error throws here and is
                    // recorded instead of propagated.
                    evaluator.Code = bindingPath;
                    expressionSyntaxEror = false;
                }
                catch
                {
                    expressionSyntaxEror = true;
                }
            }
            if (expressionSyntaxEror) return (false);
            try
            {
                // On a thrown error Value keeps its previous content and false is returned, after
                // which the DataContext setter sets Value to null.
                Value = evaluator.Evaluate(new ExpressionEvaluationContext(dataContext));
                return (Value != null);
            }
            catch { }
            return (false);
        }



        /// <summary>
        /// The <see cref="DependencyProperty" /> that represents the Value property
        /// </summary>
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value",
                                          typeof(object),
                                          typeof(PropertyBinding),
            new PropertyMetadata(
            new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// Gets/sets the Value property.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

    }
}
