namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// A TypeConverter that converts a comma separated list of objects to a collection of objects.
    /// </summary>
    public class ObjectCollectionTypeConverter : BaseCollectionTypeConverter<object>
    {
        /// <summary>
        /// Each comma-separated item is kept as its raw string, without any conversion.
        /// </summary>
        protected override object StringToValueConvertor(string s)
        {
            return s;
        }
    }
}
