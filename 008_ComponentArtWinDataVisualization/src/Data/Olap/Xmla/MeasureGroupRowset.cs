/*
 * Maps one row of a measure-groups schema rowset onto typed properties. After the base
 * PropertyContainer loads the row element, each known column present in it is copied across.
 * Absent columns leave the property null, or false for IsWriteEnabled.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class MeasureGroupRowset : PropertyContainer, IRowset
	{
		private const string CatalogNameField = "CATALOG_NAME";
		private const string SchemaNameField = "SCHEMA_NAME";
		private const string CubeNameField = "CUBE_NAME";
		private const string MeasureGroupNameField = "MEASUREGROUP_NAME";
		private const string MeasureGroupCaptionField = "MEASUREGROUP_CAPTION";
		private const string DescriptionField = "DESCRIPTION";
		private const string IsWriteEnabledField = "IS_WRITE_ENABLED";

		/// <summary>
		/// Initializes a new instance of the <see cref="MeasureGroupRowset"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public MeasureGroupRowset(XElement xmlElement)
			: base(xmlElement)
		{
			// Every column is guarded by PropertyExists, so a row carrying only some of the
			// columns still constructs without error.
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

			if (PropertyExists(MeasureGroupCaptionField))
			{
				// Caption and description are stored exactly as the container returns them, with
				// no trimming.
				MeasureGroupCaption = GetProperty(MeasureGroupCaptionField).Value;
			}

			if (PropertyExists(DescriptionField))
			{
				Description = GetProperty(DescriptionField).Value;
			}

			if (PropertyExists(IsWriteEnabledField))
			{
				// Parsed with Boolean.Parse, which accepts "true" or "false" in any letter case.
				// Anything else throws FormatException out of the constructor.
				IsWriteEnabled = Boolean.Parse(GetProperty(IsWriteEnabledField).Value);
			}
		}

		public string CatalogName { get; set; }

		public string SchemaName { get; set; }

		public string CubeName { get; set; }

		public string MeasureGroupName { get; set; }

		public string MeasureGroupCaption { get; set; }

		public string Description { get; set; }

		public bool IsWriteEnabled { get; set; }
	}
}
