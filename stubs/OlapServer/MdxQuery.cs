// Stand-in for an OLAP server (outside code, not had here): runs one MDX SELECT against the
// SampleCube and writes the result in the XMLA MDDataSet format. It understands the statements
// part 008's query builder writes: WITH MEMBER ... AS AGGREGATE(set), SELECT with NON EMPTY axes,
// DIMENSION PROPERTIES and ON n, FROM [cube], WHERE set; sets written as { ... }, ( ... ) tuples,
// member, hierarchy or dimension names (a hierarchy or dimension stands for its default member),
// HIERARCHIZE(set [, POST]), DRILLDOWNMEMBER(set, set [, RECURSIVE]), CROSSJOIN, INTERSECT (which
// matches tuples by unique name and keeps the second set's), EXCEPT, DESCENDANTS(member, ,
// SELF_AND_AFTER) and VISUALTOTALS(set) (which totals each member over the lowest of its
// descendants the set holds; a member with none keeps its own value). Cell values are computed
// from the cube's fact rows; cells with no rows are left out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace OlapServer
{
    public class MdxQuery
    {
        static readonly XNamespace Md = "urn:schemas-microsoft-com:xml-analysis:mddataset";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        readonly SampleCube cube;
        readonly List<string> tokens;
        int position;

        class AxisSpec
        {
            public bool NonEmpty;
            public List<List<CubeMember>> Tuples;
            public List<string> Properties = new List<string>();
            public int Ordinal;
        }

        public MdxQuery(SampleCube cube, string statement)
        {
            this.cube = cube;
            this.tokens = Tokenize(statement);
        }

        public XElement Execute()
        {
            if (Accept("WITH"))
            {
                while (Accept("MEMBER"))
                {
                    string name = Next();
                    Expect("AS");
                    Expect("AGGREGATE");
                    Expect("(");
                    List<List<CubeMember>> set = ParseSet();
                    Expect(")");
                    DefineAggregate(name, set);
                }
            }
            Expect("SELECT");
            List<AxisSpec> axes = new List<AxisSpec>();
            do
            {
                AxisSpec axis = new AxisSpec();
                if (Accept("NON"))
                {
                    Expect("EMPTY");
                    axis.NonEmpty = true;
                }
                axis.Tuples = ParseSet();
                if (Accept("DIMENSION"))
                {
                    Expect("PROPERTIES");
                    do axis.Properties.Add(Next()); while (Accept(","));
                }
                Expect("ON");
                // Only a number is read after ON here; real MDX also accepts axis names such as
                // COLUMNS and ROWS, which make int.Parse throw in this stub.
                axis.Ordinal = int.Parse(Next(), CultureInfo.InvariantCulture);
                axes.Add(axis);
            } while (Accept(","));
            Expect("FROM");
            string cubeName = Next();
            if (cubeName != "[" + SampleCube.CubeName + "]")
                throw new InvalidOperationException(string.Format("Cube {0} not found.", cubeName));
            List<List<CubeMember>> slicer = null;
            if (Accept("WHERE"))
                slicer = ParseSet();
            if (position < tokens.Count)
                throw new FormatException(string.Format("Unexpected '{0}' in the statement.", tokens[position]));
            axes = axes.OrderBy(a => a.Ordinal).ToList();

            if (slicer == null)
            {
                // The slicer holds the default member of every hierarchy used on no axis.
                var used = new HashSet<CubeHierarchy>(axes.SelectMany(a => a.Tuples.SelectMany(t => t.Select(m => m.Hierarchy))));
                slicer = new List<List<CubeMember>> { new[] { cube.Measures }.Concat(cube.Hierarchies).Where(h => !used.Contains(h)).Select(h => h.DefaultMember).ToList() };
            }

            // NON EMPTY drops the positions of an axis whose cells are all empty.
            List<List<List<CubeMember>>> kept = axes.Select(a => a.Tuples).ToList();
            for (int i = 0; i < axes.Count; i++)
            {
                if (!axes[i].NonEmpty)
                    continue;
                int axisIndex = i;
                kept[i] = axes[i].Tuples.Where(t => AnyCell(axes, axisIndex, t, slicer)).ToList();
            }

            XElement cellData = new XElement(Md + "CellData");
            int[] lengths = kept.Select(k => k.Count).ToArray();
            int cellCount = lengths.Aggregate(1, (a, b) => a * b);
            for (int ordinal = 0; ordinal < cellCount; ordinal++)
            {
                List<CubeMember> coordinates = new List<CubeMember>();
                int rest = ordinal;
                for (int i = 0; i < kept.Count; i++)
                {
                    coordinates.AddRange(kept[i][rest % lengths[i]]);
                    rest /= lengths[i];
                }
                CubeMember measure;
                double? value = Value(coordinates, slicer, out measure);
                if (value == null)
                    continue;
                cellData.Add(new XElement(Md + "Cell", new XAttribute("CellOrdinal", ordinal),
                    new XElement(Md + "Value", new XAttribute(Xsi + "type", "xsd:double"), value.Value.ToString("R", CultureInfo.InvariantCulture)),
                    new XElement(Md + "FmtValue", value.Value.ToString(cube.FormatString(measure), CultureInfo.InvariantCulture))));
            }

            XElement axesInfo = new XElement(Md + "AxesInfo");
            XElement axesElement = new XElement(Md + "Axes");
            for (int i = 0; i < axes.Count; i++)
            {
                string name = "Axis" + i;
                axesInfo.Add(AxisInfo(name, axes[i].Tuples, axes[i].Properties));
                axesElement.Add(AxisElement(name, kept[i], axes[i].Properties));
            }
            axesInfo.Add(AxisInfo("SlicerAxis", slicer, new List<string>()));
            axesElement.Add(AxisElement("SlicerAxis", slicer, new List<string>()));

            return new XElement(Md + "root",
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi.NamespaceName),
                new XElement(Md + "OlapInfo",
                    new XElement(Md + "CubeInfo", new XElement(Md + "Cube",
                        new XElement(Md + "CubeName", SampleCube.CubeName),
                        new XElement(Md + "LastDataUpdate", SampleCube.Modified.ToString("s")),
                        new XElement(Md + "LastSchemaUpdate", SampleCube.Modified.ToString("s")))),
                    axesInfo,
                    new XElement(Md + "CellInfo",
                        new XElement(Md + "Value", new XAttribute("name", "VALUE")),
                        new XElement(Md + "FmtValue", new XAttribute("name", "FORMATTED_VALUE")))),
                axesElement,
                cellData);
        }

        bool AnyCell(List<AxisSpec> axes, int axisIndex, List<CubeMember> tuple, List<List<CubeMember>> slicer)
        {
            IEnumerable<List<CubeMember>> combinations = new[] { tuple };
            for (int i = 0; i < axes.Count; i++)
            {
                if (i == axisIndex)
                    continue;
                List<List<CubeMember>> other = axes[i].Tuples;
                combinations = combinations.SelectMany(c => other.Select(t => c.Concat(t).ToList())).ToList();
            }
            CubeMember measure;
            return combinations.Any(c => Value(c, slicer, out measure) != null);
        }

        /// <summary>
        /// Sums the chosen measure over the fact rows that every coordinate member covers, once for
        /// each slicer tuple; null when no row is covered.
        /// </summary>
        double? Value(List<CubeMember> coordinates, List<List<CubeMember>> slicer, out CubeMember measure)
        {
            measure = null;
            double? sum = null;
            foreach (List<CubeMember> slice in slicer)
            {
                List<CubeMember> all = coordinates.Concat(slice).ToList();
                measure = all.FirstOrDefault(m => m.MeasureIndex >= 0) ?? cube.Measures.DefaultMember;
                // Every measure is summed over the covered fact rows here. A real server
                // aggregates each measure with its own aggregate function, which can also be
                // count, min or max.
                foreach (FactRow row in cube.Rows)
                {
                    if (all.All(m => m.Hierarchy == cube.Measures || Covers(m, row)))
                        sum = (sum ?? 0) + row.Values[measure.MeasureIndex];
                }
            }
            return sum;
        }

        static bool Covers(CubeMember member, FactRow row)
        {
            if (member.Aggregated != null)
                return member.Aggregated.Any(m => Covers(m, row));
            return IsWithin(row.Leaves[member.Hierarchy], member);
        }

        // Whether member is ancestor or one of its descendants.
        static bool IsWithin(CubeMember member, CubeMember ancestor)
        {
            for (CubeMember m = member; m != null; m = m.Parent)
            {
                if (m == ancestor)
                    return true;
            }
            return false;
        }

        XElement AxisInfo(string name, List<List<CubeMember>> tuples, List<string> properties)
        {
            XElement axisInfo = new XElement(Md + "AxisInfo", new XAttribute("name", name));
            if (tuples.Count > 0)
            {
                foreach (CubeMember member in tuples[0])
                {
                    string h = member.Hierarchy.UniqueName;
                    XElement info = new XElement(Md + "HierarchyInfo", new XAttribute("name", h),
                        new XElement(Md + "UName", new XAttribute("name", h + ".[MEMBER_UNIQUE_NAME]"), new XAttribute("type", "xsd:string")),
                        new XElement(Md + "Caption", new XAttribute("name", h + ".[MEMBER_CAPTION]"), new XAttribute("type", "xsd:string")),
                        new XElement(Md + "LName", new XAttribute("name", h + ".[LEVEL_UNIQUE_NAME]"), new XAttribute("type", "xsd:string")),
                        new XElement(Md + "LNum", new XAttribute("name", h + ".[LEVEL_NUMBER]"), new XAttribute("type", "xsd:int")),
                        new XElement(Md + "DisplayInfo", new XAttribute("name", h + ".[DISPLAY_INFO]"), new XAttribute("type", "xsd:unsignedInt")));
                    foreach (string property in properties)
                        info.Add(new XElement(Md + property, new XAttribute("name", h + ".[" + property + "]")));
                    axisInfo.Add(info);
                }
            }
            return axisInfo;
        }

        XElement AxisElement(string name, List<List<CubeMember>> tuples, List<string> properties)
        {
            XElement tuplesElement = new XElement(Md + "Tuples");
            foreach (List<CubeMember> tuple in tuples)
            {
                XElement tupleElement = new XElement(Md + "Tuple");
                foreach (CubeMember member in tuple)
                {
                    // DisplayInfo here is only the child count. A real XMLA server also sets flag
                    // bits above the low 16 bits, such as drilled-down and
                    // same-parent-as-previous.
                    XElement memberElement = new XElement(Md + "Member", new XAttribute("Hierarchy", member.Hierarchy.UniqueName),
                        new XElement(Md + "UName", member.UniqueName),
                        new XElement(Md + "Caption", member.Name),
                        new XElement(Md + "LName", member.LevelUniqueName),
                        new XElement(Md + "LNum", member.LevelNumber),
                        new XElement(Md + "DisplayInfo", member.Children.Count));
                    // Only CHILDREN_CARDINALITY and PARENT_UNIQUE_NAME get values in this stub.
                    // Any other requested property is declared in AxisInfo but gets no element on
                    // the member, whereas a real server returns its value.
                    foreach (string property in properties)
                    {
                        if (property == "CHILDREN_CARDINALITY")
                            memberElement.Add(new XElement(Md + property, member.Children.Count));
                        else if (property == "PARENT_UNIQUE_NAME" && member.Parent != null)
                            memberElement.Add(new XElement(Md + property, member.Parent.UniqueName));
                    }
                    tupleElement.Add(memberElement);
                }
                tuplesElement.Add(tupleElement);
            }
            return new XElement(Md + "Axis", new XAttribute("name", name), tuplesElement);
        }

        void DefineAggregate(string name, List<List<CubeMember>> set)
        {
            CubeHierarchy hierarchy = new[] { cube.Measures }.Concat(cube.Hierarchies).FirstOrDefault(h => name.StartsWith(h.UniqueName + "."));
            if (hierarchy == null)
                throw new InvalidOperationException(string.Format("No hierarchy for the calculated member {0}.", name));
            CubeMember member = new CubeMember
            {
                UniqueName = name,
                Name = name.Substring(name.LastIndexOf(".[", StringComparison.Ordinal) + 2).TrimEnd(']'),
                Hierarchy = hierarchy,
                Aggregated = set.Select(t => t[0]).ToList()
            };
            calculated[name] = member;
        }
        readonly Dictionary<string, CubeMember> calculated = new Dictionary<string, CubeMember>();

        List<List<CubeMember>> ParseSet()
        {
            string token = Next();
            List<List<CubeMember>> result = new List<List<CubeMember>>();
            if (token == "{")
            {
                if (!Accept("}"))
                {
                    do result.AddRange(ParseSet()); while (Accept(","));
                    Expect("}");
                }
                return result;
            }
            if (token == "(")
            {
                result = ParseSet();
                while (Accept(","))
                    result = CrossJoin(result, ParseSet());
                Expect(")");
                return result;
            }
            if (token.StartsWith("[") || token.StartsWith("&"))
            {
                result.Add(new List<CubeMember> { ResolveMember(token) });
                return result;
            }

            string function = token.ToUpperInvariant();
            Expect("(");
            List<List<CubeMember>> first = ParseSet();
            switch (function)
            {
                case "HIERARCHIZE":
                    bool post = Accept(",") && ExpectWord("POST");
                    result = first.OrderBy(t => t, new HierarchyOrder(post)).ToList();
                    break;
                case "DRILLDOWNMEMBER":
                    Expect(",");
                    HashSet<CubeMember> drill = new HashSet<CubeMember>(ParseSet().Select(t => t[0]));
                    bool recursive = Accept(",") && ExpectWord("RECURSIVE");
                    result = DrillDown(first, drill, recursive);
                    break;
                case "CROSSJOIN":
                    result = first;
                    while (Accept(","))
                        result = CrossJoin(result, ParseSet());
                    break;
                case "INTERSECT":
                    Expect(",");
                    List<List<CubeMember>> second = ParseSet();
                    result = first.Select(t => second.FirstOrDefault(s => s.Select(m => m.UniqueName).SequenceEqual(t.Select(m => m.UniqueName)))).Where(t => t != null).ToList();
                    break;
                case "EXCEPT":
                    Expect(",");
                    List<List<CubeMember>> excluded = ParseSet();
                    result = first.Where(t => !excluded.Any(s => s.SequenceEqual(t))).ToList();
                    break;
                case "DESCENDANTS":
                    // Only the SELF_AND_AFTER form: the member and everything below it.
                    Expect(",");
                    Expect(",");
                    ExpectWord("SELF_AND_AFTER");
                    foreach (List<CubeMember> tuple in first)
                        AddDescendants(tuple[0], result);
                    break;
                case "VISUALTOTALS":
                    List<CubeMember> held = first.Select(t => t[0]).ToList();
                    foreach (CubeMember member in held)
                    {
                        List<CubeMember> lowest = held.Where(m => m != member && IsWithin(m, member) && !held.Any(d => d != m && IsWithin(d, m))).ToList();
                        result.Add(new List<CubeMember> { lowest.Count == 0 ? member : member.TotalOf(lowest) });
                    }
                    break;
                // Any other MDX function, such as TOPCOUNT, FILTER or ORDER, is rejected with a
                // FormatException here, though a real server supports them.
                default:
                    throw new FormatException(string.Format("Function {0} is not supported.", token));
            }
            Expect(")");
            return result;
        }

        static List<List<CubeMember>> CrossJoin(List<List<CubeMember>> a, List<List<CubeMember>> b)
        {
            return a.SelectMany(x => b.Select(y => x.Concat(y).ToList())).ToList();
        }

        static List<List<CubeMember>> DrillDown(List<List<CubeMember>> set, HashSet<CubeMember> drill, bool recursive)
        {
            List<List<CubeMember>> result = new List<List<CubeMember>>();
            foreach (List<CubeMember> tuple in set)
            {
                result.Add(tuple);
                CubeMember member = tuple[tuple.Count - 1];
                if (drill.Contains(member))
                {
                    List<List<CubeMember>> children = member.Children.Select(c => tuple.Take(tuple.Count - 1).Concat(new[] { c }).ToList()).ToList();
                    result.AddRange(recursive ? DrillDown(children, drill, true) : children);
                }
            }
            return result;
        }

        static void AddDescendants(CubeMember member, List<List<CubeMember>> result)
        {
            result.Add(new List<CubeMember> { member });
            foreach (CubeMember child in member.Children)
                AddDescendants(child, result);
        }

        CubeMember ResolveMember(string name)
        {
            CubeMember member;
            if (calculated.TryGetValue(name, out member) || cube.MembersByName.TryGetValue(name, out member))
                return member;
            CubeHierarchy hierarchy = cube.FindHierarchy(name);
            if (hierarchy != null)
                return hierarchy.DefaultMember;
            throw new InvalidOperationException(string.Format("Member {0} not found.", name));
        }

        class HierarchyOrder : IComparer<List<CubeMember>>
        {
            readonly bool post;
            public HierarchyOrder(bool post) { this.post = post; }
            public int Compare(List<CubeMember> x, List<CubeMember> y)
            {
                for (int i = 0; i < Math.Min(x.Count, y.Count); i++)
                {
                    int c = post ? x[i].PostOrder.CompareTo(y[i].PostOrder) : x[i].PreOrder.CompareTo(y[i].PreOrder);
                    if (c != 0)
                        return c;
                }
                return x.Count.CompareTo(y.Count);
            }
        }

        string Next()
        {
            if (position >= tokens.Count)
                throw new FormatException("Unexpected end of the statement.");
            return tokens[position++];
        }

        bool Accept(string token)
        {
            if (position < tokens.Count && string.Equals(tokens[position], token, StringComparison.OrdinalIgnoreCase))
            {
                position++;
                return true;
            }
            return false;
        }

        void Expect(string token)
        {
            if (!Accept(token))
                throw new FormatException(string.Format("'{0}' expected at '{1}'.", token, position < tokens.Count ? tokens[position] : "end"));
        }

        bool ExpectWord(string word)
        {
            Expect(word);
            return true;
        }

        /// <summary>
        /// Splits the statement into punctuation, words and names; a name is a run of [..] or
        /// &amp;[..] parts joined by dots, with ]] standing for ] inside brackets.
        /// </summary>
        static List<string> Tokenize(string text)
        {
            List<string> result = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if ("{}(),".IndexOf(c) >= 0)
                {
                    result.Add(c.ToString());
                    i++;
                }
                else if (c == '[' || c == '&')
                {
                    StringBuilder name = new StringBuilder();
                    while (i < text.Length && (text[i] == '[' || text[i] == '&'))
                    {
                        if (text[i] == '&')
                            name.Append(text[i++]);
                        int start = i++;
                        while (i < text.Length && !(text[i] == ']' && (i + 1 >= text.Length || text[i + 1] != ']')))
                            i += text[i] == ']' ? 2 : 1;
                        if (i >= text.Length)
                            throw new FormatException("Unclosed '[' in the statement.");
                        name.Append(text, start, ++i - start);
                        if (i + 1 < text.Length && text[i] == '.' && (text[i + 1] == '[' || text[i + 1] == '&'))
                            name.Append(text[i++]);
                    }
                    result.Add(name.ToString());
                }
                else if (char.IsLetterOrDigit(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                        i++;
                    result.Add(text.Substring(start, i - start));
                }
                else
                {
                    // Only names, words, numbers and the characters {}(), are read. String
                    // literals, operators such as * or -, and dotted member functions like
                    // .Members therefore end in this exception, unlike in full MDX.
                    throw new FormatException(string.Format("Unexpected character '{0}' in the statement.", c));
                }
            }
            return result;
        }
    }
}
