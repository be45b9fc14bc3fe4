/*
 * Abstract base for input transforms: subclasses set the length limit, allowed-character
 * restriction, mask format, placeholder and validation regex, then implement Mask, Unmask and
 * Validate.
 */
using System;
using System.Text.RegularExpressions;

namespace ComponentArt.Silverlight.UI.Input
{
    public abstract class MaskedInputTransform
    {
        public Int32 maxLength;
        public InputTextBoxRestrictions Restrict = InputTextBoxRestrictions.All;
        public String maskFormat = "";
        public Regex validationRegex = new Regex(".*");
        public String maskVisual = "";

        public abstract String Mask(String input);

        public abstract String Unmask(String input);

        public abstract Boolean Validate(String input);
    }
}
