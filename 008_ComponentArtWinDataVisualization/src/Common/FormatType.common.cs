namespace ComponentArt.Win.DataVisualization.Common
{
    ///<summary>
    ///Describes the FormatType
    ///</summary>
    public enum FormatType
    {
        /// <summary>
        /// Indicates that the FormatType of the unit will be short.
        /// </summary>
        Short,
        /// <summary>
        /// Indicates that the FormatType of the unit will be long.
        /// </summary>
        Long,
        /// <summary>
        /// Indicates that the FormatType of the unit shall be automatically adjusted.
        /// </summary>
        Auto
    }
}
