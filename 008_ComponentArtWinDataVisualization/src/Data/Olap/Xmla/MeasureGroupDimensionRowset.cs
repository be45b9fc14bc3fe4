/*
 * Turns one row of a measure-group-dimensions schema rowset into typed properties. The base
 * PropertyContainer is built from the row element first. The constructor then copies each known
 * column, read through GetProperty, into the matching property. Columns absent from the row are
 * skipped, so their properties keep the language defaults: null for strings and false for the two
 * flags.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class MeasureGroupDimensionRowset : PropertyContainer, IRowset
	{
		/// <summary>
		/// Column names as they appear in the row. Each is checked with PropertyExists before
		/// GetProperty is called, so changing one affects only that column.
		/// </summary>
		private const string CatalogNameField = "CATALOG_NAME";
		private const string SchemaNameField = "SCHEMA_NAME";
		private const string CubeNameField = "CUBE_NAME";
		private const string MeasureGroupNameField = "MEASUREGROUP_NAME";
		private const string MeasureGroupCardinalityField = "MEASUREGROUP_CARDINALITY";
		private const string DimensionUniqueNameField = "DIMENSION_UNIQUE_NAME";
		private const string DimensionCardinalityField = "DIMENSION_CARDINALITY";
		private const string DimensionIsVisibleField = "DIMENSION_IS_VISIBLE";
		private const string DimensionIsFactDimensionField = "DIMENSION_IS_FACT_DIMENSION";
		private const string DimensionPathField = "DIMENSION_PATH";
		private const string DimensionGranularityField = "DIMENSION_GRANULARITY";

		/// <summary>
		/// Initializes a new instance of the <see cref="MeasureGroupDimensionRowset"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public MeasureGroupDimensionRowset(XElement xmlElement)
			: base(xmlElement)
		{
			// The row element is already loaded into the base container when these checks run,
			// because the base constructor executes before this body.
			if (PropertyExists(CatalogNameField))
			{
				CatalogName = GetProperty(CatalogNameField).Value;
			}

			if (PropertyExists(SchemaNameField))
			{
				SchemaName = GetProperty(SchemaNameField).Value;
			}

			if (PropertyExists(CubeNameField))
			{
				CubeName = GetProperty(CubeNameField).Value;
			}

			if (PropertyExists(MeasureGroupNameField))
			{
				MeasureGroupName = GetProperty(MeasureGroupNameField).Value;
			}

			if (PropertyExists(MeasureGroupCardinalityField))
			{
				// Cardinality values are kept as the server's text rather than parsed, so no
				// number format is assumed here.
				MeasureGroupCardinality = GetProperty(MeasureGroupCardinalityField).Value;
			}

			if (PropertyExists(DimensionUniqueNameField))
			{
				DimensionUniqueName = GetProperty(DimensionUniqueNameField).Value;
			}

			if (PropertyExists(DimensionCardinalityField))
			{
				DimensionCardinality = GetProperty(DimensionCardinalityField).Value;
			}

			if (PropertyExists(DimensionIsVisibleField))
			{
				// Boolean.Parse accepts only "true" or "false" in any letter case. Text such as
				// "1" throws FormatException and aborts the whole constructor.
				DimensionIsVisible = Boolean.Parse(GetProperty(DimensionIsVisibleField).Value);
			}

			if (PropertyExists(DimensionIsFactDimensionField))
			{
				DimensionIsFactDimension = Boolean.Parse(GetProperty(DimensionIsFactDimensionField).Value);
			}

			if (PropertyExists(DimensionPathField))
			{
				DimensionPath = (GetProperty(DimensionPathField).Value);
			}

			if (PropertyExists(DimensionGranularityField))
			{
				DimensionGranularity = (GetProperty(DimensionGranularityField).Value);
			}
		}


		public string CatalogName { get; set; }

		public string SchemaName { get; set; }

		public string CubeName { get; set; }

		public string MeasureGroupName { get; set; }

		public string MeasureGroupCardinality { get; set; }

		public string DimensionUniqueName { get; set; }

		public string DimensionCardinality { get; set; }

		public bool DimensionIsVisible { get; set; }

		public bool DimensionIsFactDimension { get; set; }

		public string DimensionPath { get; set; }

		public string DimensionGranularity { get; set; }
	}
}
