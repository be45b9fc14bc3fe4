// Stand-in for an OLAP server (outside code, not had here): the one cube it serves, held as data.
// Catalog "OlapDemo" holds cube "Sales" with two dimensions, Product (hierarchy Products: All,
// Category, Item) and Region (hierarchy Regions: All, Country), the measures Sales Amount and
// Units in one measure group, and the fact rows below. Members, levels and schema rows are built
// from those rows; cell values are sums over the rows a cell's members cover.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OlapServer
{
    public class CubeMember
    {
        public string UniqueName;
        public string Name;
        public CubeHierarchy Hierarchy;
        public int LevelNumber;
        public CubeMember Parent;
        public List<CubeMember> Children = new List<CubeMember>();
        // Index of a measure in the fact rows' values; -1 for other members.
        public int MeasureIndex = -1;
        // Members a calculated (WITH MEMBER ... AS AGGREGATE) member or a VISUALTOTALS total
        // stands for; null otherwise.
        public List<CubeMember> Aggregated;
        public int PreOrder, PostOrder;

        public string LevelUniqueName { get { return Hierarchy.LevelUniqueName(LevelNumber); } }

        // A copy of the member that stands for the given members (a VISUALTOTALS total).
        public CubeMember TotalOf(List<CubeMember> members)
        {
            CubeMember total = (CubeMember)MemberwiseClone();
            total.Aggregated = members;
            return total;
        }
    }

    public class CubeHierarchy
    {
        public string DimensionName;
        public string Name;
        public string[] LevelNames;
        // Members in hierarchy order (parents before children).
        public List<CubeMember> Members = new List<CubeMember>();

        public string DimensionUniqueName { get { return "[" + DimensionName + "]"; } }
        public string UniqueName { get { return Name == null ? DimensionUniqueName : DimensionUniqueName + ".[" + Name + "]"; } }
        public CubeMember DefaultMember { get { return Members[0]; } }
        public string LevelUniqueName(int levelNumber) { return UniqueName + ".[" + LevelNames[levelNumber] + "]"; }
    }

    public class FactRow
    {
        public Dictionary<CubeHierarchy, CubeMember> Leaves = new Dictionary<CubeHierarchy, CubeMember>();
        public double[] Values;
    }

    public class SampleCube
    {
        public const string CatalogName = "OlapDemo";
        public const string CubeName = "Sales";
        public const string MeasureGroupName = "Sales";
        public static readonly DateTime Modified = new DateTime(2024, 1, 15, 9, 30, 0);

        // Category, Item, Country, Sales Amount, Units.
        static readonly object[][] Facts =
        {
            new object[] { "Bikes", "Road Bike", "Canada", 1200.0, 3.0 },
            new object[] { "Bikes", "Road Bike", "USA", 2400.0, 6.0 },
            new object[] { "Bikes", "Mountain Bike", "USA", 1500.0, 3.0 },
            new object[] { "Bikes", "Mountain Bike", "France", 1000.0, 2.0 },
            new object[] { "Accessories", "Helmet", "Canada", 150.0, 5.0 },
            new object[] { "Accessories", "Helmet", "USA", 300.0, 10.0 },
            new object[] { "Accessories", "Lock", "France", 80.0, 4.0 },
            new object[] { "Clothing", "Jersey", "USA", 200.0, 4.0 },
        };

        // Name and format of each measure, in the order of the fact values.
        static readonly string[][] MeasureDefinitions =
        {
            new[] { "Sales Amount", "#,##0.00" },
            new[] { "Units", "#,##0" },
        };

        public CubeHierarchy Products, Regions, Measures;
        public List<CubeHierarchy> Hierarchies = new List<CubeHierarchy>();
        public List<FactRow> Rows = new List<FactRow>();
        public Dictionary<string, CubeMember> MembersByName = new Dictionary<string, CubeMember>();

        public SampleCube()
        {
            Products = new CubeHierarchy { DimensionName = "Product", Name = "Products", LevelNames = new[] { "(All)", "Category", "Item" } };
            Regions = new CubeHierarchy { DimensionName = "Region", Name = "Regions", LevelNames = new[] { "(All)", "Country" } };
            Measures = new CubeHierarchy { DimensionName = "Measures", LevelNames = new[] { "MeasuresLevel" } };
            Hierarchies.Add(Products);
            Hierarchies.Add(Regions);

            CubeMember allProducts = AddMember(Products, null, "All Products", "[All]");
            CubeMember allRegions = AddMember(Regions, null, "All Regions", "[All]");
            foreach (object[] fact in Facts)
            {
                CubeMember category = FindOrAdd(Products, allProducts, (string)fact[0]);
                CubeMember item = FindOrAdd(Products, category, (string)fact[1]);
                CubeMember country = FindOrAdd(Regions, allRegions, (string)fact[2]);
                FactRow row = new FactRow { Values = new[] { (double)fact[3], (double)fact[4] } };
                row.Leaves[Products] = item;
                row.Leaves[Regions] = country;
                Rows.Add(row);
            }
            for (int i = 0; i < MeasureDefinitions.Length; i++)
            {
                CubeMember measure = AddMember(Measures, null, MeasureDefinitions[i][0], "[" + MeasureDefinitions[i][0] + "]");
                measure.MeasureIndex = i;
            }
            foreach (CubeHierarchy hierarchy in Hierarchies.Concat(new[] { Measures }))
            {
                // Members are listed parents first; PreOrder and PostOrder give the two
                // hierarchical orders HIERARCHIZE sorts by.
                List<CubeMember> ordered = new List<CubeMember>();
                int post = 0;
                foreach (CubeMember root in hierarchy.Members.Where(m => m.Parent == null).ToList())
                    Order(root, ordered, ref post);
                hierarchy.Members = ordered;
                for (int i = 0; i < ordered.Count; i++)
                    ordered[i].PreOrder = i;
            }
        }

        public string FormatString(CubeMember measure)
        {
            return MeasureDefinitions[measure.MeasureIndex][1];
        }

        public CubeHierarchy FindHierarchy(string uniqueName)
        {
            if (uniqueName == Measures.UniqueName)
                return Measures;
            return Hierarchies.FirstOrDefault(h => h.UniqueName == uniqueName || h.DimensionUniqueName == uniqueName);
        }

        CubeMember FindOrAdd(CubeHierarchy hierarchy, CubeMember parent, string name)
        {
            CubeMember member = parent.Children.FirstOrDefault(m => m.Name == name);
            if (member == null)
            {
                int level = parent.LevelNumber + 1;
                member = AddMember(hierarchy, parent, name, "[" + hierarchy.LevelNames[level] + "].&[" + name + "]");
            }
            return member;
        }

        CubeMember AddMember(CubeHierarchy hierarchy, CubeMember parent, string name, string nameWithinHierarchy)
        {
            CubeMember member = new CubeMember
            {
                Name = name,
                Hierarchy = hierarchy,
                Parent = parent,
                LevelNumber = parent == null ? 0 : parent.LevelNumber + 1,
                UniqueName = hierarchy.UniqueName + "." + nameWithinHierarchy
            };
            if (parent != null)
                parent.Children.Add(member);
            hierarchy.Members.Add(member);
            MembersByName[member.UniqueName] = member;
            return member;
        }

        static void Order(CubeMember member, List<CubeMember> ordered, ref int post)
        {
            ordered.Add(member);
            foreach (CubeMember child in member.Children)
                Order(child, ordered, ref post);
            member.PostOrder = post++;
        }
    }
}
