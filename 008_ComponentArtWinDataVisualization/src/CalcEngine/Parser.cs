/*
 * Small value types shared by the parser. One is a name/value pair; the other is a token recording
 * its kind, its text and the character offset in the source where it starts.
 *
 * Parser (part 008) reads a script with the Lexer and builds the ASNode tree that
 * ExpressionEvaluator and the operator libraries walk. A script is a list of statements separated
 * by ';' (a statement ending in a '}' block needs none); a statement is empty, a block
 * '{ ... }', if/else, while, foreach (x in e), try/catch (e), function f(a, b) body,
 * var a, b / var a.b / var a[] with an optional '= e', or an expression. Expressions bind, from
 * loosest to tightest: '=' (right to left), c1 ? e1 : c2 ? e2 : e3 (one node), '||', '&&', the
 * comparisons, '+' '-', '*' '/' '%', unary '-' '!', then '.Member', '[index]' and calls. A call's
 * arguments are argument lists in parentheses, each but the first preceded by a name part, so
 * x.Group(a) Compute(b) holds (a), Compute, (b) and calls GroupCompute. Leaves are numbers
 * (double), quoted text, names, colours (#RGB, #ARGB, #RRGGBB, #AARRGGBB), dates (#2010-01-31#)
 * and arrays [a, b]. Parse returns null on a syntax error and keeps its offset and message.
 */
