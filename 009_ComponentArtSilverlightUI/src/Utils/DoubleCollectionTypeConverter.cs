namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// A TypeConverter that converts a comma separated list of double to a collection of doubles.
    /// </summary>
    public class DoubleCollectionTypeConverter : BaseCollectionTypeConverter<double>
    {
        /// <summary>
        /// Parses each comma-separated item using the invariant culture's number format. Invalid text
        /// throws.
        /// </summary>
        protected override double StringToValueConvertor(string s)
        {
            return double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
