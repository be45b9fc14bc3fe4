/*
 * Builds a design-time attribute table that controls which gauge types the designer toolbox lists.
 * The public AttributeTable property calls BuildAttributeTable. That method creates a builder,
 * lets AddAttributes attach a ToolboxBrowsableAttribute to each type, and returns the finished
 * table. Types are named through TypeProxy members, not through direct type references. Parts
 * meant to sit inside a gauge, such as scales, pointers, ranges, strips, tick marks, annotations
 * and digits, are hidden. The four top-level gauge and indicator types are shown.
 */
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;

namespace ComponentArt.Silverlight.Visualization.Gauges.Design
{
	/// <summary>
	/// This class is used to define custom attributes for controls defined in the 
	/// primary build target.
	/// </summary>
	public class MetadataRegistration : IProvideAttributeTable
	{
		/// <summary>
		/// This method is used to build the attribute table.
		/// </summary>
		/// <returns>Returns a new AttributeTable.</returns>
		private AttributeTable BuildAttributeTable()
		{
			// A new builder is made on every call, so each table holds only the registrations that
			// AddAttributes adds below.
			AttributeTableBuilder builder = new AttributeTableBuilder();
			// The builder must be filled before CreateTable runs on the next line, so that the
			// returned table carries the toolbox settings.
			this.AddAttributes(builder);
			// The builder is local and is dropped once the table is returned.
			return builder.CreateTable();
		}

		/// <summary>
		/// This method is used to add toolbox visibility attributes to the table builder.
		/// </summary>
		/// <param name="builder">The table builder.</param>
		private void AddAttributes(AttributeTableBuilder builder)
		{
			// Make these not appear on the toolbox
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.RadialTickMarkGroupType, new ToolboxBrowsableAttribute(false));
			// Each hidden entry pairs one TypeProxy member with ToolboxBrowsableAttribute(false).
			// Another part type can be kept off the toolbox by adding one more line of this form.
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.RadialMarkerPointerType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.RadialAnnotationGroupType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.DigitType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.LinearStripType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.RadialRangeType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.LinearScaleType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.BarPointerType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.LinearTickMarkGroupType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.MajorTickMarkType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.MinorTickMarkType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.NeedlePointerType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.AnnotationType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.LinearMarkerPointerType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.RadialStripType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.LinearAnnotationGroupType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.LinearBarPointerType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.LinearRangeType, new ToolboxBrowsableAttribute(false));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.RadialScaleType, new ToolboxBrowsableAttribute(false));
			// This is the last of the twenty hidden part types.
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.RadialBarPointerType, new ToolboxBrowsableAttribute(false));

			// Force these to appear on the toolbox
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.RadialGaugeType, new ToolboxBrowsableAttribute(true));
			// Shown entries use ToolboxBrowsableAttribute(true), so these types appear in the
			// toolbox without depending on any default.
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.NumericGaugeType, new ToolboxBrowsableAttribute(true));
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.LinearGaugeType, new ToolboxBrowsableAttribute(true));
			// This ends the four shown types.
			builder.AddCustomAttributes(ComponentArt.VisualStudio.Silverlight.TypeProxy.IndicatorType, new ToolboxBrowsableAttribute(true));
		}

		/// <summary>
		/// Implements the AttributeTable
		/// </summary>
		public AttributeTable AttributeTable
		{
			get
			{
				// Nothing is cached, so every read of this property rebuilds the table and returns
				// a new instance.
				return this.BuildAttributeTable();
			}
		}
	}
}
