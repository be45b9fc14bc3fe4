/*
 * Reads one row of a measures schema rowset into typed properties describing a single measure. The
 * base PropertyContainer is filled from the row element before the constructor body runs. The body
 * then copies each known column that PropertyExists reports, converting the numeric, Guid, Boolean
 * and enum-coded columns and keeping the rest as strings. A column missing from the row leaves its
 * property at its default, so a missing NUMERIC_SCALE reads the same as a zero one. Any conversion
 * failure throws out of the constructor, and no object is returned.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class MeasureRowset : PropertyContainer, IRowset
	{
		/// <summary>
		/// Column names as sent in the row. Each constant is used only for its own PropertyExists
		/// and GetProperty pair.
		/// </summary>
		private const string CatalogNameField = "CATALOG_NAME";
		private const string SchemaNameField = "SCHEMA_NAME";
		private const string CubeNameField = "CUBE_NAME";
		private const string MeasureNameField = "MEASURE_NAME";
		private const string MeasureUniqeNameField = "MEASURE_UNIQUE_NAME";
		private const string MeasureCaptionField = "MEASURE_CAPTION";
		private const string MeasureGuidField = "MEASURE_GUID";
		private const string MeasureAggregatorField = "MEASURE_AGGREGATOR";
		private const string DataTypeField = "DATA_TYPE";
		private const string NumericPrecisionField = "NUMERIC_PRECISION";
		private const string NumericScaleField = "NUMERIC_SCALE";
		private const string MeasureUnitsField = "MEASURE_UNITS";
		private const string DescriptionField = "DESCRIPTION";
		private const string ExpressionField = "EXPRESSION";
		private const string MeasureIsVisibleField = "MEASURE_IS_VISIBLE";
		private const string LevelsListField = "LEVELS_LIST";
		private const string MeasureNameOfSqlColumnNameField = "MEASURE_NAME_SQL_COLUMN_NAME";
		private const string MeasureUnqualifiedCaptionField = "MEASURE_UNQUALIFIED_CAPTION";
		private const string MeasureGroupNameField = "MEASUREGROUP_NAME";
		private const string MeasureDisplayFolderField = "MEASURE_DISPLAY_FOLDER";
		private const string DefaultFormatStringField = "DEFAULT_FORMAT_STRING";

		/// <summary>
		/// Initializes a new instance of the <see cref="MeasureRowset"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public MeasureRowset(XElement xmlElement)
			: base(xmlElement)
		{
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

			if (PropertyExists(MeasureNameField))
			{
				MeasureName = GetProperty(MeasureNameField).Value;
			}

			if (PropertyExists(MeasureUniqeNameField))
			{
				MeasureUniqeName = GetProperty(MeasureUniqeNameField).Value;
			}

			if (PropertyExists(MeasureCaptionField))
			{
				MeasureCaption = GetProperty(MeasureCaptionField).Value;
			}

			if (PropertyExists(MeasureGuidField))
			{
				// Guid.Parse accepts the common textual Guid formats, such as hex digits with or
				// without hyphens and braces, and throws FormatException on anything else. When
				// the column is absent, MeasureGuid keeps its default value.
				MeasureGuid = Guid.Parse(GetProperty(MeasureGuidField).Value);
			}

			if (PropertyExists(MeasureAggregatorField))
			{
				// The numeric code is cast straight to MeasureAggegatorType. A C# enum cast does
				// not check the value, so a code with no named member is stored as that number
				// rather than rejected.
				MeasureAggregator = (MeasureAggegatorType)int.Parse(GetProperty(MeasureAggregatorField).Value);
			}

			if (PropertyExists(DataTypeField))
			{
				// int.Parse uses the current culture and throws FormatException on empty or
				// non-numeric text, and OverflowException outside the Int32 range.
				DataType = int.Parse(GetProperty(DataTypeField).Value);
			}

			if (PropertyExists(NumericPrecisionField))
			{
				NumericPrecision = int.Parse(GetProperty(NumericPrecisionField).Value);
			}

			if (PropertyExists(NumericScaleField))
			{
				NumericScale = int.Parse(GetProperty(NumericScaleField).Value);
			}

			if (PropertyExists(MeasureUnitsField))
			{
				MeasureUnits = GetProperty(MeasureUnitsField).Value;
			}

			if (PropertyExists(DescriptionField))
			{
				Description = GetProperty(DescriptionField).Value;
			}

			if (PropertyExists(ExpressionField))
			{
				Expression = GetProperty(ExpressionField).Value;
			}

			if (PropertyExists(MeasureIsVisibleField))
			{
				// Boolean.Parse accepts only "true" or "false" in any letter case; any other text
				// throws.
				MeasureIsVisible = Boolean.Parse(GetProperty(MeasureIsVisibleField).Value);
			}

			if (PropertyExists(LevelsListField))
			{
				LevelsList = GetProperty(LevelsListField).Value;
			}

			if (PropertyExists(MeasureNameOfSqlColumnNameField))
			{
				MeasureNameOfSqlColumnName = GetProperty(MeasureNameOfSqlColumnNameField).Value;
			}


			if (PropertyExists(MeasureUnqualifiedCaptionField))
			{
				MeasureUnqualifiedCaption = GetProperty(MeasureUnqualifiedCaptionField).Value;
			}

			if (PropertyExists(MeasureGroupNameField))
			{
				MeasureGroupName = GetProperty(MeasureGroupNameField).Value;
			}

			if (PropertyExists(MeasureDisplayFolderField))
			{
				MeasureDisplayFolder = GetProperty(MeasureDisplayFolderField).Value;
			}

			if (PropertyExists(DefaultFormatStringField))
			{
				// The format string is kept verbatim; it is not validated here.
				DefaultFormatString = GetProperty(DefaultFormatStringField).Value;
			}

			
		}

		public string CatalogName { get; set; }

		public string SchemaName { get; set; }

		public string CubeName { get; set; }

		public string MeasureName { get; set; }

		public string MeasureUniqeName { get; set; }

		public string MeasureCaption { get; set; }

		public Guid MeasureGuid { get; set; }

		public MeasureAggegatorType MeasureAggregator { get; set; }

		/// <summary>
		/// Stored as the raw numeric code; nothing here maps it to a .NET type.
		/// </summary>
		public int DataType { get; set; }

		public int NumericPrecision { get; set; }

		public int NumericScale { get; set; }

		public string MeasureUnits { get; set; }

		public string Description { get; set; }

		public string Expression { get; set; }

		public bool MeasureIsVisible { get; set; }

		public string LevelsList { get; set; }

		public string MeasureNameOfSqlColumnName { get; set; }

		public string MeasureUnqualifiedCaption { get; set; }

		public string MeasureGroupName { get; set; }

		public string MeasureDisplayFolder { get; set; }

		public string DefaultFormatString { get; set; }


	}
}
