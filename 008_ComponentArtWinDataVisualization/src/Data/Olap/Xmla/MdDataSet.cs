/*
 * Wraps one multidimensional query result by splitting its root element into three parts:
 * OlapInfo, the axes and the cell data. Each recognised child is passed to its own constructor,
 * and any other child is skipped. The private constructor runs first, so Axes and CellData are
 * never null even when their elements are missing. OlapInfo stays null unless its element is
 * present.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    using System.Xml.Linq;
    using System;

    /// <summary>
    /// An OLAP Multi-Dimensional data set.
    /// </summary>
    public class MdDataSet
    {
        private MdDataSet()
        {
            this.Axes = new AxisCollection();
            this.CellData = new CellCollection();
        }

        public MdDataSet(string xmlElement)
            : this(XElement.Parse(xmlElement))
        {
        }

        /// <summary>
        /// Chains to the private constructor, so the empty collections exist before any child
        /// element replaces them.
        /// </summary>
        public MdDataSet(XElement xmlElement)
            : this()
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }

            // Elements
            foreach (XElement child in xmlElement.Elements())
            {
                // If a child name repeats, the later element replaces the earlier one, because
                // each case assigns rather than merges.
                switch (child.Name.LocalName)
                {
                    case "OlapInfo":
                        this.OlapInfo = new OlapInfo(child);
                        break;
                    case "Axes":
                        this.Axes = new AxisCollection(child);
                        break;
                    case "CellData":
                        this.CellData = new CellCollection(child);
                        break;
                    default:
                        // unknown element...do nothing
                        break;
                }
            }
        }

        /// <summary>
        /// Information about the result.
        /// </summary>
        public OlapInfo OlapInfo { get; private set; }

        /// <summary>
        /// One or more axes that define data along a single axis of the returned data set.
        /// </summary>
        public AxisCollection Axes { get; private set; }

        /// <summary>
        /// The cell data of the axes.
        /// </summary>
        public CellCollection CellData { get; private set; }
    }
}
