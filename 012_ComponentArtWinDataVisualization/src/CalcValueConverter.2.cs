/*
 * Runs a script, passed as the converter parameter, on the value coming from a binding and returns
 * the script's result. Each call builds a fresh evaluation context around the value, so nothing is
 * shared between calls. Evaluation errors are passed to Utils.ExceptionHandler together with the
 * offending value, and null is returned. ConvertBack is not supported and reports an error.
 */
using System;
using System.Windows.Data;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class CalcValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source value gives null without running the script, so a script never sees
            // null.
            if (value == null)
            {
                return null;
            }

            if (parameter == null || !(parameter is string))
            {
                Utils.ExceptionHandler(this, new Exception("CalcConverter: parameter containing conversion script is missing."));
            }

            try
            {
                ExpressionEvaluationContext context = new ExpressionEvaluationContext(value);
                // The value is registered under both casings so the script can name its input
                // either way.
                context.Add("value", value);
                context.Add("Value", value);

                object result = new ExpressionEvaluator().Evaluate((string)parameter, context);
                return result;
            }
            catch (Exception e)
            {
                Utils.ExceptionHandler(this, new Exception("CalcConverter: Cannot convert '" + value.ToString()  + "':\n" + e.Message));
                return null;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Utils.ExceptionHandler(this, new Exception("'CalcConverter' doesn't implement 'ConvertBack()'."));
            return null;
        }

        #endregion
    }
}
