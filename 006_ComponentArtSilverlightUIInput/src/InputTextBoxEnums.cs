namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// Specifies which operation you want to invoke
    /// </summary>
    public enum InputTextBoxOperation
    {
        /// <summary>
        /// Names the clipboard operation to run on the text box.
        /// </summary>
        Cut,
        Copy,
        Paste
    }

    /// <summary>
    /// Defines what type of string values you want to allow
    /// </summary>
    public enum InputTextBoxRestrictions
    {
        /// <summary>
        /// All and None are separate members from Alpha, Numeric and AlphaNumeric, so each needs
        /// its own handling.
        /// </summary>
        Alpha,
        Numeric,
        AlphaNumeric,
        All,
        None
    }
}
