/*
 * Maps colour names and hex codes to WPF Color values, and writes a Color back out as hex. A
 * static table of name–colour pairs is copied once into a dictionary by the static constructor,
 * and FromName and FromString read only that dictionary. FromString instead parses anything
 * starting with '#' digit by digit, with the number of digits choosing the layout. An unknown name
 * falls back to the Transparent entry in FromName but raises an exception in FromString, and hex
 * digits that cannot be parsed fall back to transparent white. ToString writes the eight-digit
 * #AARRGGBB form that FromString's eight-digit branch reads back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.Utils
{
    /// <summary>
    /// Holds no instance state; every lookup goes through colorDictionary, which exists once the
    /// static constructor has run on first use of the class.
    /// </summary>
    public static class ColorExt
    {
        #region Private Static Fields

        /// <summary>
        /// Source list for colorDictionary. Every name must be unique, because the static
        /// constructor adds each one with Dictionary.Add, which throws on a repeated key; that
        /// exception would make every later use of the class fail with a type initialization error.
        /// All entries are opaque (A=255) except Transparent, whose alpha is 0 over white channels.
        /// Names are stored with the exact capitalisation that lookups must match.
        /// </summary>
        private static ColorItem[] colorTable = new ColorItem[]
        {
            new ColorItem() { name="AliceBlue", color=new Color(){A=255, R=240, G=248, B=255}},
            new ColorItem() { name="AntiqueWhite", color=new Color(){A=255, R=250, G=235, B=215}},
            new ColorItem() { name="Aqua", color=new Color(){A=255, R=0, G=255, B=255}},
            new ColorItem() { name="Aquamarine", color=new Color(){A=255, R=127, G=255, B=212}},
            new ColorItem() { name="Azure", color=new Color(){A=255, R=240, G=255, B=255}},
            new ColorItem() { name="Beige", color=new Color(){A=255, R=245, G=245, B=220}},
            new ColorItem() { name="Bisque", color=new Color(){A=255, R=255, G=228, B=196}},
            new ColorItem() { name="Black", color=new Color(){A=255, R=0, G=0, B=0}},
            new ColorItem() { name="BlanchedAlmond", color=new Color(){A=255, R=255, G=235, B=205}},
            new ColorItem() { name="Blue", color=new Color(){A=255, R=0, G=0, B=255}},
            new ColorItem() { name="BlueViolet", color=new Color(){A=255, R=138, G=43, B=226}},
            new ColorItem() { name="Brown", color=new Color(){A=255, R=165, G=42, B=42}},
            new ColorItem() { name="BurlyWood", color=new Color(){A=255, R=222, G=184, B=135}},
            new ColorItem() { name="CadetBlue", color=new Color(){A=255, R=95, G=158, B=160}},
            new ColorItem() { name="Chartreuse", color=new Color(){A=255, R=127, G=255, B=0}},
            new ColorItem() { name="Chocolate", color=new Color(){A=255, R=210, G=105, B=30}},
            new ColorItem() { name="Coral", color=new Color(){A=255, R=255, G=127, B=80}},
            new ColorItem() { name="CornflowerBlue", color=new Color(){A=255, R=100, G=149, B=237}},
            new ColorItem() { name="Cornsilk", color=new Color(){A=255, R=255, G=248, B=220}},
            new ColorItem() { name="Crimson", color=new Color(){A=255, R=220, G=20, B=60}},
            new ColorItem() { name="Cyan", color=new Color(){A=255, R=0, G=255, B=255}},
            new ColorItem() { name="DarkBlue", color=new Color(){A=255, R=0, G=0, B=139}},
            new ColorItem() { name="DarkCyan", color=new Color(){A=255, R=0, G=139, B=139}},
            new ColorItem() { name="DarkGoldenrod", color=new Color(){A=255, R=184, G=134, B=11}},
            new ColorItem() { name="DarkGray", color=new Color(){A=255, R=169, G=169, B=169}},
            new ColorItem() { name="DarkGreen", color=new Color(){A=255, R=0, G=100, B=0}},
            new ColorItem() { name="DarkKhaki", color=new Color(){A=255, R=189, G=183, B=107}},
            new ColorItem() { name="DarkMagenta", color=new Color(){A=255, R=139, G=0, B=139}},
            new ColorItem() { name="DarkOliveGreen", color=new Color(){A=255, R=85, G=107, B=47}},
            new ColorItem() { name="DarkOrange", color=new Color(){A=255, R=255, G=140, B=0}},
            new ColorItem() { name="DarkOrchid", color=new Color(){A=255, R=153, G=50, B=204}},
            new ColorItem() { name="DarkRed", color=new Color(){A=255, R=139, G=0, B=0}},
            new ColorItem() { name="DarkSalmon", color=new Color(){A=255, R=233, G=150, B=122}},
            new ColorItem() { name="DarkSeaGreen", color=new Color(){A=255, R=143, G=188, B=143}},
            new ColorItem() { name="DarkSlateBlue", color=new Color(){A=255, R=72, G=61, B=139}},
            new ColorItem() { name="DarkSlateGray", color=new Color(){A=255, R=47, G=79, B=79}},
            new ColorItem() { name="DarkTurquoise", color=new Color(){A=255, R=0, G=206, B=209}},
            new ColorItem() { name="DarkViolet", color=new Color(){A=255, R=148, G=0, B=211}},
            new ColorItem() { name="DeepPink", color=new Color(){A=255, R=255, G=20, B=147}},
            new ColorItem() { name="DeepSkyBlue", color=new Color(){A=255, R=0, G=191, B=255}},
            new ColorItem() { name="DimGray", color=new Color(){A=255, R=105, G=105, B=105}},
            new ColorItem() { name="DodgerBlue", color=new Color(){A=255, R=30, G=144, B=255}},
            new ColorItem() { name="Firebrick", color=new Color(){A=255, R=178, G=34, B=34}},
            new ColorItem() { name="FloralWhite", color=new Color(){A=255, R=255, G=250, B=240}},
            new ColorItem() { name="ForestGreen", color=new Color(){A=255, R=34, G=139, B=34}},
            new ColorItem() { name="Fuchsia", color=new Color(){A=255, R=255, G=0, B=255}},
            new ColorItem() { name="Gainsboro", color=new Color(){A=255, R=220, G=220, B=220}},
            new ColorItem() { name="GhostWhite", color=new Color(){A=255, R=248, G=248, B=255}},
            new ColorItem() { name="Gold", color=new Color(){A=255, R=255, G=215, B=0}},
            new ColorItem() { name="Goldenrod", color=new Color(){A=255, R=218, G=165, B=32}},
            new ColorItem() { name="Gray", color=new Color(){A=255, R=128, G=128, B=128}},
            new ColorItem() { name="Green", color=new Color(){A=255, R=0, G=128, B=0}},
            new ColorItem() { name="GreenYellow", color=new Color(){A=255, R=173, G=255, B=47}},
            new ColorItem() { name="Honeydew", color=new Color(){A=255, R=240, G=255, B=240}},
            new ColorItem() { name="HotPink", color=new Color(){A=255, R=255, G=105, B=180}},
            new ColorItem() { name="IndianRed", color=new Color(){A=255, R=205, G=92, B=92}},
            new ColorItem() { name="Indigo", color=new Color(){A=255, R=75, G=0, B=130}},
            new ColorItem() { name="Ivory", color=new Color(){A=255, R=255, G=255, B=240}},
            new ColorItem() { name="Khaki", color=new Color(){A=255, R=240, G=230, B=140}},
            new ColorItem() { name="Lavender", color=new Color(){A=255, R=230, G=230, B=250}},
            new ColorItem() { name="LavenderBlush", color=new Color(){A=255, R=255, G=240, B=245}},
            new ColorItem() { name="LawnGreen", color=new Color(){A=255, R=124, G=252, B=0}},
            new ColorItem() { name="LemonChiffon", color=new Color(){A=255, R=255, G=250, B=205}},
            new ColorItem() { name="LightBlue", color=new Color(){A=255, R=173, G=216, B=230}},
            new ColorItem() { name="LightCoral", color=new Color(){A=255, R=240, G=128, B=128}},
            new ColorItem() { name="LightCyan", color=new Color(){A=255, R=224, G=255, B=255}},
            new ColorItem() { name="LightGoldenrodYellow", color=new Color(){A=255, R=250, G=250, B=210}},
            new ColorItem() { name="LightGray", color=new Color(){A=255, R=211, G=211, B=211}},
            new ColorItem() { name="LightGreen", color=new Color(){A=255, R=144, G=238, B=144}},
            new ColorItem() { name="LightPink", color=new Color(){A=255, R=255, G=182, B=193}},
            new ColorItem() { name="LightSalmon", color=new Color(){A=255, R=255, G=160, B=122}},
            new ColorItem() { name="LightSeaGreen", color=new Color(){A=255, R=32, G=178, B=170}},
            new ColorItem() { name="LightSkyBlue", color=new Color(){A=255, R=135, G=206, B=250}},
            new ColorItem() { name="LightSlateGray", color=new Color(){A=255, R=119, G=136, B=153}},
            new ColorItem() { name="LightSteelBlue", color=new Color(){A=255, R=176, G=196, B=222}},
            new ColorItem() { name="LightYellow", color=new Color(){A=255, R=255, G=255, B=224}},
            new ColorItem() { name="Lime", color=new Color(){A=255, R=0, G=255, B=0}},
            new ColorItem() { name="LimeGreen", color=new Color(){A=255, R=50, G=205, B=50}},
            new ColorItem() { name="Linen", color=new Color(){A=255, R=250, G=240, B=230}},
            new ColorItem() { name="Magenta", color=new Color(){A=255, R=255, G=0, B=255}},
            new ColorItem() { name="Maroon", color=new Color(){A=255, R=128, G=0, B=0}},
            new ColorItem() { name="MediumAquamarine", color=new Color(){A=255, R=102, G=205, B=170}},
            new ColorItem() { name="MediumBlue", color=new Color(){A=255, R=0, G=0, B=205}},
            new ColorItem() { name="MediumOrchid", color=new Color(){A=255, R=186, G=85, B=211}},
            new ColorItem() { name="MediumPurple", color=new Color(){A=255, R=147, G=112, B=219}},
            new ColorItem() { name="MediumSeaGreen", color=new Color(){A=255, R=60, G=179, B=113}},
            new ColorItem() { name="MediumSlateBlue", color=new Color(){A=255, R=123, G=104, B=238}},
            new ColorItem() { name="MediumSpringGreen", color=new Color(){A=255, R=0, G=250, B=154}},
            new ColorItem() { name="MediumTurquoise", color=new Color(){A=255, R=72, G=209, B=204}},
            new ColorItem() { name="MediumVioletRed", color=new Color(){A=255, R=199, G=21, B=133}},
            new ColorItem() { name="MidnightBlue", color=new Color(){A=255, R=25, G=25, B=112}},
            new ColorItem() { name="MintCream", color=new Color(){A=255, R=245, G=255, B=250}},
            new ColorItem() { name="MistyRose", color=new Color(){A=255, R=255, G=228, B=225}},
            new ColorItem() { name="Moccasin", color=new Color(){A=255, R=255, G=228, B=181}},
            new ColorItem() { name="NavajoWhite", color=new Color(){A=255, R=255, G=222, B=173}},
            new ColorItem() { name="Navy", color=new Color(){A=255, R=0, G=0, B=128}},
            new ColorItem() { name="OldLace", color=new Color(){A=255, R=253, G=245, B=230}},
            new ColorItem() { name="Olive", color=new Color(){A=255, R=128, G=128, B=0}},
            new ColorItem() { name="OliveDrab", color=new Color(){A=255, R=107, G=142, B=35}},
            new ColorItem() { name="Orange", color=new Color(){A=255, R=255, G=165, B=0}},
            new ColorItem() { name="OrangeRed", color=new Color(){A=255, R=255, G=69, B=0}},
            new ColorItem() { name="Orchid", color=new Color(){A=255, R=218, G=112, B=214}},
            new ColorItem() { name="PaleGoldenrod", color=new Color(){A=255, R=238, G=232, B=170}},
            new ColorItem() { name="PaleGreen", color=new Color(){A=255, R=152, G=251, B=152}},
            new ColorItem() { name="PaleTurquoise", color=new Color(){A=255, R=175, G=238, B=238}},
            new ColorItem() { name="PaleVioletRed", color=new Color(){A=255, R=219, G=112, B=147}},
            new ColorItem() { name="PapayaWhip", color=new Color(){A=255, R=255, G=239, B=213}},
            new ColorItem() { name="PeachPuff", color=new Color(){A=255, R=255, G=218, B=185}},
            new ColorItem() { name="Peru", color=new Color(){A=255, R=205, G=133, B=63}},
            new ColorItem() { name="Pink", color=new Color(){A=255, R=255, G=192, B=203}},
            new ColorItem() { name="Plum", color=new Color(){A=255, R=221, G=160, B=221}},
            new ColorItem() { name="PowderBlue", color=new Color(){A=255, R=176, G=224, B=230}},
            new ColorItem() { name="Purple", color=new Color(){A=255, R=128, G=0, B=128}},
            new ColorItem() { name="Red", color=new Color(){A=255, R=255, G=0, B=0}},
            new ColorItem() { name="RosyBrown", color=new Color(){A=255, R=188, G=143, B=143}},
            new ColorItem() { name="RoyalBlue", color=new Color(){A=255, R=65, G=105, B=225}},
            new ColorItem() { name="SaddleBrown", color=new Color(){A=255, R=139, G=69, B=19}},
            new ColorItem() { name="Salmon", color=new Color(){A=255, R=250, G=128, B=114}},
            new ColorItem() { name="SandyBrown", color=new Color(){A=255, R=244, G=164, B=96}},
            new ColorItem() { name="SeaGreen", color=new Color(){A=255, R=46, G=139, B=87}},
            new ColorItem() { name="SeaShell", color=new Color(){A=255, R=255, G=245, B=238}},
            new ColorItem() { name="Sienna", color=new Color(){A=255, R=160, G=82, B=45}},
            new ColorItem() { name="Silver", color=new Color(){A=255, R=192, G=192, B=192}},
            new ColorItem() { name="SkyBlue", color=new Color(){A=255, R=135, G=206, B=235}},
            new ColorItem() { name="SlateBlue", color=new Color(){A=255, R=106, G=90, B=205}},
            new ColorItem() { name="SlateGray", color=new Color(){A=255, R=112, G=128, B=144}},
            new ColorItem() { name="Snow", color=new Color(){A=255, R=255, G=250, B=250}},
            new ColorItem() { name="SpringGreen", color=new Color(){A=255, R=0, G=255, B=127}},
            new ColorItem() { name="SteelBlue", color=new Color(){A=255, R=70, G=130, B=180}},
            new ColorItem() { name="Tan", color=new Color(){A=255, R=210, G=180, B=140}},
            new ColorItem() { name="Teal", color=new Color(){A=255, R=0, G=128, B=128}},
            new ColorItem() { name="Thistle", color=new Color(){A=255, R=216, G=191, B=216}},
            new ColorItem() { name="Tomato", color=new Color(){A=255, R=255, G=99, B=71}},
            new ColorItem() { name="Transparent", color=new Color(){A=0, R=255, G=255, B=255}}, // Special
            new ColorItem() { name="Turquoise", color=new Color(){A=255, R=64, G=224, B=208}},
            new ColorItem() { name="Violet", color=new Color(){A=255, R=238, G=130, B=238}},
            new ColorItem() { name="Wheat", color=new Color(){A=255, R=245, G=222, B=179}},
            new ColorItem() { name="White", color=new Color(){A=255, R=255, G=255, B=255}},
            new ColorItem() { name="WhiteSmoke", color=new Color(){A=255, R=245, G=245, B=245}},
            new ColorItem() { name="Yellow", color=new Color(){A=255, R=255, G=255, B=0}},
            new ColorItem() { name="YellowGreen", color=new Color(){A=255, R=154, G=205, B=50}}
        };

        /// <summary>
        /// Name-to-colour lookup built from colorTable with the default string comparer, so keys
        /// are case-sensitive: "Red" is found and "red" is not. It is written only in the static
        /// constructor and only read afterwards.
        /// </summary>
        private static Dictionary<string, Color> colorDictionary;

        #endregion


        #region Constructor

        /// <summary>
        /// Runs once, before the first member of ColorExt is used. The colorTable initializer has
        /// already run by then, because static field initializers run before the static constructor
        /// body.
        /// </summary>
        static ColorExt()
        {
            colorDictionary = new Dictionary<string,Color>();
            // Copies the table in order; a duplicate name throws here, so the table can only be
            // extended with names it does not already hold.
            foreach (ColorItem ci in colorTable)
                colorDictionary.Add(ci.name, ci.color);
        }

        #endregion


        #region Public Methods

       	/// <summary>
       	/// Looks up an exact, case-sensitive name and never throws for an unknown one. A null name
       	/// is passed on to TryGetValue, which throws ArgumentNullException.
       	/// </summary>
       	public static Color FromName(string name)
		{
			// Receives the table colour when the name is found; otherwise it is overwritten on the
			// next line.
			Color result;

			// Unknown names such as "red" or "#FF0000" fall back to the Transparent entry (alpha
			// 0, white channels), so a misspelt name renders as invisible instead of failing.
			if (!colorDictionary.TryGetValue(name, out result))
				result = colorDictionary["Transparent"];

			return result;
		}

        /// <summary>
        /// Accepts either '#' followed by hex digits or an exact colour name. The channel strings
        /// start as opaque black and are overwritten by whichever length branch matches. The result
        /// variable starts as transparent white and is kept only if hex parsing throws. A null
        /// string fails at the StartsWith call.
        /// </summary>
        public static Color FromString(string str)
        {
            // Fallback kept when a '#' string holds characters that are not hex digits. For
            // example, "#GG0000" ends here because byte.Parse throws and the empty catch keeps
            // this value.
            Color result = new Color(){A=0, R=255, G=255, B=255};
            // Used as they stand when the digit count after '#' is not 3, 4, 6 or 8. In that case
            // nothing overwrites them, so "#12345" or a bare "#" parses as A=255, R=0, G=0, B=0.
            string a="FF", r="00", b="00", g="00";

            if(str.StartsWith("#"))
            {
                // Drops the '#' so that the length of the remaining digits picks the layout.
                str = str.Substring(1);

                // Short RGB form: each digit is doubled, so "#F80" gives r "FF", g "88" and b
                // "00", which is A=255, R=255, G=136, B=0. Alpha keeps its opaque default.
                if(str.Length == 3)
                {
                    r = str.Substring(0,1)+str.Substring(0,1);
                    g = str.Substring(1,1)+str.Substring(1,1);
                    b = str.Substring(2,1)+str.Substring(2,1);
                }
                else if(str.Length == 4)
                {
 					// Short ARGB form puts alpha first. For example, "#8F80" gives a "88" (136)
 					// and then the same channels as "#F80".
 					a = str.Substring(0,1)+str.Substring(0,1);
                    r = str.Substring(1,1)+str.Substring(1,1);
                    g = str.Substring(2,1)+str.Substring(2,1);
                    b = str.Substring(3,1)+str.Substring(3,1);
               }
                else if(str.Length == 6)
                {
                    // Full RRGGBB pairs; alpha stays "FF", so six-digit codes are always opaque.
                    r = str.Substring(0,2);
                    g = str.Substring(2,2);
                    b = str.Substring(4,2);
                }
                else if(str.Length == 8)
                {
 					// AARRGGBB, the same layout ToString writes, so its output reads back
 					// unchanged. For example, "#80FF8800" gives A=128, R=255, G=136, B=0.
 					a = str.Substring(0,2);
                    r = str.Substring(2,2);
                    g = str.Substring(4,2);
                    b = str.Substring(6,2);
               }
                // Each channel string holds at most two hex digits, so byte.Parse cannot overflow
                // a byte. It fails only on characters that are not hex digits, including spaces or
                // a "0x" prefix, because AllowHexSpecifier on its own permits neither.
                try
                {
                    // All four channels are parsed before result is assigned, so a single bad
                    // channel leaves the whole colour at the transparent-white fallback rather
                    // than a partly updated value.
                    result = new Color(){A=byte.Parse(a, NumberStyles.AllowHexSpecifier), R=byte.Parse(r, NumberStyles.AllowHexSpecifier), G=byte.Parse(g, NumberStyles.AllowHexSpecifier), B=byte.Parse(b, NumberStyles.AllowHexSpecifier)};
                }
                catch{};
            }
			else if(!colorDictionary.TryGetValue(str, out result))
				throw new Exception("Invalid Color value \'"+str+"\'.");

			// On the name path, result holds the dictionary colour. An unknown name such as "red"
			// never reaches this line because it throws first, whereas FromName would return
			// Transparent for it.
			return result;
        }

        /// <summary>
        /// Always writes nine characters: '#' followed by alpha, red, green and blue as two
        /// uppercase hex digits each. For example, A=255, R=255, G=136, B=0 gives "#FFFF8800".
        /// Names are not restored, so FromName("Red") comes back as "#FFFF0000".
        /// </summary>
        public static string ToString(Color c)
        {
            return "#"+c.A.ToString("X2")+c.R.ToString("X2")+c.G.ToString("X2")+c.B.ToString("X2");
        }

        #endregion

        #region Private Structures

        /// <summary>
        /// Private name–colour pair used only to write colorTable as an initializer list; after the
        /// static constructor, lookups use the dictionary.
        /// </summary>
        private struct ColorItem
        {
            public string name;
            public Color color;
        }

        #endregion
    }
}
