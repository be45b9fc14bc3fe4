/*
 * Builds a hierarchy description from an XML element named HierarchyInfo. The hierarchy name comes
 * from the element's name attribute, and four optional child values come through the property
 * lookup inherited from PropertyContainer. Each child value is kept as a whole Property rather
 * than as its text, so callers read .Value themselves. An element with any other local name is
 * rejected. Properties whose child is absent stay null.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    using System.Xml.Linq;
    using System;
    using Common;
    
    public class HierarchyInfo : PropertyContainer
    {
        public const string ElementName = "HierarchyInfo";

        public HierarchyInfo() : base() { }

        /// <summary>
        /// Parses the string as XML first, so malformed markup throws before any of the checks
        /// below run.
        /// </summary>
        public HierarchyInfo(string xmlElement)
            : this(XElement.Parse(xmlElement))
        {
        }

        public HierarchyInfo(XElement xmlElement)
            : base(xmlElement)
        {
            // The null check runs only after the base constructor has already been given the
            // element.
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }
            if (xmlElement.Name.LocalName != ElementName)
            {
                throw new ElementNameMismatchException(ElementName);
            }

            // attributes
            foreach (XAttribute attr in xmlElement.Attributes())
            {
                // Only the local name is compared, so a name attribute in a namespace is still
                // accepted; every other attribute is ignored.
                switch (attr.Name.LocalName)
                {
                    case "name":
                        this.Name = attr.Value;
                        break;
                }
            }


            // Elements
            if (PropertyExists("UName"))
            {
                this.MemberUniqueName = GetProperty("UName");
            }

            if (PropertyExists("Caption"))
            {
                this.MemberCaption = GetProperty("Caption");
            }

            if (PropertyExists("LName"))
            {
                this.LevelUniqueName = GetProperty("LName");
            }

            if (PropertyExists("LNum"))
            {
                this.LevelNumber = GetProperty("LNum");
            }
        }

        /// <summary>
        /// Name of the Hierarchy.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Unique name of the member.
        /// </summary>
        public Property MemberUniqueName { get; private set; }

        /// <summary>
        /// Caption of the member.
        /// </summary>
        public Property MemberCaption { get; private set; }

        /// <summary>
        /// Unique name of the level.
        /// </summary>
        public Property LevelUniqueName { get; private set; }

        /// <summary>
        /// Number of the level.
        /// </summary>
        public Property LevelNumber { get; private set; }
    }
}
