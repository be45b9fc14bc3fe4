/*
 * Turns one row of a level schema rowset into a typed object. Each known column is looked up by
 * name in the PropertyContainer base and, when present, converted from its text. Strings are
 * copied, the GUID is parsed, counts and the level number become ints, flags become bools and
 * several codes are cast to enums. LevelDbType is the one nullable property, so a missing column
 * there can be told apart from a real 0, unlike the other numeric columns.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    using System.Xml.Linq;
    using System;
    using Common;
    
    /// <summary>
    /// Stored in a RowsetCollection next to hierarchy rows through the shared IRowset interface.
    /// </summary>
    public class LevelRowset : PropertyContainer, IRowset
    {
        /// <summary>
        /// The constants are the child element names read from a row; a column not named here is
        /// never copied to a property.
        /// </summary>
        private const string CatalogNameField = "CATALOG_NAME";
        private const string SchemaNameField = "SCHEMA_NAME";
        private const string CubeNameField = "CUBE_NAME";
        private const string DimensionUniqueNameField = "DIMENSION_UNIQUE_NAME";
        private const string HierarchyUniqueNameField = "HIERARCHY_UNIQUE_NAME";
        private const string LevelNameField = "LEVEL_NAME";
        private const string LevelUniqueNameField = "LEVEL_UNIQUE_NAME";
        private const string LevelGuidField = "LEVEL_GUID";
        private const string LevelCaptionField = "LEVEL_CAPTION";
        private const string LevelNumberField = "LEVEL_NUMBER";
        private const string LevelCardinalityField = "LEVEL_CARDINALITY";
        private const string LevelTypeField = "LEVEL_TYPE";
        private const string DescriptionField = "DESCRIPTION";
        private const string CustomRollupSettingsField = "CUSTOM_ROLLUP_SETTINGS";
        private const string LevelUniqueSettingsField = "LEVEL_UNIQUE_SETTINGS";
        private const string LevelIsVisibleField = "LEVEL_IS_VISIBLE";
        private const string LevelOrderingPropertyField = "LEVEL_ORDERING_PROPERTY";
        private const string LevelDbTypeField = "LEVEL_DBTYPE";
        private const string LevelMasterUniqueNameField = "LEVEL_MASTER_UNIQUE_NAME";
        private const string LevelNameSqlColumnNameField = "LEVEL_NAME_SQL_COLUMN_NAME";
        private const string LevelKeySqlColumnNameField = "LEVEL_KEY_SQL_COLUMN_NAME";
        private const string LevelUniqueNameSqlColumnNameField = "LEVEL_UNIQUE_NAME_SQL_COLUMN_NAME";
        private const string LevelAttributeHierarchyNameField = "LEVEL_ATTRIBUTE_HIERARCHY_NAME";
        private const string LevelKeyCardinalityField = "LEVEL_KEY_CARDINALITY";
        private const string LevelOriginField = "LEVEL_ORIGIN";


        /// <summary>
        /// Reading order does not affect the result, since each column sets only its own property;
        /// a parse failure anywhere throws out of the constructor.
        /// </summary>
        public LevelRowset(XElement xmlElement) : base(xmlElement)
        {
            // Catalog, schema and cube names are copied as plain text, and none is checked for
            // emptiness.
            if (PropertyExists(CatalogNameField))
            {
                this.CatalogName = GetProperty(CatalogNameField).Value;
            }
            if (PropertyExists(SchemaNameField))
            {
                this.SchemaName = GetProperty(SchemaNameField).Value;
            }
            if (PropertyExists(CubeNameField))
            {
                this.CubeName = GetProperty(CubeNameField).Value;
            }
            if (PropertyExists(DimensionUniqueNameField))
            {
                this.DimensionUniqueName = GetProperty(DimensionUniqueNameField).Value;
            }
            // The hierarchy unique name is copied as text and is not checked against any
            // HierarchyRowset.
            if (PropertyExists(HierarchyUniqueNameField))
            {
                this.HierarchyUniqueName = GetProperty(HierarchyUniqueNameField).Value;
            }
            // The level name and unique name are stored separately and never compared, so either
            // may be missing while the other is set.
            if (PropertyExists(LevelNameField))
            {
                this.LevelName = GetProperty(LevelNameField).Value;
            }
            if (PropertyExists(LevelUniqueNameField))
            {
                this.LevelUniqueName = GetProperty(LevelUniqueNameField).Value;
            }
            // Guid.Parse throws FormatException for text that is not in a recognised GUID layout;
            // an absent column leaves the default Guid.
            if (PropertyExists(LevelGuidField))
            {
                this.LevelGuid = Guid.Parse(GetProperty(LevelGuidField).Value);
            }
            // An absent caption leaves null, with no fallback to the level name.
            if (PropertyExists(LevelCaptionField))
            {
                this.LevelCaption = GetProperty(LevelCaptionField).Value;
            }
            // A missing LEVEL_NUMBER leaves 0, which cannot be told apart from a level that really
            // is numbered 0.
            if (PropertyExists(LevelNumberField))
            {
                this.LevelNumber = Int32.Parse(GetProperty(LevelNumberField).Value);
            }
            // Int32.Parse throws OverflowException for a cardinality above Int32.MaxValue and
            // FormatException for non-numeric text.
            if (PropertyExists(LevelCardinalityField))
            {
                this.LevelCardinality = Int32.Parse(GetProperty(LevelCardinalityField).Value);
            }
            // The code is cast to LevelType without checking that it is a named value, so unknown
            // codes survive as unnamed enum values.
            if (PropertyExists(LevelTypeField))
            {
                this.LevelType = (LevelType)Int32.Parse(GetProperty(LevelTypeField).Value);
            }
            // Description is copied as text and stays null when the column is absent.
            if (PropertyExists(DescriptionField))
            {
                this.Description = GetProperty(DescriptionField).Value;
            }
            // CustomRollupSettings, and LevelUniqueSettings below, are cast from int in the same
            // unchecked way.
            if (PropertyExists(CustomRollupSettingsField))
            {
                this.CustomRollupSettings = (CustomRollupSettings)Int32.Parse(GetProperty(CustomRollupSettingsField).Value);
            }
            if (PropertyExists(LevelUniqueSettingsField))
            {
                this.LevelUniqueSettings = (LevelUniqueSettings)Int32.Parse(GetProperty(LevelUniqueSettingsField).Value);
            }
            // Boolean.Parse accepts only true or false, in any letter case with surrounding
            // whitespace ignored; 1 or 0 throws. When the column is absent the value is false, so
            // the level reads as hidden.
            if (PropertyExists(LevelIsVisibleField))
            {
                this.LevelIsVisible = Boolean.Parse(GetProperty(LevelIsVisibleField).Value);
            }
            // Only the name of the ordering property is kept; nothing here uses it to sort
            // members.
            if (PropertyExists(LevelOrderingPropertyField))
            {
                this.LevelOrderingProperty = GetProperty(LevelOrderingPropertyField).Value;
            }
            // Only this column is stored as Nullable<int>: an absent column leaves null and a
            // present one wraps the parsed number, so callers should test HasValue.
            if (PropertyExists(LevelDbTypeField))
            {
                this.LevelDbType = new Nullable<Int32>(Int32.Parse(GetProperty(LevelDbTypeField).Value));
            }
            if (PropertyExists(LevelMasterUniqueNameField))
            {
                this.LevelMasterUniqueName = GetProperty(LevelMasterUniqueNameField).Value;
            }
            // The three SQL column name columns are copied as text, with no check that they name
            // real columns.
            if (PropertyExists(LevelNameSqlColumnNameField))
            {
                this.LevelNameSqlColumnName = GetProperty(LevelNameSqlColumnNameField).Value;
            }
            if (PropertyExists(LevelKeySqlColumnNameField))
            {
                this.LevelKeySqlColumnName = GetProperty(LevelKeySqlColumnNameField).Value;
            }
            if (PropertyExists(LevelUniqueNameSqlColumnNameField))
            {
                this.LevelUniqueNameSqlColumnName = GetProperty(LevelUniqueNameSqlColumnNameField).Value;
            }
            // The attribute hierarchy name is copied as text and is not resolved to a hierarchy.
            if (PropertyExists(LevelAttributeHierarchyNameField))
            {
                this.LevelAttributeHierarchyName = GetProperty(LevelAttributeHierarchyNameField).Value;
            }
            // Parsed the same way as LEVEL_CARDINALITY, with the same overflow and format
            // exceptions.
            if (PropertyExists(LevelKeyCardinalityField))
            {
                this.LevelKeyCardinality = Int32.Parse(GetProperty(LevelKeyCardinalityField).Value);
            }
            // This is the last column read; LevelOrigin also uses the unchecked int-to-enum cast.
            if (PropertyExists(LevelOriginField))
            {
                this.LevelOrigin = (LevelOrigin)Int32.Parse(GetProperty(LevelOriginField).Value);
            }
        }     

        //------------------------------------------------------
        //
        //  Public Properties
        //
        //------------------------------------------------------
        #region Public Properties

        /// <summary>Catalog name</summary>
        public string CatalogName { get; set; }

        /// <summary>Schema name</summary>
        public string SchemaName { get; set; }

        /// <summary>Cube name</summary>
        public string CubeName { get; set; }

        /// <summary>Dimension unique name</summary>
        public string DimensionUniqueName { get; set; }

        /// <summary>Hierarchy unique name</summary>
        public string HierarchyUniqueName { get; set; }

        /// <summary>Level name</summary>
        public string LevelName { get; set; }

        /// <summary>Level unique name</summary>
        public string LevelUniqueName { get; set; }

        /// <summary>Level GUID</summary>
        public System.Guid LevelGuid { get; set; }

        /// <summary>Level caption</summary>
        public string LevelCaption { get; set; }

        /// <summary>Level number</summary>
        public int LevelNumber { get; set; }

        /// <summary>Level cardinality</summary>
        public int LevelCardinality { get; set; }

        /// <summary>Level type</summary>
        public LevelType LevelType { get; set; }

        /// <summary>Description</summary>
        public string Description { get; set; }

        /// <summary>Custom rollup settings</summary>
        public CustomRollupSettings CustomRollupSettings { get; set; }

        /// <summary>Level unique settings</summary>
        public LevelUniqueSettings LevelUniqueSettings { get; set; }

        /// <summary>Level is visible?</summary>
        public bool LevelIsVisible { get; set; }

        /// <summary>Level ordering property</summary>
        public string LevelOrderingProperty { get; set; }

        /// <summary>Level DB Type</summary>
        public Nullable<int> LevelDbType { get; set; }

        /// <summary>Level master unique name</summary>
        public string LevelMasterUniqueName { get; set; }

        /// <summary>SQL column name for Level name</summary>
        public string LevelNameSqlColumnName { get; set; }

        /// <summary>SQL column name for Level key</summary>
        public string LevelKeySqlColumnName { get; set; }

        /// <summary>SQL column name for Level unique name</summary>
        public string LevelUniqueNameSqlColumnName { get; set; }

        /// <summary>Level attribute hierarchy name</summary>
        public string LevelAttributeHierarchyName { get; set; }

        /// <summary>Level key cardinality</summary>
        public int LevelKeyCardinality { get; set; }

        /// <summary>Level origin</summary>
        public LevelOrigin LevelOrigin { get; set; }

        #endregion
    }
}
