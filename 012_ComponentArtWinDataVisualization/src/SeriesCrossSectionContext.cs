/*
 * Holds the data points of a cross-section keyed by name, plus per-name Totals. GetProperty
 * exposes each entry to the calc engine by key and returns null for unknown keys.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class SeriesCrossSectionContext : Dictionary<string, DataPointContext>, ComponentArt.Win.DataVisualization.CalcEngine.IPropertyProvider
    {
        internal SeriesCrossSectionContext()
            : base()
        {
            this.Totals = new Dictionary<string, double>();
        }

        public Dictionary<string, double> Totals { get; private set; }

        public object GetProperty(string propertyName)
        {
            DataPointContext dataPointContext;
            if (this.TryGetValue(propertyName, out dataPointContext))
            {
                return dataPointContext;
            }      
            return null;
        }

        public override string ToString()
        {
            // Entries are printed one per line as {key,point}, with "null" for a missing point.
            // For example: {a,p1}\n{b,null}.
            string text = "";
            foreach (KeyValuePair<string, DataPointContext> kvp in this)
            {
                DataPointContext ctx = kvp.Value;
                string pointText = "null";
                if (ctx.DataPoint != null)
                {
                    pointText = ctx.DataPoint.ToString();
                }
                if (text != "")
                {
                    text += '\n';
                }
                text += "{" + kvp.Key + "," + pointText+ "}";
            }
            return text;
        }
    }
}
