/*
 * Converts a bound value by evaluating the binding's ConverterParameter string as a CalcEngine
 * expression. The input is made available to the expression both as the evaluation context's root
 * object and as the variables 'value' and 'Value'. A null input short-circuits to null without
 * evaluating anything. Failures are reported through Utils.ExceptionHandler, together with the
 * text of the offending value, and the conversion then yields null. The overloads that take a
 * language string delegate to the culture-based ones. Converting back is never supported, so the
 * converter fits only one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Implements a data bound value converter using a CalcEngine expression to change
	/// the bound data prior to display.
	/// </summary>
	/// <example>
	/// <code>
	///   &lt;Grid.Resources&gt;
	///       &lt;CalcEngine:CalcConverter x:Key="VisibilityCalc"/&gt;
	///   &lt;/Grid.Resources&gt;
	///   &lt;Grid Visibility="{Binding ShowCaseOnMonitor, Converter={StaticResource VisibilityCalc},
	///							ConverterParameter='value ? Visibility.Collapsed : Visibility.Visible'}"
	///   /&gt;
	/// </code>
	/// </example>
	public class CalcValueConverter: IValueConverter
	{
		/// <summary>
		/// Converts a data item to value displayed by a control.
		/// </summary>
		/// <value>The value displayed by a control.</value>
		/// <remarks>The script assumes availability of a variable called 'value' that contains the
		/// value of the data item. The returned value is used as the value displayed by a control.</remarks>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null input returns null before any expression is evaluated, so the expression
			// never runs with a null 'value'.
			if (value == null) 
				return null;

			// The expression text can only come from the parameter, so a missing or non-string
			// parameter is reported here.
			if (parameter == null || !(parameter is string))
			{
				Utils.ExceptionHandler(this, new Exception("CalcConverter: parameter containing conversion script is missing."));
			}

			try
			{
				// The value is both the context root and a named variable, registered in two
				// casings, so the script may write either 'value' or 'Value'.
				ExpressionEvaluationContext context = new ExpressionEvaluationContext(value);
				context.Add("value", value);
				context.Add("Value", value);
				// A fresh evaluator is made and given the expression text on every call; nothing
				// is kept between conversions.
				ExpressionEvaluator calc = new ExpressionEvaluator();
				object result = calc.Evaluate((string)parameter, context);
				return result;
			}
			catch (Exception ex)
			{
                // Any failure inside the try, in parsing or in evaluation, is reported with the
                // input's ToString text and the inner message, and the binding receives null.
                Utils.ExceptionHandler(this, new Exception("CalcConverter: Cannot convert '" + value.ToString() + "':\n" + ex.Message));
				return null;
			}
		}

		/// <summary>
		/// Converts a value to a value stored in a data item.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// There is no reverse conversion: the call only reports and returns null.
			Utils.ExceptionHandler(this, new Exception("'CalcConverter' doesn't implement 'ConvertBack()'."));
			return null;
		}

		/// <summary>
		/// Converts a data item to value displayed by a control.
		/// </summary>
		/// <value>The value displayed by a control.</value>
		/// <remarks>The script assumes availability of a variable called 'value' that contains the
		/// value of the data item. The returned value is used as the value displayed by a control.</remarks>
		public object Convert(object value, Type targetType, object parameter, string language)
		{
			// The language string is ignored; conversion always uses the current culture.
			return Convert(value, targetType, parameter, System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts a value to a value stored in a data item.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			// As in the culture-based ConvertBack, reverse conversion only reports and returns
			// null.
			Utils.ExceptionHandler(this, new Exception("'CalcConverter' doesn't implement 'ConvertBack()'."));
			return null;
		}

	}
}
