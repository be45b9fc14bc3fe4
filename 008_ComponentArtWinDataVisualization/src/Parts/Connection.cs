/*
 * A connection is a WPF element that carries values from a source ConnectionPoint to a destination
 * ConnectionPoint. It can transform each value with a Conversion expression and then with a type
 * conversion. Values arrive through SetValue from the source. The connection either passes them on
 * at once or, when the target lies in a subpart, asks its owning part to schedule the transfer,
 * which later calls PassValueToDestination. The type conversion is chosen lazily on the first
 * transfer from the ValueType of both ends. From and To hold textual endpoint references, and
 * changing either one detaches the matching endpoint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using System.Reflection;
using ComponentArt.Win.DataVisualization.CalcEngine;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Parts
{
    public class Connection : ContentControl
    {
        public static readonly DependencyProperty FromProperty
            = DependencyProperty.Register("From", typeof(string), typeof(Connection),
                 new PropertyMetadata(null, OnFromChanged));

        public static readonly DependencyProperty ToProperty
            = DependencyProperty.Register("To", typeof(string), typeof(Connection),
                new PropertyMetadata(null, OnToChanged));

        /// <summary>
        /// Each change recompiles the expression through PrepareConversionCalc.
        /// </summary>
        public static readonly DependencyProperty ConversionProperty
            = DependencyProperty.Register("Conversion", typeof(string), typeof(Connection),
                new PropertyMetadata(null, OnConversionChanged));

        /// <summary>
        /// Chosen by ChooseValueConversionStrategy and kept afterwards. It stays null until the
        /// first transfer.
        /// </summary>
        ValueConversion valueConversion;
        ConnectionPoint source, destination;
        ExpressionEvaluator evaluator;
        /// <summary>
        /// Null when no Conversion was set or parsing failed; values then pass without the
        /// expression step.
        /// </summary>
        ASNode compiledExpression;
        /// <summary>
        /// Reused for every evaluation, with "this" and "Value" overwritten before each one.
        /// </summary>
        ExpressionEvaluationContext evaluationContext;

        FrameworkElement context;

        /// <summary>
        /// A new connection is enabled, repeats on every value and is not a default connection.
        /// </summary>
        public Connection()
        {
            this.Content = new Grid();
            IsDefaultConnection = false;
            IsOnce = false;
            IsEnabled = true;
        }

        /// <summary>
        /// Wires both ends at once. The destination's single input slot is claimed, which throws
        /// when a different non-default connection already holds it (see
        /// ConnectionPoint.IputConnection). The destination must not be null.
        /// </summary>
        public Connection(ConnectionPoint source, ConnectionPoint destination, IPart owningPart)
        {
            this.Content = new Grid();
            Source = source;
            Destination = destination;
            OwningPart = owningPart;
            IsDefaultConnection = false;
            IsOnce = false;
            IsEnabled = true;
            if (source != null)
                source.AddOutputConnection(this);
            destination.IputConnection = this;
        }

        public string From
        {
            get { return (string)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        /// <summary>
        /// Only detaches the current source, which also unregisters this connection from that
        /// point's outputs. No new source is assigned here.
        /// </summary>
        private static void OnFromChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Connection self = (Connection)o;
            self.Source = null;
        }

        public string To
        {
            get { return (string)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// Clearing goes through the Destination setter, so the old destination's input slot is
        /// released as well.
        /// </summary>
        private static void OnToChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Connection self = (Connection)o;
            self.Destination = null;
        }

        public string Conversion
        {
            get { return (string)GetValue(ConversionProperty); }
            set { SetValue(ConversionProperty, value); }
        }

        private static void OnConversionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Connection self = (Connection)o;
            self.PrepareConversionCalc();
        }

        /// <summary>
        /// A default connection yields to a non-default one on the same destination, both here and
        /// in ConnectionPoint.IputConnection.
        /// </summary>
        public bool IsDefaultConnection { get; set; }
        /// <summary>
        /// When true, PassValueToDestination disables the connection after its first call.
        /// </summary>
        public bool IsOnce { get; set; }

        /// <summary>
        /// Evaluates the expression once against the given context. The result is wrapped in a
        /// standalone point whose value is already set, so any connection added to it receives that
        /// value at once.
        /// </summary>
        internal ConnectionPoint CreateSourcePointWithValue(string calcExpression, object context)
        {
            ExpressionEvaluator evaluator = new ExpressionEvaluator();
            ExpressionEvaluationContext ctx = new ExpressionEvaluationContext(context);
            object value = evaluator.Evaluate(calcExpression, ctx);
            ConnectionPoint result = new ConnectionPoint();
            result.SetValue(value);
            return result;
        }

        /// <summary>
        /// Gets or sets the input connection point.
        /// </summary>
        public ConnectionPoint Source
        {
            get { return source; }
            internal set
            {
                // Assigning the current point is a no-op. Otherwise the connection moves from the
                // old point's output list to the new one, and the new point pushes its value if it
                // already has one.
                if (value != source)
                {
                    if (source != null)
                        source.OutputConnections.Remove(this);
                    source = value;
                    if (source != null)
                        source.AddOutputConnection(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the output connection point.
        /// </summary>
        public ConnectionPoint Destination
        {
            get { return destination; }
            internal set
            {
                if (destination != value)
                {
                    if (destination != null)
                    {
                        // A default connection leaving a destination held by a non-default
                        // connection disables itself and keeps its destination unchanged. In every
                        // other case the old input slot is cleared before the new destination is
                        // claimed.
                        if (IsDefaultConnection && destination.IputConnection != null && !destination.IputConnection.IsDefaultConnection)
                        {
                            IsEnabled = false;
                            return;
                        }
                        else
                            destination.IputConnection = null;
                    }
                    destination = value;
                    // Claiming the slot can throw, or it can disable this connection when it is a
                    // default connection (see ConnectionPoint.IputConnection).
                    if (destination != null)
                        destination.IputConnection = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets the part that contains this connection point.
        /// </summary>
        public IPart OwningPart { get; internal set; }

        /// <summary>
        /// Gets or sets the value held by this instance.
        /// </summary>
        internal object Value { get; set; }

        /// <summary>
        /// Gets a value indicating if the value has not yet been passed to the destination 
        /// connection.
        /// </summary>
        internal bool HoldingValue { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating if the connection is enabled. When the connection is not
        /// enabled, the values are never passed to the destination.
        /// </summary>
        internal bool IsEnabled { get; set; }

        /// <summary>
        /// Parses Conversion once so each transfer only evaluates the tree. A parse error leaves
        /// compiledExpression null, and values then pass unchanged by the expression.
        /// </summary>
        private void PrepareConversionCalc()
        {
            try
            {
                evaluator = new ExpressionEvaluator();
                evaluator.Code = Conversion;
                compiledExpression = evaluator.RootNode;
                evaluationContext = new ExpressionEvaluationContext(null);
            }
            catch
            {
                compiledExpression = null;
            }
        }

        /// <summary>
        /// The value is stored and marked pending. Without an owning part it is passed at once.
        /// With one, it is passed at once only when the destination belongs to that part or its
        /// ActingPart, meaning an output of the composite. Otherwise the owning part is notified
        /// and schedules the transfer. A disabled connection stores the value but clears the
        /// pending flag, so EnsureConsistency ignores it.
        /// </summary>
        internal void SetValue(object value)
        {
            Value = value;
            if (IsEnabled)
            {
                HoldingValue = true;
                if (OwningPart == null)
                    PassValueToDestination();
                else
                {
                    bool isDestinationInOwningPart = false;
                    if (destination != null)
                    {
                        isDestinationInOwningPart = destination.Owner == OwningPart;
                        if (!isDestinationInOwningPart && OwningPart is PartBase)
                            isDestinationInOwningPart = destination.Owner == (OwningPart as PartBase).ActingPart;
                    }
                    if (isDestinationInOwningPart)
                        PassValueToDestination();
                    else
                        OwningPart.NotifyValuePassingThroughConnection(this);
                }
            }
            else
                HoldingValue = false;
        }

        /// <summary>
        /// Infers the source type if needed, applies the expression and the type conversion, then
        /// sets the destination. Setting the destination forwards synchronously to that point's own
        /// connections. The pending flag is then cleared.
        /// </summary>
        internal void PassValueToDestination()
        {
            if (Destination != null && IsEnabled)
            {
                // Example: a source without a declared type that receives 3.5 gets ValueType
                // double, and the conversion is chosen again against the destination type.
                if (Source.ValueType == null && Value != null)
                {
                    Source.ValueType = Value.GetType();
                    ChooseValueConversionStrategy();
                }
                // Once chosen, the strategy is reused for later values until the source type is
                // inferred as above.
                if (valueConversion == null)
                    ChooseValueConversionStrategy();
                object value = Value;
                if (compiledExpression != null)
                {
                    // The expression sees the raw value under both names "this" and "Value".
                    evaluationContext["this"] = Value;
                    evaluationContext["Value"] = Value;
                    try
                    {
                        // An evaluation failure is swallowed, and the untransformed value
                        // continues on to the type conversion.
                        value = evaluator.Evaluate(evaluationContext);
                    }
                    catch
                    { }
                }
                // Conversion exceptions propagate to the caller. PartBase.Run catches them during
                // scheduled runs.
                Destination.SetValue(valueConversion(value));
                HoldingValue = false;
            }

            // Applies even when nothing was passed because the destination was null, so a
            // once-only connection fires at most one attempt.
            if (IsOnce)
                IsEnabled = false;
        }

        /// <summary>
        /// Checks in order. No conversion is used when either type is unknown, the types match, the
        /// source derives from the destination, or the destination is an interface. A string source
        /// uses the destination type's TypeConverter attribute if it has one. A string destination
        /// uses ToString. Everything else goes through StandardTypeConverter.
        /// </summary>
        private void ChooseValueConversionStrategy()
        {
            valueConversion = null;
            if (Source.ValueType == null
                || Destination.ValueType == null
                || Source.ValueType == Destination.ValueType
                || Source.ValueType.IsSubclassOf(Destination.ValueType)
                || Destination.ValueType.IsInterface())
            {
                // No converstion needed.
                valueConversion = NoConversion;
            }
            else
                if (Source.ValueType == typeof(string))
                {
                    // Try to find a TypeConvert.
                    object[] ca = Destination.ValueType.GetCustomAttributes(typeof(TypeConverterAttribute), true);
                    // Only the first TypeConverter attribute is used. Its converter type is loaded
                    // by name and created through its parameterless constructor.
                    if (ca != null && ca.Length > 0)
                    {
                        TypeConverterAttribute cAttr = ca[0] as TypeConverterAttribute;
                        typeConverter = Type.GetType(cAttr.ConverterTypeName).GetConstructor(TypeExt.EmptyTypes).Invoke(null) as TypeConverter;
                        valueConversion = ConversionUsingTypeConverter;
                    }
                }
            // Also reached when a string source meets a destination type that has no converter
            // attribute.
            if (valueConversion == null && Destination.ValueType == typeof(string))
            {
                valueConversion = ConversionToString;
            }
            if (valueConversion == null)
                valueConversion = StandardTypeConverter;
        }

        private object NoConversion(object value)
        {
            return value;
        }

        /// <summary>
        /// Null becomes the empty string instead of throwing.
        /// </summary>
        private object ConversionToString(object value)
        {
            if (value == null)
                return "";
            else
                return value.ToString();
        }

        private TypeConverter typeConverter;
        private object ConversionUsingTypeConverter(object value)
        {
            // Parsing uses the invariant culture, so "1.5" reads the same under any user locale.
            return typeConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>
        /// Values already of the destination type or a subclass are returned as they are. Otherwise
        /// Convert.ChangeType is tried with the invariant culture. If that fails and the value is a
        /// string, the value is evaluated as a calc expression and that result is returned without
        /// a further type check.
        /// </summary>
        private object StandardTypeConverter(object value)
        {
            try
            {
                if (value != null && (value.GetType() == Destination.ValueType || value.GetType().IsSubclassOf(Destination.ValueType)))
                    return value;
                else
                    return System.Convert.ChangeType(value, Destination.ValueType, CultureInfo.InvariantCulture);
            }
            catch
            {
                if (value is string)
                    try
                    {
                        return new ExpressionEvaluator().Evaluate((string)value, new ExpressionEvaluationContext(null));
                    }
                    catch { }

                // Reached when both routes fail; the message names the value and the target type.
                throw new Exception("Cannot convert '" + (value == null ? "null" : value.ToString()) + "' to '" + Destination.ValueType.Name + "'.");
            }
        }

        public override string ToString()
        {
            // Prefers the textual From and To in quotes, then the endpoint's own ToString, then
            // "null".
            return "{Connection From=" + (string.IsNullOrEmpty(From) ?
                (Source == null ?
                "null" : Source.ToString()) : "'" + From + "'")
                + " To=" + (string.IsNullOrEmpty(To) ? (Destination == null ? "null" : Destination.ToString()) : "'" + To + "'") + "}";
        }

        private delegate object ValueConversion(object value);
    }
}
