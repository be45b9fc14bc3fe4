namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// Specifies the basic number type
    /// </summary>
    public enum NumberInputNumberType
    {
        /// <summary>
        /// Currency is the first member, so it is the default value of this type.
        /// </summary>
        Currency,
        General,
        Number,
        Percent
    }
}