using System;
using System.Globalization;
using ComponentArt.Win.DataVisualization.Utils;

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
    internal class Parser
    {
        static readonly string[] Keywords = { "if", "else", "while", "foreach", "in", "try", "catch", "function", "var" };

        // Binary operator levels from loosest to tightest; longer texts come before their
        // prefixes, because the lexer matches text as a prefix.
        static readonly string[][] OperatorTexts =
        {
            new string[] { "||" },
            new string[] { "&&" },
            new string[] { "<=", "<", "==", "!=", ">=", ">" },
            new string[] { "+", "-" },
            new string[] { "*", "/", "%" },
        };
        static readonly OpKind[][] OperatorKinds =
        {
            new OpKind[] { OpKind.Or },
            new OpKind[] { OpKind.And },
            new OpKind[] { OpKind.Le, OpKind.Lt, OpKind.Eq, OpKind.Ne, OpKind.Ge, OpKind.Gt },
            new OpKind[] { OpKind.Add, OpKind.Sub },
            new OpKind[] { OpKind.Mul, OpKind.Div, OpKind.Rem },
        };

        Lexer lexer;
        /// <summary>
        /// Offset of the first token after the last '}' of a block, so the statement list can
        /// tell that a statement ended with a block.
        /// </summary>
        int blockEnd;

        public int FailLocation { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Returns a Program node holding the statement list, or null on a syntax error.
        /// </summary>
        public ASNode Parse(string source)
        {
            this.lexer = new Lexer(source);
            this.blockEnd = -1;
            this.FailLocation = 0;
            this.ErrorMessage = null;
            try
            {
                ASNode statements = this.ParseStatementList();
                if (!this.lexer.EOF())
                    this.Fail("';'");
                ASNode program = NewNode(OpKind.Program, 0);
                program.Children.Add(statements);
                return program;
            }
            catch (ParserException ex)
            {
                this.FailLocation = ex.Location;
                this.ErrorMessage = ex.Message;
                return null;
            }
        }

        ASNode ParseStatementList()
        {
            ASNode list = NewNode(OpKind.StatementList, this.lexer.Location);
            for (; ; )
            {
                list.Children.Add(this.ParseStatement());
                if (this.lexer.ScanText(";"))
                    continue;
                if (this.lexer.Location == this.blockEnd && !this.lexer.EOF() && this.lexer.Peek != '}')
                    continue;
                return list;
            }
        }

        ASNode ParseStatement()
        {
            int loc = this.lexer.Location;
            ASNode statement = NewNode(OpKind.Statement, loc);
            char next = this.lexer.Peek;
            if (next == ';' || next == '}' || this.lexer.EOF())
                return statement;

            ASNode inner = null;
            if (next == '{')
                inner = this.ParseBlock();
            else if (this.lexer.ScanName())
            {
                switch (this.lexer.Token.Val)
                {
                    case "if":
                        inner = this.ParseIf(loc);
                        break;
                    case "while":
                        inner = NewNode(OpKind.While, loc);
                        inner.Children.Add(this.ParseCondition());
                        inner.Children.Add(this.ParseStatement());
                        break;
                    case "foreach":
                        inner = this.ParseForEach(loc);
                        break;
                    case "try":
                        inner = this.ParseTryCatch(loc);
                        break;
                    case "function":
                        inner = this.ParseFunctionDeclaration(loc);
                        break;
                    case "var":
                        inner = this.ParseVariableDeclaration(loc);
                        break;
                    default:
                        this.lexer.Location = loc;
                        break;
                }
            }
            if (inner == null)
                inner = this.ParseExpression();
            statement.Children.Add(inner);
            return statement;
        }

        ASNode ParseBlock()
        {
            this.Expect("{");
            ASNode list = this.ParseStatementList();
            this.Expect("}");
            this.blockEnd = this.lexer.Location;
            return list;
        }

        ASNode ParseCondition()
        {
            this.Expect("(");
            ASNode condition = this.ParseExpression();
            this.Expect(")");
            return condition;
        }

        ASNode ParseIf(int loc)
        {
            ASNode node = NewNode(OpKind.If, loc);
            node.Children.Add(this.ParseCondition());
            node.Children.Add(this.ParseStatement());
            // "if (c) a; else b" is accepted as well as "if (c) a else b".
            int save = this.lexer.Location;
            this.lexer.ScanText(";");
            if (this.ScanKeyword("else"))
                node.Children.Add(this.ParseStatement());
            else
                this.lexer.Location = save;
            return node;
        }

        ASNode ParseForEach(int loc)
        {
            ASNode node = NewNode(OpKind.ForEach, loc);
            this.Expect("(");
            this.ScanKeyword("var");
            node.Children.Add(this.ExpectName());
            if (!this.ScanKeyword("in"))
                this.Fail("'in'");
            node.Children.Add(this.ParseExpression());
            this.Expect(")");
            node.Children.Add(this.ParseStatement());
            return node;
        }

        /// <summary>
        /// Children: the try body, the name that receives the message (an empty statement when
        /// there is none) and the catch body.
        /// </summary>
        ASNode ParseTryCatch(int loc)
        {
            ASNode node = NewNode(OpKind.TryCatch, loc);
            node.Children.Add(this.ParseStatement());
            if (!this.ScanKeyword("catch"))
                this.Fail("'catch'");
            if (this.lexer.ScanText("("))
            {
                node.Children.Add(this.ExpectName());
                this.Expect(")");
            }
            else
                node.Children.Add(NewNode(OpKind.Statement, this.lexer.Location));
            node.Children.Add(this.ParseStatement());
            return node;
        }

        /// <summary>
        /// Children: the name, the parameter names and the body.
        /// </summary>
        ASNode ParseFunctionDeclaration(int loc)
        {
            ASNode node = NewNode(OpKind.FunctionDeclaration, loc);
            node.Children.Add(this.ExpectName());
            ASNode parameters = NewNode(OpKind.FunctionDeclarationArgumentList, this.lexer.Location);
            this.Expect("(");
            if (!this.lexer.ScanText(")"))
            {
                do
                    parameters.Children.Add(this.ExpectName());
                while (this.lexer.ScanText(","));
                this.Expect(")");
            }
            node.Children.Add(parameters);
            node.Children.Add(this.ParseStatement());
            return node;
        }

        /// <summary>
        /// var a, b gives one declaration of both names; var a.b.c declares members inside the
        /// variable a; var a[] makes a an empty array. Any of them may be followed by '= value'.
        /// </summary>
        ASNode ParseVariableDeclaration(int loc)
        {
            ASNode node = NewNode(OpKind.VariableDeclaration, loc);
            node.Children.Add(this.ExpectName());
            if (this.lexer.ScanText("."))
            {
                do
                    node = NewNode(OpKind.VariableMemberDeclaration, loc, node, this.ExpectName());
                while (this.lexer.ScanText("."));
            }
            else if (this.lexer.ScanText("["))
            {
                this.Expect("]");
                node = NewNode(OpKind.DeclareArray, loc, node);
            }
            else
            {
                while (this.lexer.ScanText(","))
                    node.Children.Add(this.ExpectName());
            }

            int assignLoc = this.lexer.Location;
            if (this.lexer.ScanText("="))
                node = NewNode(OpKind.Assign, assignLoc, node, this.ParseExpression());
            return node;
        }

        ASNode ParseExpression()
        {
            ASNode left = this.ParseConditional();
            int loc = this.lexer.Location;
            if (this.lexer.ScanText("="))
                return NewNode(OpKind.Assign, loc, left, this.ParseExpression());
            return left;
        }

        /// <summary>
        /// c1 ? e1 : c2 ? e2 : e3 becomes one node with the children c1, e1, c2, e2, e3.
        /// </summary>
        ASNode ParseConditional()
        {
            ASNode condition = this.ParseBinary(0);
            if (!this.lexer.ScanText("?"))
                return condition;
            ASNode node = NewNode(OpKind.ConditionalExpression, condition.Location, condition, this.ParseExpression());
            this.Expect(":");
            ASNode rest = this.ParseConditional();
            if (rest.OpKind == OpKind.ConditionalExpression)
            {
                foreach (ASNode child in rest.Children)
                    node.Children.Add(child);
            }
            else
                node.Children.Add(rest);
            return node;
        }

        ASNode ParseBinary(int level)
        {
            if (level == OperatorTexts.Length)
                return this.ParseUnary();
            ASNode left = this.ParseBinary(level + 1);
            for (; ; )
            {
                int loc = this.lexer.Location;
                int i = 0;
                while (i < OperatorTexts[level].Length && !this.lexer.ScanText(OperatorTexts[level][i]))
                    i++;
                if (i == OperatorTexts[level].Length)
                    return left;
                left = NewNode(OperatorKinds[level][i], loc, left, this.ParseBinary(level + 1));
            }
        }

        ASNode ParseUnary()
        {
            int loc = this.lexer.Location;
            if (this.lexer.ScanText("-"))
                return NewNode(OpKind.Neg, loc, this.ParseUnary());
            if (this.lexer.ScanText("!"))
                return NewNode(OpKind.Not, loc, this.ParseUnary());
            return this.ParsePostfix();
        }

        ASNode ParsePostfix()
        {
            ASNode node = this.ParsePrimary();
            for (; ; )
            {
                int loc = this.lexer.Location;
                if (this.lexer.ScanText("."))
                {
                    ASNodeName member = this.ExpectName();
                    node = NewNode(OpKind.Member, member.Location, node, member);
                }
                else if (this.lexer.ScanText("["))
                    node = NewNode(OpKind.Index, loc, node, this.ParseExpressionList(loc, "]"));
                else if ((node.OpKind == OpKind.Name || node.OpKind == OpKind.Member) && this.lexer.ScanText("("))
                    node = NewNode(OpKind.Function, node.Location, node, this.ParseFunctionArguments(loc));
                else
                    return node;
            }
        }

        /// <summary>
        /// Children: the first argument list, then a name part and an argument list for every
        /// further part, as in Group(a) Compute(total = sum(b)).
        /// </summary>
        ASNode ParseFunctionArguments(int loc)
        {
            ASNode arguments = NewNode(OpKind.FunctionArguments, loc, this.ParseExpressionList(loc, ")"));
            for (; ; )
            {
                int save = this.lexer.Location;
                if (this.lexer.ScanName() && Array.IndexOf(Keywords, this.lexer.Token.Val) < 0)
                {
                    ASNodeName part = new ASNodeName(this.lexer.Token.Val, this.lexer.Token.Loc);
                    int listLoc = this.lexer.Location;
                    if (this.lexer.ScanText("("))
                    {
                        arguments.Children.Add(part);
                        arguments.Children.Add(this.ParseExpressionList(listLoc, ")"));
                        continue;
                    }
                }
                this.lexer.Location = save;
                return arguments;
            }
        }

        /// <summary>
        /// Reads the expressions up to the closing text; the opening text has been read.
        /// </summary>
        ASNode ParseExpressionList(int loc, string close)
        {
            ASNode list = NewNode(OpKind.ExpressionList, loc);
            if (this.lexer.ScanText(close))
                return list;
            do
                list.Children.Add(this.ParseExpression());
            while (this.lexer.ScanText(","));
            this.Expect(close);
            return list;
        }

        ASNode ParsePrimary()
        {
            int loc = this.lexer.Location;
            if (this.lexer.ScanNumber())
            {
                double number;
                string text = this.lexer.Token.Val.Replace('d', 'e').Replace('D', 'e');
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    this.Fail("number");
                return NewLeaf(OpKind.Number, loc, number);
            }
            if (this.lexer.ScanLiteral())
                return NewLeaf(OpKind.Literal, loc, this.lexer.Token.Val);
            if (this.lexer.Peek == '#')
            {
                ASNode date = this.ScanDate(loc);
                if (date != null)
                    return date;
                if (this.lexer.ScanColor())
                    return this.NewColor(loc, this.lexer.Token.Val);
                this.Fail("colour or date");
            }
            if (this.lexer.ScanName())
                return new ASNodeName(this.lexer.Token.Val, loc);
            if (this.lexer.ScanText("("))
            {
                ASNode inner = this.ParseExpression();
                this.Expect(")");
                return inner;
            }
            if (this.lexer.ScanText("["))
                return NewNode(OpKind.ArrayFromExpressionList, loc, this.ParseExpressionList(loc, "]"));
            this.Fail("expression");
            return null;
        }

        /// <summary>
        /// A date between two '#', in digits and - / : . and spaces, read with the invariant
        /// culture: #2010-01-31#, #01/31/2010 12:30#. Returns null for anything else.
        /// </summary>
        ASNode ScanDate(int loc)
        {
            string source = this.lexer.Source;
            int end = loc + 1;
            while ("0123456789-/:. ".IndexOf(source[end]) >= 0)
                end++;
            string text = source.Substring(loc + 1, end - loc - 1);
            DateTime date;
            if (source[end] != '#' || text.IndexOfAny(new char[] { '-', '/' }) < 0
                || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return null;
            this.lexer.Location = end + 1;
            return NewLeaf(OpKind.Literal, loc, date);
        }

        /// <summary>
        /// Kept apart so that only scripts holding a colour load the colour type.
        /// </summary>
        ASNode NewColor(int loc, string digits)
        {
            return NewLeaf(OpKind.Color, loc, ColorExt.FromString("#" + digits));
        }

        bool ScanKeyword(string keyword)
        {
            int save = this.lexer.Location;
            if (this.lexer.ScanName() && this.lexer.Token.Val == keyword)
                return true;
            this.lexer.Location = save;
            return false;
        }

        ASNodeName ExpectName()
        {
            if (!this.lexer.ScanName())
                this.Fail("name");
            return new ASNodeName(this.lexer.Token.Val, this.lexer.Token.Loc);
        }

        void Expect(string text)
        {
            if (!this.lexer.ScanText(text))
                this.Fail("'" + text + "'");
        }

        void Fail(string expected)
        {
            this.lexer.Expected(expected);
            throw new ParserException("Expected " + this.lexer.ExpectedInput, this.lexer.Location);
        }

        static ASNode NewNode(OpKind kind, int loc, params ASNode[] children)
        {
            ASNode node = new ASNode() { OpKind = kind, Location = loc };
            foreach (ASNode child in children)
                node.Children.Add(child);
            return node;
        }

        static ASNode NewLeaf(OpKind kind, int loc, object value)
        {
            return new ASNode() { OpKind = kind, Location = loc, Value = value };
        }
    }
}
