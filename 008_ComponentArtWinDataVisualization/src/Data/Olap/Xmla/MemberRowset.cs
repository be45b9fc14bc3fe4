/*
 * Converts one row of a members schema rowset into typed properties describing a single hierarchy
 * member. The base PropertyContainer loads the row element before the body runs. The body then
 * checks every known column, copying strings directly and parsing levels, ordinals, counts, the
 * Guid, the Boolean flag and the enum codes. A column missing from the row leaves its property at
 * the language default, so an absent CHILDREN_CARDINALITY reads as 0. Any malformed value throws
 * out of the constructor.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class MemberRowset : PropertyContainer, IRowset
	{
		/// <summary>
		/// Column names as sent in each row. The order of the checks below has no effect, because
		/// every column is read on its own.
		/// </summary>
		private const string CatalogNameField = "CATALOG_NAME";
		private const string SchemaNameField = "SCHEMA_NAME";
		private const string CubeNameField = "CUBE_NAME";
		private const string DimensionUniqueNameField = "DIMENSION_UNIQUE_NAME";
		private const string HierarchyUniqueNameField = "HIERARCHY_UNIQUE_NAME";
		private const string LevelUniqueNameField = "LEVEL_UNIQUE_NAME";
		private const string LevelNumberField = "LEVEL_NUMBER";
		private const string MemberOrdinalField = "MEMBER_ORDINAL";
		private const string MemberNameField = "MEMBER_NAME";
		private const string MemberUniqueNameField = "MEMBER_UNIQUE_NAME";
		private const string MemberTypeField = "MEMBER_TYPE";
		private const string MemberGuidField = "MEMBER_GUID";
		private const string MemberCaptionField = "MEMBER_CAPTION";
		private const string ChildrenCardinalityField = "CHILDREN_CARDINALITY";
		private const string ParentLevelField = "PARENT_LEVEL";
		private const string ParentUniqueNameField = "PARENT_UNIQUE_NAME";
		private const string ParentCountField = "PARENT_COUNT";
		private const string DescriptionField = "DESCRIPTION";
		private const string ExpressionField = "EXPRESSION";
		private const string MemberKeyField = "MEMBER_KEY";
		private const string IsPlaceholderMemberField = "IS_PLACEHOLDERMEMBER";
		private const string IsDataMemberField = "IS_DATAMEMBER";
		private const string ScopeField = "SCOPE";

		/// <summary>
		/// Initializes a new instance of the <see cref="MemberRowset"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public MemberRowset(XElement xmlElement) : base(xmlElement)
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

			if (PropertyExists(DimensionUniqueNameField))
			{
				DimensionUniqueName = GetProperty(DimensionUniqueNameField).Value;
			}

			if (PropertyExists(HierarchyUniqueNameField))
			{
				HierarchyUniqueName = GetProperty(HierarchyUniqueNameField).Value;
			}

			if (PropertyExists(LevelUniqueNameField))
			{
				LevelUniqueName = GetProperty(LevelUniqueNameField).Value;
			}

			if (PropertyExists(LevelNumberField))
			{
				// int.Parse throws FormatException on empty or non-numeric text and
				// OverflowException beyond the Int32 range, so one bad number aborts the whole
				// row.
				LevelNumber = int.Parse(GetProperty(LevelNumberField).Value);
			}

			if (PropertyExists(MemberOrdinalField))
			{
				MemberOrdinal = int.Parse(GetProperty(MemberOrdinalField).Value);
			}

			if (PropertyExists(MemberNameField))
			{
				MemberName = GetProperty(MemberNameField).Value;
			}

			if (PropertyExists(MemberUniqueNameField))
			{
				MemberUniqueName = GetProperty(MemberUniqueNameField).Value;
			}

			if (PropertyExists(MemberTypeField))
			{
				// The integer code is cast directly to MemberType. Enum casts never validate, so
				// an undefined code is kept as its number.
				MemberType = (MemberType)int.Parse(GetProperty(MemberTypeField).Value);
			}

			if (PropertyExists(MemberGuidField))
			{
				// Guid.Parse throws FormatException unless the text is a recognised Guid format.
				// Without the column, MemberGuid keeps its default value.
				MemberGuid = Guid.Parse(GetProperty(MemberGuidField).Value);
			}

			if (PropertyExists(MemberCaptionField))
			{
				MemberCaption = GetProperty(MemberCaptionField).Value;
			}

			if (PropertyExists(ChildrenCardinalityField))
			{
				// For example, a value of 12 gives 12. MemberNode reads a column of the same name
				// and treats any count above zero as expandable.
				ChildrenCardinality = int.Parse(GetProperty(ChildrenCardinalityField).Value);
			}

			if (PropertyExists(ParentLevelField))
			{
				ParentLevel = int.Parse(GetProperty(ParentLevelField).Value);
			}

			if (PropertyExists(ParentUniqueNameField))
			{
				ParentUniqueName = GetProperty(ParentUniqueNameField).Value;
			}

			if (PropertyExists(ParentCountField))
			{
				ParentCount = int.Parse(GetProperty(ParentCountField).Value);
			}

			if (PropertyExists(DescriptionField))
			{
				Description = GetProperty(DescriptionField).Value;
			}

			if (PropertyExists(ExpressionField))
			{
				Expression = GetProperty(ExpressionField).Value;
			}

			if (PropertyExists(MemberKeyField))
			{
				// The key stays text, whatever type the server used for it.
				MemberKey = GetProperty(MemberKeyField).Value;
			}

			if (PropertyExists(IsPlaceholderMemberField))
			{
				// Boolean.Parse accepts only "true" or "false" in any letter case; other text
				// throws FormatException.
				IsPlaceholderMember = Boolean.Parse(GetProperty(IsPlaceholderMemberField).Value);
			}

			if (PropertyExists(IsDataMemberField))
			{
				// Unlike the placeholder flag, this column is kept as the raw string.
				IsDataMember = GetProperty(IsDataMemberField).Value;
			}

			if (PropertyExists(ScopeField))
			{
				// Cast to MemberScope without a range check, the same way as MemberType.
				Scope = (MemberScope) int.Parse(GetProperty(ScopeField).Value);
			}
		}

		public string CatalogName { get; set; }

		public string SchemaName { get; set; }

		public string CubeName { get; set; }

		public string DimensionUniqueName { get; set; }

		public string HierarchyUniqueName { get; set; }

		public string LevelUniqueName { get; set; }

		public int LevelNumber { get; set; }

		public int MemberOrdinal { get; set; }

		public string MemberName { get; set; }

		public string MemberUniqueName { get; set; }

		public MemberType MemberType { get; set; }

		public Guid MemberGuid { get; set; }

		public string MemberCaption { get; set; }

		public int ChildrenCardinality { get; set; }

		public int ParentLevel { get; set; }

		public string ParentUniqueName { get; set; }

		public int ParentCount { get; set; }

		public string Description { get; set; }

		public string Expression { get; set; }

		public string MemberKey { get; set; }

		public bool IsPlaceholderMember { get; set; }

		public string IsDataMember { get; set; }

		public MemberScope Scope { get; set; }

	}
}
