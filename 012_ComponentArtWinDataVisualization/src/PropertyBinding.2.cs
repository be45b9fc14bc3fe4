/*
 * Resolves one value for a chart item from a data object, given a path string. Assigning
 * DataContext picks one of four routes in order: an empty path yields null, a path starting with
 * '[' becomes a WPF indexer Binding on the Value dependency property, a name matching a property
 * on the context type is read by reflection, and anything else is evaluated as a CalcEngine
 * expression. The Get accessors then convert Value to a double, string, Marker or Color.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Implements a DependencyProperty that may contain a value, or binding to properties in a datasource.
	/// </summary>
	internal class PropertyBinding : DependencyObject
	{
		#region "Declaration"
		private string bindingPath = null;
		private object dataContext;
		private PropertyInfo pi;
		private ExpressionEvaluator evaluator;
		private bool expressionSyntaxEror = false;

		/// <summary>
		/// Identifies the Value dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			"Value",
			typeof(object),
		   typeof(PropertyBinding),
		   new PropertyMetadata(new PropertyChangedCallback(OnValueChanged)));
		#endregion

		#region "Constructors"

		internal PropertyBinding(string bindingPath)
		{
			this.bindingPath = bindingPath;
		}

		/// <summary>
		/// A null source leaves DataContext unassigned, so Value keeps its default null until
		/// DataContext is set.
		/// </summary>
		public PropertyBinding(string bindingPath, object source)
			: this(bindingPath)
		{
			if (source != null)
				this.DataContext = source;

		}

		#endregion

		internal bool IsValid
		{
			get { return !string.IsNullOrEmpty(bindingPath); }
		}

		internal ChartBase Chart { get; set; }

		internal object DataContext
		{
			get
			{
				return dataContext;
			}

			set
			{
				dataContext = value;

				if (string.IsNullOrEmpty(bindingPath))
				{
					Value = null;
					return;
				}
				// Paths like "[0]" are handed to WPF data binding, so Value is kept by the binding
				// engine rather than read once; the new binding replaces any earlier one on Value.
				if (bindingPath.StartsWith("["))
				{
					Binding b = new Binding(bindingPath);
					b.Source = dataContext;
					BindingOperations.SetBinding(this, PropertyBinding.ValueProperty, b);
					return;
				}
				// The reflected property is looked up once, from the first non-null context, and
				// reused for every later context.
				if (pi == null && dataContext != null)
					pi = dataContext.GetType().GetProperty(bindingPath);

				if (pi != null)
				{
					Value = pi.GetValue(dataContext, null);
					return;
				}
				// Falls back to null when the path neither names a property nor evaluates as an
				// expression.
				if (!SetVauleUsinCalc())
				{
					Value = null;
				}
			}
		}

		internal double GetDouble
		{
			get
			{
				return Convert.ToDouble(Value);
			}
		}

		internal string GetString
		{
			get
			{
				return Convert.ToString(Value);
			}
		}

		internal Marker GetMarker
		{
			get
			{
				if (Value is Marker)
					return (Marker)Value;
				return new Marker(Value.ToString());
			}
		}

		internal Color GetColor
		{
			get
			{
				// Value must be non-null, as it is turned into a string first. Strings starting
				// with "p" are resolved against the chart palette when Chart is set; otherwise a
				// Color passes through and any other value goes through StringToColor.
				string s = Value.ToString().Trim().ToLower();
				// try palette color string first
				if (s.StartsWith("p") && Chart != null)
					return Utils.PaletteColorFromString(s, Chart);

				if (Value is Color)
					return (Color)Value;
				

				StringToColor sc = new StringToColor();
				return (Color)sc.Convert(Value.ToString(), typeof(Color), null, null);
			}
		}

		#region "Dependency Properties"
		/// <summary>
		/// Value of the dependency property.
		/// </summary>
		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		static private void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			PropertyBinding b = (PropertyBinding)o;
		}
		#endregion

		bool SetVauleUsinCalc()
		{
			// The expression is parsed only once per instance; a parse failure is remembered, so
			// later contexts return false at once without re-parsing, and evaluation errors also
			// return false.
			if (evaluator == null)
			{
				evaluator = new ExpressionEvaluator();
				try
				{
					evaluator.Code = bindingPath;
					expressionSyntaxEror = false;
				}
				catch
				{
					expressionSyntaxEror = true;
				}
			}
			if (expressionSyntaxEror)
				return false;

			try
			{
				Value = evaluator.Evaluate(new ComponentArt.Win.DataVisualization.CalcEngine.ExpressionEvaluationContext(dataContext));
				return true;
			}
			catch { }
			return false;
		}

	}

}
