/*
 * One cell of a query result: its value as a number and the text the server formatted for it.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class Cell
    {
        public Cell(double value, string formattedValue)
        {
            this.Value = value;
            this.FormattedValue = formattedValue;
        }

        public double Value
        {
            get;
            private set;
        }

        public string FormattedValue
        {
            get;
            private set;
        }
    }
}
