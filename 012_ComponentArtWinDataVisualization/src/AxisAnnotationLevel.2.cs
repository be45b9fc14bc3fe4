using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ComponentArt.Win.DataVisualization.Charting;
using ComponentArt.Win.DataVisualization;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Defines an <see cref="AxisAnnotationLevel"/> to be used on 
    /// an <see cref="AxisAnnotationScheme"/>
    /// </summary>
    public class AxisAnnotationLevel : DependencyObject
    {
        /// <summary>
        /// Node used by the object model; each clone gets a new one in Clone.
        /// </summary>
        ObjectModelNode objectModelNode;
        /// <summary>
        /// Initializes a new instance of the <see cref="AxisAnnotationLevel"/> class
        /// </summary>
        public AxisAnnotationLevel()
        {
            this.objectModelNode = new ObjectModelNode(this);
        }
        internal ObjectModelNode ObjectModelNode { get { return this.objectModelNode; } }
        /// <summary>
        /// Gets or sets the rotation angle
        /// </summary>
        public double Angle { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="AxisAnnotationLevel"/> should be split or not
        /// </summary>
        public bool Split { get; set; }
        /// <summary>
        /// Gets or sets the formatting string used to render the annotations
        /// <remarks>
        /// <para>
        /// Date time axes use the standard date and time formatting string documented in MSDN http://msdn.microsoft.com/en-us/library/az4se3k1.aspx
        /// </para>
        /// <para>
        /// Numeric formatting string also use standard numeric formatting string documented in MSDN http://msdn.microsoft.com/en-us/library/dwhawy9k.aspx
        /// </para>
        /// <para>
        /// To override the default numeric formatting using literal you should use the symbol "\" to escape character literals was the symbol '.' 
        /// For example, the following formatting string "P2\.2:(C). \m\i\l\l: 
        /// Is formatted using:
        /// <br/>
        /// P2 -> Percentage with 2 decimal positions
        /// <br/>
        /// \.2 -> Literal to ensure that numeric only two decimal positions after P2 are separated using a '.'
        /// <br/>
        /// : -> My symbol
        /// <br/>
        /// (C) -> The currency value and its alphabetical string representation ie: US Dolars
        /// <br/>
        /// \m\i\l\l: -> A literal to ensure that the string value "mill:" is used as the prefix
        /// </para>
        /// 
        /// </remarks>        
        /// </summary>
        public string FormattingString { get; set; }
        /// <summary>
        /// Gets or sets an <see cref="IValueConverter"/> to translate the <see cref="AxisAnnotation"/> value into a text string
        /// </summary>
        public IValueConverter AnnotationValueConverter
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a data model property name to merge cells on equality
        /// </summary>
        public string MergeCellsOnEqualProperty
        {
            get;
            set;
        }
        /// <summary>
        /// Always reads the axis's shared "AxisAnnotation" template; the setter discards any value
        /// assigned to it.
        /// </summary>
        internal DataTemplate DataTemplate 
        { 
            get 
            {
                return this.Axis.DefaultDataTemplates["AxisAnnotation"] as DataTemplate;
            }
            set { }
        }        
        /// <summary>
        /// Throws when the level has not yet been attached to an AxisAnnotation.
        /// </summary>
        internal Axis Axis { get { return this.AxisAnnotation.Axis; } }
        internal AxisAnnotation AxisAnnotation { get; set; }        
        /// <summary>
        /// A null FormattingString falls back to the owning annotation. An empty string counts as
        /// set and does not fall back.
        /// </summary>
        internal string ActualFormattingString
        {
            get
            {
                if (this.FormattingString != null)
                    return this.FormattingString;
                return this.AxisAnnotation.ActualFormattingString;
            }
        }
        /// <summary>
        /// Same fallback as the formatting string: this level's own converter first, then the
        /// owning annotation's.
        /// </summary>
        internal IValueConverter ActualAnnotationValueConverter
        {
            get
            {
                if (this.AnnotationValueConverter != null)
                    return this.AnnotationValueConverter;
                return this.AxisAnnotation.ActualAnnotationValueConverter;                
            }
        }
        /// <summary>
        /// Shallow copy through Utils.Clone with a fresh object model node. The caller must
        /// reassign AxisAnnotation.
        /// </summary>
        internal AxisAnnotationLevel Clone()
        {
            AxisAnnotationLevel clone = Utils.Clone(this) as AxisAnnotationLevel;
            clone.objectModelNode = new ObjectModelNode(clone);
            return clone;
        }
    }
}
