/*
 * Concrete masking rules for credit cards, postal codes, phone numbers, ZIP codes, e-mail, custom
 * patterns and no mask, each a MaskedInputTransform whose constructor sets its length limit,
 * character restriction, mask format and placeholder. MaskedInputEventArgs runs one transform's
 * Validate, Mask and Unmask on the same text and stores the three results. The card, postal, phone
 * and ZIP patterns are anchored and contain no separators, so Validate expects the unmasked form.
 * Where Mask adds separators (cards, Canada, nine-digit ZIP), it does so only on a full match and
 * otherwise returns the text unchanged, apart from Canada's uppercasing.
 */
using System;
using System.Text.RegularExpressions;

namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// Snapshot of one text under one transform; the fields are filled once in the constructor and
    /// are not recomputed if the text later changes.
    /// </summary>
    public class MaskedInputEventArgs
    {
        public bool IsValid;
        public String MaskedText;
        public String UnmaskedText;
        /// <summary>
        /// All three calls get the same raw text, so MaskedText and UnmaskedText are each derived
        /// from it directly, not from each other. A null mit throws; a null text throws in
        /// transforms that inspect it, while None returns true and passes null through.
        /// </summary>
        public MaskedInputEventArgs(MaskedInputTransform mit, String text)
        {
            IsValid = mit.Validate(text);
            MaskedText = mit.Mask(text);
            UnmaskedText = mit.Unmask(text);
        }
    }

    internal class MaskedInputValidation
    {
        internal class CreditCard
        {
            internal class AmEx : MaskedInputTransform
            {
                /// <summary>
                /// Holds the MatchCollection from the latest Validate call; only Validate reads it,
                /// and the other transforms below use their matches field the same way.
                /// </summary>
                private MatchCollection matches;
                /// <summary>
                /// Declared static, so it hides the inherited instance field of the same name; Mask
                /// and Validate here use this pattern, while the base field keeps its ".*" value.
                /// </summary>
                private static Regex validationRegex = 
                    new Regex(@"^(\d{4})(\d{6})(\d{5})$",RegexOptions.Singleline);

                public AmEx()
                {
                    maxLength = 15;
                    maskFormat = "####-######-#####";
                    maskVisual = "0000-000000-00000";
                    Restrict = InputTextBoxRestrictions.Numeric;
                }

                /// <summary>
                /// A full 15-digit match is split 4-6-5, e.g. "378282246310005" becomes
                /// "3782-822463-10005"; any other input matches nothing and Replace returns it
                /// unchanged.
                /// </summary>
                public override string Mask(string input)
                {
                    String returnValue =
                        validationRegex.Replace(input, "$1-$2-$3");

                    return returnValue;
                }

                /// <summary>
                /// Removes every hyphen wherever it sits, so "3782-822463-10005" becomes
                /// "378282246310005"; other characters are left as they are.
                /// </summary>
                public override string Unmask(string input)
                {
                    return input.Replace("-","");
                }

                /// <summary>
                /// The pattern is anchored, so there is at most one match: true only for exactly 15
                /// digits, and the hyphenated masked form fails.
                /// </summary>
                public override bool Validate(string input)
                {
                    matches = validationRegex.Matches(input);
                    if (matches.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            internal class VisaMasterCard : MaskedInputTransform
            {
                private MatchCollection matches;
                private static Regex validationRegex = 
                    new Regex(@"^(\d{4})(\d{4})(\d{4})(\d{4})$",RegexOptions.Singleline);

                public VisaMasterCard()
                {
                    maxLength = 16;
                    maskFormat = "####-####-####-####";
                    maskVisual = "0000-0000-0000-0000";
                    Restrict = InputTextBoxRestrictions.Numeric;
                }

                /// <summary>
                /// A full 16-digit match is split into four groups, e.g. "4111111111111111" becomes
                /// "4111-1111-1111-1111"; anything else comes back unchanged.
                /// </summary>
                public override string Mask(string input)
                {
                    String returnValue =
                        validationRegex.Replace(input, "$1-$2-$3-$4");

                    return returnValue;
                }

                public override string Unmask(string input)
                {
                    return input.Replace("-", "");
                }

                /// <summary>
                /// True only for exactly 16 digits with no separators.
                /// </summary>
                public override bool Validate(string input)
                {
                    matches = validationRegex.Matches(input);
                    if (matches.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        internal class Custom : MaskedInputTransform
        {
            private MatchCollection matches;

            /// <summary>
            /// The pattern goes into the inherited instance field (this class declares no static
            /// one); maskFormat and maskVisual stay empty and Restrict stays All. An invalid
            /// pattern makes the Regex constructor throw ArgumentException.
            /// </summary>
            public Custom(String regex,Int32 length)
            {
                validationRegex = new Regex(regex);
                maxLength = length;
            }

            public override string Mask(string input)
            {
                return input;
            }

            public override string Unmask(string input)
            {
                return input;
            }

            /// <summary>
            /// A match anywhere counts unless the caller's pattern is anchored, so "\d{3}" accepts
            /// "ab1234"; Mask and Unmask leave the text as is.
            /// </summary>
            public override bool Validate(string input)
            {
                matches = validationRegex.Matches(input);
                if (matches.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        internal class EmailAddress : MaskedInputTransform
        {
            private MatchCollection matches;
            private static Regex validationRegex = new Regex(@"^\s*[\w\-\+_]+(\.[\w\-\+_]+)*\@[\w\-\+_]+\.[\w\-\+_]+(\.[\w\-\+_]+)*\s*$", RegexOptions.Singleline);

            public EmailAddress()
            {
                maxLength = 320;
                maskFormat = "*@*.*";
                maskVisual = "name@domain.com";
                Restrict = InputTextBoxRestrictions.All;
            }

            /// <summary>
            /// Returns input as is, so any leading or trailing whitespace that Validate accepted is
            /// kept.
            /// </summary>
            public override string Mask(string input)
            {
                return input;
            }

            public override string Unmask(string input)
            {
                return input;
            }

            public override bool Validate(string input)
            {
                matches = validationRegex.Matches(input);
                if (matches.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Accepts any text: Validate returns true without reading its argument, and Mask and
        /// Unmask return it unchanged.
        /// </summary>
        internal class None : MaskedInputTransform
        {
            public None()
            {
                maxLength = 320;
                maskFormat = "*";
                maskVisual = "";
                Restrict = InputTextBoxRestrictions.All;
            }

            public override string Mask(string input)
            {
                return input;
            }

            public override string Unmask(string input)
            {
                return input;
            }

            public override bool Validate(string input)
            {
                return true;
            }
        }

        internal class PostalCode
        {
            internal class Canada : MaskedInputTransform
            {
                private MatchCollection matches;
                /// <summary>
                /// Letter-digit-letter then digit-letter-digit with no space and uppercase only,
                /// which is why Mask and Validate uppercase first.
                /// </summary>
                private static Regex validationRegex = new Regex(@"^([A-Z]\d[A-Z])(\d[A-Z]\d)$",RegexOptions.Singleline);

                public Canada()
                {
                    maxLength = 6;
                    maskFormat = "### ###";
                    maskVisual = "H0H 0H0";
                    Restrict = InputTextBoxRestrictions.AlphaNumeric;
                }

                /// <summary>
                /// "k1a0b1" becomes "K1A 0B1"; input that does not match still comes back
                /// uppercased.
                /// </summary>
                public override string Mask(string input)
                {
                    input = input.ToUpper();
                    String returnValue =
                        validationRegex.Replace(input, "$1 $2");

                    return returnValue;
                }

                /// <summary>
                /// Removes spaces only and keeps case: "K1A 0B1" becomes "K1A0B1".
                /// </summary>
                public override string Unmask(string input)
                {
                    return input.Replace(" ","");
                }

                /// <summary>
                /// Uppercases a local copy so "k1a0b1" passes; "K1A 0B1" fails because of the
                /// space.
                /// </summary>
                public override bool Validate(string input)
                {
                    input = input.ToUpper();
                    matches = validationRegex.Matches(input);
                    if (matches.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            internal class Australia : MaskedInputTransform
            {
                private MatchCollection matches;
                /// <summary>
                /// Exactly four digits; nothing else matches.
                /// </summary>
                private static Regex validationRegex = new Regex(@"^(\d{4})$",RegexOptions.Singleline);

                public Australia()
                {
                    maxLength = 4;
                    maskFormat = "####";
                    maskVisual = "0000";
                    Restrict = InputTextBoxRestrictions.Numeric;
                }

                public override string Mask(string input)
                {
                    return input;
                }

                public override string Unmask(string input)
                {
                    return input;
                }

                public override bool Validate(string input)
                {
                    matches = validationRegex.Matches(input);
                    if (matches.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        internal class Telephone
        {
            internal class NorthAmerica_10 : MaskedInputTransform
            {
                private MatchCollection matches;
                /// <summary>
                /// Exactly ten digits: "5555555555" passes, while text with parentheses, spaces or
                /// hyphens fails.
                /// </summary>
                private static Regex validationRegex = new Regex(@"^(\d{10})$",RegexOptions.Singleline);

                public NorthAmerica_10()
                {
                    maxLength = 10;
                    maskFormat = "(###) ###-####";
                    maskVisual = "(555) 555-5555";
                    Restrict = InputTextBoxRestrictions.Numeric;
                }

                public override string Mask(string input)
                {
                    return input;
                }

                public override string Unmask(string input)
                {
                    return input;
                }

                public override bool Validate(string input)
                {
                    matches = validationRegex.Matches(input);
                    if (matches.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            internal class NorthAmerica_7 : MaskedInputTransform
            {
                private MatchCollection matches;
                /// <summary>
                /// Exactly seven digits with no hyphen.
                /// </summary>
                private static Regex validationRegex = new Regex(@"^(\d{7})$",RegexOptions.Singleline);

                public NorthAmerica_7()
                {
                    maxLength = 7;
                    maskFormat = "###-####";
                    maskVisual = "555-5555";
                    Restrict = InputTextBoxRestrictions.Numeric;
                }

                public override string Mask(string input)
                {
                    return input;
                }

                public override string Unmask(string input)
                {
                    return input;
                }

                public override bool Validate(string input)
                {
                    matches = validationRegex.Matches(input);
                    if (matches.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        internal class ZipCode : MaskedInputTransform
        {
            private MatchCollection matches;
            /// <summary>
            /// validationRegex splits nine digits 5+4 for Mask; validationRegex_long matches
            /// exactly five digits and is used only as Validate's fallback.
            /// </summary>
            private static Regex validationRegex = new Regex(@"^(\d{5})(\d{4})$",RegexOptions.Singleline);
            private static Regex validationRegex_long = new Regex(@"^(\d{5})$", RegexOptions.Singleline);

            public ZipCode()
            {
                maxLength = 9;
                maskFormat = "#####-####";
                maskVisual = "00000-0000";
                Restrict = InputTextBoxRestrictions.Numeric;
            }

            /// <summary>
            /// Only a nine-character input is hyphenated: "123456789" becomes "12345-6789"; "12345"
            /// is returned as is, and a nine-character string with a non-digit fails the match and
            /// comes back unchanged.
            /// </summary>
            public override string Mask(string input)
            {
                Int32 len = input.Length;
                if (len == 9) {
                    return validationRegex.Replace(input, "$1-$2");
                }
                else
                {
                    return input;
                }
            }

            public override string Unmask(string input)
            {
                return input.Replace("-", "");
            }

            /// <summary>
            /// Tries the nine-digit pattern, then the five-digit one: "123456789" and "12345" pass,
            /// "12345-6789" and "1234" fail.
            /// </summary>
            public override bool Validate(string input)
            {
                matches = validationRegex.Matches(input);
                if (matches.Count > 0)
                {
                    return true;
                }
                else
                {
                    matches = validationRegex_long.Matches(input);
                    if (matches.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
    }
}
