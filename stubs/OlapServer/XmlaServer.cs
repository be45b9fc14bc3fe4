// Stand-in for an OLAP server (outside code, not had here): an XMLA endpoint over HTTP on
// 127.0.0.1. Each POST carries a SOAP envelope whose body is a Discover or an Execute request.
// Discover answers the schema rowsets part 008 asks for (DBSCHEMA_CATALOGS and the MDSCHEMA_
// cubes, dimensions, measure groups, measure group dimensions, measures, hierarchies, levels and
// members), built from the SampleCube and filtered by the request's restrictions. Execute runs the
// MDX statement through MdxQuery. Errors are answered with a SOAP fault in a status 200 reply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace OlapServer
{
    public class XmlaServer
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Xmla = "urn:schemas-microsoft-com:xml-analysis";
        static readonly XNamespace Rowset = "urn:schemas-microsoft-com:xml-analysis:rowset";

        readonly SampleCube cube = new SampleCube();
        readonly HttpListener listener = new HttpListener();

        public XmlaServer(int port)
        {
            Uri = new Uri(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
            listener.Prefixes.Add(Uri.AbsoluteUri);
        }

        public Uri Uri { get; private set; }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            string reply;
            try
            {
                string request;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request = reader.ReadToEnd();
                reply = Envelope(Handle(XElement.Parse(request)));
            }
            catch (Exception ex)
            {
                reply = Envelope(new XElement(Soap + "Fault",
                    new XElement("faultcode", "XMLAnalysisError"),
                    new XElement("faultstring", ex.Message)));
            }
            // Faults go out with status 200 too: the client reads a fault from the reply's body.
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string Envelope(XElement body)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                new XElement(Soap + "Body", body)).ToString();
        }

        XElement Handle(XElement envelope)
        {
            XElement method = envelope.Element(Soap + "Body").Elements().First();
            XElement propertyList = method.Descendants(Xmla + "PropertyList").FirstOrDefault();
            string catalog = propertyList == null ? null : (string)propertyList.Element(Xmla + "Catalog");
            if (catalog != null && catalog != SampleCube.CatalogName)
                throw new InvalidOperationException(string.Format("Catalog '{0}' not found.", catalog));

            if (method.Name == Xmla + "Discover")
            {
                string requestType = (string)method.Element(Xmla + "RequestType");
                Dictionary<string, string> restrictions = method.Descendants(Xmla + "RestrictionList").Elements()
                    .ToDictionary(e => e.Name.LocalName, e => e.Value);
                // The rowset root here holds only row elements, and a column whose value is null
                // is left out of its row. An XMLA server's Discover rowsets also begin with an
                // inline XML schema that describes the columns, and that schema is not written
                // here.
                XElement root = new XElement(Rowset + "root");
                foreach (List<KeyValuePair<string, object>> row in Filter(Rows(requestType), restrictions))
                    root.Add(new XElement(Rowset + "row", row.Where(c => c.Value != null).Select(c => new XElement(Rowset + c.Key, Text(c.Value)))));
                return new XElement(Xmla + "DiscoverResponse", new XElement(Xmla + "return", root));
            }
            if (method.Name == Xmla + "Execute")
            {
                string statement = (string)method.Element(Xmla + "Command").Element(Xmla + "Statement");
                return new XElement(Xmla + "ExecuteResponse", new XElement(Xmla + "return", new MdxQuery(cube, statement).Execute()));
            }
            throw new InvalidOperationException(string.Format("Method {0} is not supported.", method.Name.LocalName));
        }

        static string Text(object value)
        {
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is DateTime)
                return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keeps the rows whose columns equal every restriction given for a column they have.
        /// TREE_OP 1 with MEMBER_UNIQUE_NAME asks for the member's children instead of the member.
        /// </summary>
        static IEnumerable<List<KeyValuePair<string, object>>> Filter(IEnumerable<List<KeyValuePair<string, object>>> rows, Dictionary<string, string> restrictions)
        {
            string treeOp;
            // In XMLA, TREE_OP is a bit mask that asks for the children, siblings, parent, self,
            // descendants or ancestors of MEMBER_UNIQUE_NAME. This stub acts only on the value 1
            // (children). Any other value is simply dropped, so MEMBER_UNIQUE_NAME stays as a
            // plain restriction and matches only the member itself.
            if (restrictions.TryGetValue("TREE_OP", out treeOp))
            {
                restrictions.Remove("TREE_OP");
                string member;
                if (treeOp == "1" && restrictions.TryGetValue("MEMBER_UNIQUE_NAME", out member))
                {
                    restrictions.Remove("MEMBER_UNIQUE_NAME");
                    restrictions["PARENT_UNIQUE_NAME"] = member;
                }
            }
            return rows.Where(row => restrictions.All(r => !row.Any(c => c.Key == r.Key) || Text(row.First(c => c.Key == r.Key).Value) == r.Value));
        }

        static List<KeyValuePair<string, object>> Row(params object[] namesAndValues)
        {
            List<KeyValuePair<string, object>> row = new List<KeyValuePair<string, object>>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row.Add(new KeyValuePair<string, object>((string)namesAndValues[i], namesAndValues[i + 1]));
            return row;
        }

        IEnumerable<List<KeyValuePair<string, object>>> Rows(string requestType)
        {
            string c = SampleCube.CatalogName, n = SampleCube.CubeName;
            switch (requestType)
            {
                case "DBSCHEMA_CATALOGS":
                    yield return Row("CATALOG_NAME", c, "DESCRIPTION", "Sample catalog of the OLAP server stand-in", "ROLES", "", "DATE_MODIFIED", SampleCube.Modified);
                    break;
                case "MDSCHEMA_CUBES":
                    yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "CUBE_TYPE", "CUBE", "LAST_SCHEMA_UPDATE", SampleCube.Modified, "LAST_DATA_UPDATE", SampleCube.Modified,
                        "DESCRIPTION", "Sales by product and region", "IS_DRILLTHROUGH_ENABLED", false, "IS_LINKABLE", false, "IS_WRITE_ENABLED", false, "IS_SQL_ENABLED", false, "CUBE_CAPTION", n);
                    break;
                case "MDSCHEMA_DIMENSIONS":
                    yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "DIMENSION_NAME", "Measures", "DIMENSION_UNIQUE_NAME", cube.Measures.UniqueName, "DIMENSION_CAPTION", "Measures",
                        "DIMENSION_ORDINAL", 0, "DIMENSION_TYPE", 2, "DIMENSION_CARDINALITY", cube.Measures.Members.Count, "DEFAULT_HIERARCHY", cube.Measures.UniqueName, "IS_VIRTUAL", false, "IS_READWRITE", false, "DIMENSION_IS_VISIBLE", true);
                    for (int i = 0; i < cube.Hierarchies.Count; i++)
                    {
                        CubeHierarchy h = cube.Hierarchies[i];
                        yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "DIMENSION_NAME", h.DimensionName, "DIMENSION_UNIQUE_NAME", h.DimensionUniqueName, "DIMENSION_CAPTION", h.DimensionName,
                            "DIMENSION_ORDINAL", i + 1, "DIMENSION_TYPE", 3, "DIMENSION_CARDINALITY", h.Members.Count, "DEFAULT_HIERARCHY", h.UniqueName, "IS_VIRTUAL", false, "IS_READWRITE", false, "DIMENSION_IS_VISIBLE", true);
                    }
                    break;
                case "MDSCHEMA_MEASUREGROUPS":
                    yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "MEASUREGROUP_NAME", SampleCube.MeasureGroupName, "MEASUREGROUP_CAPTION", SampleCube.MeasureGroupName, "IS_WRITE_ENABLED", false);
                    break;
                case "MDSCHEMA_MEASUREGROUP_DIMENSIONS":
                    foreach (CubeHierarchy h in cube.Hierarchies)
                        yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "MEASUREGROUP_NAME", SampleCube.MeasureGroupName, "DIMENSION_UNIQUE_NAME", h.DimensionUniqueName,
                            "DIMENSION_IS_VISIBLE", true, "DIMENSION_IS_FACT_DIMENSION", false);
                    break;
                case "MDSCHEMA_MEASURES":
                    foreach (CubeMember m in cube.Measures.Members)
                        yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "MEASURE_NAME", m.Name, "MEASURE_UNIQUE_NAME", m.UniqueName, "MEASURE_CAPTION", m.Name, "MEASURE_AGGREGATOR", 1,
                            "DATA_TYPE", 5, "NUMERIC_PRECISION", 16, "NUMERIC_SCALE", 2, "MEASURE_IS_VISIBLE", true, "MEASUREGROUP_NAME", SampleCube.MeasureGroupName, "DEFAULT_FORMAT_STRING", cube.FormatString(m));
                    break;
                case "MDSCHEMA_HIERARCHIES":
                    for (int i = 0; i < cube.Hierarchies.Count; i++)
                    {
                        CubeHierarchy h = cube.Hierarchies[i];
                        yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "DIMENSION_UNIQUE_NAME", h.DimensionUniqueName, "HIERARCHY_NAME", h.Name, "HIERARCHY_UNIQUE_NAME", h.UniqueName,
                            "HIERARCHY_CAPTION", h.Name, "DIMENSION_TYPE", 3, "HIERARCHY_CARDINALITY", h.Members.Count, "DEFAULT_MEMBER", h.DefaultMember.UniqueName, "ALL_MEMBER", h.DefaultMember.UniqueName,
                            "STRUCTURE", 0, "IS_VIRTUAL", false, "IS_READWRITE", false, "DIMENSION_IS_VISIBLE", true, "HIERARCHY_ORDINAL", i + 1, "DIMENSION_IS_SHARED", true,
                            "HIERARCHY_IS_VISIBLE", true, "HIERARCHY_ORIGIN", 1, "HIERARCHY_DISPLAY_FOLDER", "");
                    }
                    break;
                case "MDSCHEMA_LEVELS":
                    foreach (CubeHierarchy h in cube.Hierarchies)
                    {
                        for (int level = 0; level < h.LevelNames.Length; level++)
                            yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "DIMENSION_UNIQUE_NAME", h.DimensionUniqueName, "HIERARCHY_UNIQUE_NAME", h.UniqueName,
                                "LEVEL_NAME", h.LevelNames[level], "LEVEL_UNIQUE_NAME", h.LevelUniqueName(level), "LEVEL_CAPTION", h.LevelNames[level], "LEVEL_NUMBER", level,
                                "LEVEL_CARDINALITY", h.Members.Count(m => m.LevelNumber == level), "LEVEL_TYPE", level == 0 ? 1 : 0, "LEVEL_IS_VISIBLE", true);
                    }
                    break;
                case "MDSCHEMA_MEMBERS":
                    foreach (CubeHierarchy h in cube.Hierarchies)
                    {
                        foreach (CubeMember m in h.Members)
                            yield return Row("CATALOG_NAME", c, "CUBE_NAME", n, "DIMENSION_UNIQUE_NAME", h.DimensionUniqueName, "HIERARCHY_UNIQUE_NAME", h.UniqueName,
                                "LEVEL_UNIQUE_NAME", m.LevelUniqueName, "LEVEL_NUMBER", m.LevelNumber, "MEMBER_ORDINAL", m.PreOrder, "MEMBER_NAME", m.Name, "MEMBER_UNIQUE_NAME", m.UniqueName,
                                "MEMBER_TYPE", m.Parent == null ? 1 : 0, "MEMBER_CAPTION", m.Name, "CHILDREN_CARDINALITY", m.Children.Count, "PARENT_LEVEL", m.Parent == null ? 0 : m.Parent.LevelNumber,
                                "PARENT_UNIQUE_NAME", m.Parent == null ? null : m.Parent.UniqueName, "PARENT_COUNT", m.Parent == null ? 0 : 1);
                    }
                    break;
                // Every rowset not listed above, such as DISCOVER_PROPERTIES or MDSCHEMA_SETS,
                // comes back as a SOAP fault from this stub, while an XMLA server answers them.
                default:
                    throw new InvalidOperationException(string.Format("Rowset {0} is not supported.", requestType));
            }
        }
    }
}
