/*
 * Small value types shared by the parser. One is a name/value pair; the other is a token recording
 * its kind, its text and the character offset in the source where it starts.
 */
namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    internal struct NamedData
    {
        public string Name;
        public object Value;

        public NamedData(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }
    }

    internal class Token
    {
        public int Loc;
        public string Val;
        public TokenKind Kind;
        public Token(TokenKind kind, string val, int loc)
        {
            this.Kind = kind;
            this.Val = val;
            this.Loc = loc;
        }
    }
}
