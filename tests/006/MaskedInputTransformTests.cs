/*
 * Wraps a mask transform and some text in MaskedInputEventArgs, then reads back IsValid,
 * MaskedText and UnmaskedText. Transform builds each nested transform class by name and passes any
 * constructor arguments, so both tests share one factory. The theory also checks a round trip:
 * masking the unmasked text must give back the same masked text.
 */
extern alias input;
using System;
using input::ComponentArt.Silverlight.UI.Input;
using Xunit;

namespace Tests.P006
{
    // Part 006's mask transforms, through the event arguments MaskedInput raises when the validity
    // of its text changes.
    public class MaskedInputTransformTests
    {
        // The transforms are internal classes of MaskedInputValidation; they are made by reflection
        // because Mono aborts when a friend assembly reaches the internals of an assembly carrying
        // WPF's ThemeInfo attribute, which it cannot load.
        static MaskedInputTransform Transform(string name, params object[] args)
        {
            // The '+' is the runtime's separator for nested types, so "CreditCard+VisaMasterCard"
            // reaches a class inside CreditCard, which sits inside MaskedInputValidation; passing
            // true makes a wrong name throw instead of returning null.
            Type type = typeof(MaskedInputTransform).Assembly.GetType("ComponentArt.Silverlight.UI.Input.MaskedInputValidation+" + name, true);
            // The arguments pick the constructor by their types; only Custom gets any here, a
            // pattern string and an int.
            return (MaskedInputTransform)Activator.CreateInstance(type, args);
        }

        [Fact]
        public void CardNumberIsValidatedMaskedAndUnmasked()
        {
            // A valid sixteen-digit Visa number is masked with a dash after each group of four,
            // while UnmaskedText keeps the digits as they were typed.
            MaskedInputEventArgs args = new MaskedInputEventArgs(Transform("CreditCard+VisaMasterCard"), "4111111111111111");
            Assert.True(args.IsValid);
            Assert.Equal("4111-1111-1111-1111", args.MaskedText);
            Assert.Equal("4111111111111111", args.UnmaskedText);
        }

        /// <summary>
        /// Each row holds a transform, the input text, the expected validity and the expected
        /// masked text. Invalid rows expect the text back unchanged apart from case: the Canadian
        /// "1ka0b1" fails, yet comes back upper-cased and without the space that a valid code gets.
        /// </summary>
        public static TheoryData<MaskedInputTransform, string, bool, string> Cases()
        {
            return new TheoryData<MaskedInputTransform, string, bool, string>
            {
                { Transform("CreditCard+AmEx"), "378282246310005", true, "3782-822463-10005" },
                { Transform("CreditCard+AmEx"), "37828224631000", false, "37828224631000" },
                // Masked text carries separators, which the patterns do not accept.
                { Transform("CreditCard+VisaMasterCard"), "4111-1111-1111-1111", false, "4111-1111-1111-1111" },
                { Transform("PostalCode+Canada"), "k1a0b1", true, "K1A 0B1" },
                { Transform("PostalCode+Canada"), "1ka0b1", false, "1KA0B1" },
                { Transform("PostalCode+Australia"), "2000", true, "2000" },
                { Transform("ZipCode"), "123456789", true, "12345-6789" },
                { Transform("ZipCode"), "12345", true, "12345" },
                { Transform("ZipCode"), "1234567", false, "1234567" },
                { Transform("Telephone+NorthAmerica_10"), "5555555555", true, "5555555555" },
                { Transform("Telephone+NorthAmerica_7"), "555555", false, "555555" },
                { Transform("EmailAddress"), "first.last+tag@mail.example.org", true, "first.last+tag@mail.example.org" },
                { Transform("EmailAddress"), "name@localhost", false, "name@localhost" },
                { Transform("Custom", @"^[A-Z]{3}-\d+$", 8), "ABC-123", true, "ABC-123" },
                { Transform("Custom", @"^[A-Z]{3}-\d+$", 8), "AB-123", false, "AB-123" },
                { Transform("None"), "", true, "" },
            };
        }

        [Theory]
        [MemberData(nameof(Cases), DisableDiscoveryEnumeration = true)]
        public void EachTransformValidatesAndMasksItsFormat(MaskedInputTransform transform, string text, bool valid, string masked)
        {
            MaskedInputEventArgs args = new MaskedInputEventArgs(transform, text);
            Assert.Equal(valid, args.IsValid);
            Assert.Equal(masked, args.MaskedText);
            // Mask is called directly on the unmasked text, so invalid rows must also give back
            // the same text they were given.
            Assert.Equal(masked, transform.Mask(args.UnmaskedText));
        }
    }
}
