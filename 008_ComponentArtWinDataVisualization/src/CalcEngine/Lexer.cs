/*
 * Scans an expression string on demand, one Scan method call at a time. Each call skips whitespace
 * and // comments, then tries to match a name, number, quoted literal, colour or exact text at the
 * current offset. On a match it stores a Token, moves the offset past it and returns true. On
 * failure it returns false, with the offset left after any space it skipped. A '\0' appended to
 * the input acts as a sentinel, so lookahead stops there instead of running past the end.
 */
using System;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    internal class Lexer
    {
        int loc;
        private string input;
        Token token;
        /// <summary>
        /// Holds the message about which input was expected; every successful scan clears it, and
        /// Expected(string) sets it.
        /// </summary>
        string expected = "";

        public Lexer(string input)
        {
            // The '\0' sentinel lets every scan loop test input[loc] without a bounds check. A
            // '\0' inside the input is likewise treated as the end.
            this.input = input + '\0';
        }

        public int Location
        {
            // Reading Location skips whitespace and comments first, so it moves the lexer to the
            // start of the next token.
            get { this.SkipSpace(); return this.loc; }
            set { this.loc = value; }
        }

        public Token Token
        {
            get { return this.token; }
        }

        public string Source
        {
            get { return this.input; }
        }

        public string ExpectedInput
        {
            get { return expected; }
        }

        public char Peek
        {
            // Returns the current character without skipping space; at the end of input this is
            // the sentinel.
            get { return this.input[this.loc]; }
        }

        public bool ScanName()
        {
            this.AddExpected("Name", false);
            this.SkipSpace();
            // The location is taken after skipping space, so it points at the name's first
            // character.
            int nloc = this.loc;
            string src = this.ScanSimpleName();
            if (src == null)
            {
                return false;
            }
            else
            {
                this.token = new Token(TokenKind.Name, src, nloc);
                expected = "";
                return true;
            }
        }

        private string ScanSimpleName()
        {
            this.SkipSpace();
            int source = this.loc;
            int start = source;
            // A name starts with a letter or underscore and continues with letters, digits or
            // underscores. Example: "_a1+b" yields "_a1" and stops at '+'.
            if (!char.IsLetter(input[source]) && input[source] != '_')
            {
                return null;
            }
            source++;
            while (char.IsLetterOrDigit(input[source]) || input[source] == '_')
            {
                source++;
            }

            this.loc = source;
            return input.Substring(start, source - start);
        }

        public bool ScanNumber()
        {
            this.AddExpected("Constant", false);

            this.SkipSpace();
            int source = this.loc;
            if (!char.IsDigit(input[source]))
            {
                return false;
            }
            int start = source;
            while (char.IsDigit(input[source]))
            {
                source++;
            }
            // The fraction is optional: a '.' followed by any number of digits, so "3." is
            // accepted as a number.
            if (input[source] == '.')
            {
                source++;
                while (char.IsDigit(input[source]))
                {
                    source++;
                }
            }
            // An exponent marker counts only when a sign follows it. "1.5e+3" is one token, while
            // for "2e3" the scan backs up, so the token is "2" and the lexer stops at 'e'.
            if (input[source] == 'D' || input[source] == 'd' || input[source] == 'E' || input[source] == 'e')
            {
                source++;
                if (input[source] == '+' || input[source] == '-')
                {
                    source++;
                    while (char.IsDigit(input[source]))
                    {
                        source++;
                    }
                }
                else
                {
                    source--;
                }
            }

            // The token takes loc before it is advanced, which is the number's first character.
            this.token = new Token(TokenKind.Number, input.Substring(start, source - start), this.loc);
            this.loc = source;
            expected = "";
            return true;
        }

        /// <summary>
        /// 这里支持单引号和双引号
        /// </summary>
        public bool ScanLiteral()
        {
            this.AddExpected("Literal", false);

            this.SkipSpace();
            // Either quote character opens a literal, and only the same character closes it, so
            // 'say "hi"' keeps the double quotes as text.
            char open = input[this.loc];

            if (open != '\'' && open != '"')
            {
                return false;
            }

            string src = "";
            int source = this.loc + 1;
            while (input[source] != open && !this.EOF(input, source))
            {
                // A backslash makes the next character literal without translating it: 'it\'s'
                // gives it's, and \n gives n.
                if (input[source] == '\\' && !this.EOF(input, source + 1))
                {
                    source++;
                }

                src += input[source];

                source++;
            }
            // Reaching the sentinel before the closing quote throws ParserException at the offset
            // of the opening quote.
            if (this.EOF(input, source))
            {
                throw new ParserException("String literal not closed", this.loc);
            }
            this.token = new Token(TokenKind.Literal, src, this.loc);
            // Moves past the closing quote.
            this.loc = source + 1;
            expected = "";
            return true;
        }

        public bool ScanText(string text)
        {
            AddExpected(text, true);
            this.SkipSpace();
            // Avoids taking a Substring past the end; the length counted here includes the
            // sentinel.
            if (input.Length - loc < text.Length)
            {
                return false;
            }
            // Matches text as a prefix only, without checking the character that follows, so "in"
            // also matches the start of "index".
            if (text.CompareTo(input.Substring(loc, text.Length)) == 0)
            {
                token = new Token(TokenKind.Text, text, this.loc);
                loc += text.Length;
                expected = "";
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool ScanColor()
        {
            this.SkipSpace();
            int source = this.loc;
            // Colour tokens start with '#', and the token value leaves it out. Example: "#FF8800"
            // gives "FF8800".
            if (input[source] != '#')
            {
                return false;
            }
            AddExpected("Color constant digits", false);
            source++;
            int start = source;
            while (char.IsLetterOrDigit(input[source]))
            {
                source++;
            }
            int count = source - start;
            // Only 3, 4, 6 or 8 characters are accepted, and they must also parse as hexadecimal,
            // so "#GGG" has a valid length but still fails.
            if (count != 3 && count != 4 && count != 6 && count != 8)
            {
                return false;
            }
            try
            {
                UInt32.Parse(input.Substring(start, source - start), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            catch
            {
                return false;
            }
            this.token = new Token(TokenKind.Color, input.Substring(start, source - start), this.loc);
            this.loc = source;
            expected = "";
            return true;
        }

        bool EOF(string input, int position)
        {
            // Being past the end or at the sentinel both count as end of input.
            return position >= input.Length || input[position] == '\0';
        }

        public bool EOF()
        {
            return input[loc] == '\0';
        }

        public void SkipSpace()
        {
            while (true)
            {
                char ch = input[loc];
                // A '//' comment runs to the newline or the sentinel, and the newline is then
                // skipped as whitespace on the next pass. The lookahead at loc + 1 stays in range
                // because ch is not the sentinel.
                if (ch == '/' && input[loc + 1] == '/')
                {
                    loc += 2;
                    while (input[loc] != '\n' && input[loc] != '\0')
                    {
                        loc++;
                    }
                }
                else if (char.IsWhiteSpace(ch))
                {
                    loc++;
                }
                else
                {
                    break;
                }
            }
        }

        void AddExpected(string token, bool quoted)
        {
        }

        bool Expected(string token, bool quoted)
        {
            expected = "";
            AddExpected(token, quoted);
            return true;
        }

        /// <summary>
        /// Sets the message that ExpectedInput returns, and always returns true.
        /// </summary>
        internal bool Expected(string ex)
        {
            expected = ex;
            return true;
        }
    }
}
