namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// Defines the behavior and look of the masked input field, 
    /// </summary>
    public enum MaskedInputTextMode
    {
        SingleLine,
        Password
    }

    /// <summary>
    /// Selects a built-in input pattern, or Custom for a user-defined mask.
    /// </summary>
    public enum MaskedInputTransformMode
    {
        CreditCard_VisaMasterCard,
        CreditCard_AmEx,
        Custom,
        Telephone_NorthAmerica,
        ZipCode,
        PostalCode_Canada,
        PostalCode_Australia,
        EmailAddress,
        Telephone_NorthAmerica_10,
        Telephone_NorthAmerica_7,
        /// <summary>
        /// None is the last member, so the default value of this type is CreditCard_VisaMasterCard,
        /// not None.
        /// </summary>
        None
    }
}
