/*
 * Holds the annotation schemes attached to one axis in insertion order, exposed both as a XAML
 * content collection and through count, indexed access and add methods.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Effects;

    /// <summary>
    /// Collection of AxisAnnotationSchema. The collection is hosted by axis
    /// </summary>
    [System.Windows.Markup.ContentProperty("Elements")]
    public class AxisAnnotationSchemeCollection
    {
        /// <summary>
        /// Named as the ContentProperty, so schemes declared as XAML children are added here.
        /// </summary>
        public Collection<AxisAnnotationScheme> Elements
        {
            get;
            private set;
        }

        internal int MinLabelPxlDistance = 10;

        /// <summary>
        /// Creates instance of AxisAnnotationSchemeCollection
        /// </summary>
        public AxisAnnotationSchemeCollection()
        {
            Elements = new Collection<AxisAnnotationScheme>();
        }

        /// <summary>
        /// Number of AxisAnnotationScheme in this collection
        /// </summary>
        public int Count
        {
            get
            {
                return Elements.Count;
            }
        }

        /// <summary>
        /// Indexer
        /// </summary>
        public AxisAnnotationScheme Element(int index)
        {
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from
            // Collection<T>.
            return Elements[index];
        }

        /// <summary>
        /// Adds a scheme to this collection
        /// </summary>
        public void Add(AxisAnnotationScheme s)
        {
            // No check is made for null or duplicate schemes; both are stored as given.
            Elements.Add(s);
        }
    }
}
