/*
 * Turns one row of a hierarchy schema rowset into a typed object. The base container reads the row
 * element first. Then, for each known column name, the constructor checks PropertyExists and, if
 * the column is there, converts GetProperty(...).Value to a string, Guid, int, bool or an enum
 * cast from an int. A column that is absent leaves its property at the type's default, so a
 * missing count or flag reads the same as a real 0 or false. A value that fails to parse throws
 * out of the constructor, so no partly filled row is ever returned.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    using System.Xml.Linq;
    using System;
    using Common;
    
    /// <summary>
    /// Implements IRowset so that it can sit in a RowsetCollection alongside level rows.
    /// </summary>
    public class HierarchyRowset : PropertyContainer, IRowset
    {

        /// <summary>
        /// Each constant is the child element name looked up in a row; renaming one silently leaves
        /// its property at its default.
        /// </summary>
        private const string CatalogNameField = "CATALOG_NAME";
        private const string SchemaNameField = "SCHEMA_NAME";
        private const string CubeNameField = "CUBE_NAME";
        private const string DimensionUniqueNameField = "DIMENSION_UNIQUE_NAME";
        private const string HierarchyNameField = "HIERARCHY_NAME";
        private const string HierarchyUniqueNameField = "HIERARCHY_UNIQUE_NAME";
        private const string HierarchyGuidField = "HIERARCHY_GUID";
        private const string HierarchyCaptionField = "HIERARCHY_CAPTION";
        private const string DimensionTypeField = "DIMENSION_TYPE";
        private const string HierarchyCardinalityField = "HIERARCHY_CARDINALITY";
        private const string DefaultMemberField = "DEFAULT_MEMBER";
        private const string AllMemberField = "ALL_MEMBER";
        private const string DescriptionField = "DESCRIPTION";
        private const string StructureField = "STRUCTURE";
        private const string IsVirtualField = "IS_VIRTUAL";
        private const string IsReadWriteField = "IS_READWRITE";
        private const string DimensionUniqueSettingsField = "DIMENSION_UNIQUE_SETTINGS";
        private const string DimensionMasterNameField = "DIMENSION_MASTER_NAME";
        private const string DimensionMasterUniqueNameField = "DIMENSION_MASTER_UNIQUE_NAME";
        private const string DimensionIsVisibleField = "DIMENSION_IS_VISIBLE";
        private const string HierarchyOrdinalField = "HIERARCHY_ORDINAL";
        private const string DimensionIsSharedField = "DIMENSION_IS_SHARED";
        private const string HierarchyIsVisibleField = "HIERARCHY_IS_VISIBLE";
        private const string HierarchyOriginField = "HIERARCHY_ORIGIN";
        private const string HierarchyDisplayFolderField = "HIERARCHY_DISPLAY_FOLDER";
        private const string InstanceSelectionField = "INSTANCE_SELECTION";

        /// <summary>
        /// Unlike HierarchyInfo, no null or element-name check is made here; whatever the base
        /// constructor accepts is read as a row.
        /// </summary>
        public HierarchyRowset(XElement xmlElement) : base(xmlElement)
        {
            // The string columns are copied as text, without trimming or conversion.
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
                // None of the naming columns is checked for emptiness or for consistency with the
                // others.
                this.CubeName = GetProperty(CubeNameField).Value;
            }
            if (PropertyExists(DimensionUniqueNameField))
            {
                this.DimensionUniqueName = GetProperty(DimensionUniqueNameField).Value;
            }
            if (PropertyExists(HierarchyNameField))
            {
                this.HierarchyName = GetProperty(HierarchyNameField).Value;
            }
            // A row without HIERARCHY_UNIQUE_NAME still constructs and leaves the unique name
            // null, so callers that key on it must check for null.
            if (PropertyExists(HierarchyUniqueNameField))
            {
                this.HierarchyUniqueName = GetProperty(HierarchyUniqueNameField).Value;
            }
            // Guid.Parse accepts the usual hyphenated, braced and parenthesised forms and throws
            // FormatException on anything else, which ends construction.
            if (PropertyExists(HierarchyGuidField))
            {
                this.HierarchyGuid = System.Guid.Parse(GetProperty(HierarchyGuidField).Value);
            }
            if (PropertyExists(HierarchyCaptionField))
            {
                this.HierarchyCaption = GetProperty(HierarchyCaptionField).Value;
            }
            // The integer is cast straight to DimensionType with no range check, so an unknown
            // code is kept as an unnamed enum value instead of failing.
            if (PropertyExists(DimensionTypeField))
            {
                this.DimensionType = (DimensionType)Int32.Parse(GetProperty(DimensionTypeField).Value);
            }
            // Int32.Parse throws FormatException for non-numeric text and OverflowException above
            // Int32.MaxValue, so a cardinality over about 2.1 billion stops construction.
            if (PropertyExists(HierarchyCardinalityField))
            {
                this.HierarchyCardinality = Int32.Parse(GetProperty(HierarchyCardinalityField).Value);
            }
            // DefaultMember and AllMember keep the text the row supplies; they are not resolved to
            // member objects.
            if (PropertyExists(DefaultMemberField))
            {
                this.DefaultMember = GetProperty(DefaultMemberField).Value;
            }
            if (PropertyExists(AllMemberField))
            {
                this.AllMember = GetProperty(AllMemberField).Value;
            }
            if (PropertyExists(DescriptionField))
            {
                this.Description = GetProperty(DescriptionField).Value;
            }
            // This uses the same unchecked cast as DimensionType, so codes outside StructureType's
            // named values pass through.
            if (PropertyExists(StructureField))
            {
                this.Structure = (StructureType)Int32.Parse(GetProperty(StructureField).Value);
            }
            // Boolean.Parse accepts only true or false, in any letter case and ignoring
            // surrounding whitespace; a numeric 1 or 0 throws FormatException.
            if (PropertyExists(IsVirtualField))
            {
                this.IsVirtual = Boolean.Parse(GetProperty(IsVirtualField).Value);
            }
            // A malformed flag here throws after earlier columns were already assigned, but
            // because the exception leaves the constructor, the object is never handed out.
            if (PropertyExists(IsReadWriteField))
            {
                this.IsReadWrite = Boolean.Parse(GetProperty(IsReadWriteField).Value);
            }
            // This is kept as a raw int rather than cast to an enum, so its meaning is left to the
            // caller.
            if (PropertyExists(DimensionUniqueSettingsField))
            {
                this.DimensionUniqueSettings = Int32.Parse(GetProperty(DimensionUniqueSettingsField).Value);
            }
            if (PropertyExists(DimensionMasterNameField))
            {
                this.DimensionMasterName = GetProperty(DimensionMasterNameField).Value;
            }
            if (PropertyExists(DimensionMasterUniqueNameField))
            {
                this.DimensionMasterUniqueName = GetProperty(DimensionMasterUniqueNameField).Value;
            }
            // An absent DIMENSION_IS_VISIBLE column leaves false, so such a row reads as hidden.
            if (PropertyExists(DimensionIsVisibleField))
            {
                this.DimensionIsVisible = Boolean.Parse(GetProperty(DimensionIsVisibleField).Value);
            }
            // The ordinal is stored as parsed; nothing here checks it against other rows or for
            // uniqueness.
            if (PropertyExists(HierarchyOrdinalField))
            {
                this.HierarchyOrdinal = Int32.Parse(GetProperty(HierarchyOrdinalField).Value);
            }
            if (PropertyExists(DimensionIsSharedField))
            {
                this.DimensionIsShared = Boolean.Parse(GetProperty(DimensionIsSharedField).Value);
            }
            // As with the dimension flag, an absent HIERARCHY_IS_VISIBLE column leaves false.
            if (PropertyExists(HierarchyIsVisibleField))
            {
                this.HierarchyIsVisible = Boolean.Parse(GetProperty(HierarchyIsVisibleField).Value);
            }
            // HierarchyOrigin, and InstanceSelection below, use the same unchecked int-to-enum
            // cast as the other enum columns.
            if (PropertyExists(HierarchyOriginField))
            {
                this.HierarchyOrigin = (HierarchyOrigin)Int32.Parse(GetProperty(HierarchyOriginField).Value);
            }
            if (PropertyExists(HierarchyDisplayFolderField))
            {
                this.HierarchyDisplayFolder = GetProperty(HierarchyDisplayFolderField).Value;
            }
            // This is the last column read; columns not listed in the constants are never copied
            // to a typed property.
            if (PropertyExists(InstanceSelectionField))
            {
                this.InstanceSelection = (InstanceSelection)Int32.Parse(GetProperty(InstanceSelectionField).Value);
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

        /// <summary>Hierarchy name</summary>
        public string HierarchyName { get; set; }

        /// <summary>Hierarchy unique name</summary>
        public string HierarchyUniqueName { get; set; }

        /// <summary>Hierarchy GUID</summary>
        public System.Guid HierarchyGuid { get; set; }

        /// <summary>Hierarchy caption</summary>
        public string HierarchyCaption { get; set; }

        /// <summary>Dimension type</summary>
        public DimensionType DimensionType { get; set; }

        /// <summary>The cardinality of the hierarchy.</summary>
        public int HierarchyCardinality { get; set; }

        /// <summary>The default member.</summary>
        public string DefaultMember { get; set; }

        /// <summary>The all member.</summary>
        public string AllMember { get; set; }

        /// <summary>Description</summary>
        public string Description { get; set; }

        /// <summary>The structure of the hierarchy rules.</summary>
        public StructureType Structure { get; set; }

        /// <summary>Virtual</summary>
        public bool IsVirtual { get; set; }

        /// <summary>Read/write</summary>
        public bool IsReadWrite { get; set; }

        /// <summary>The unique settings of the dimension.</summary>
        public int DimensionUniqueSettings { get; set; }

        /// <summary>The name of the master dimension.</summary>
        public string DimensionMasterName { get; set; }

        /// <summary>The unique name of the master dimension.</summary>
        public string DimensionMasterUniqueName { get; set; }
    
        /// <summary>Dimension is visible</summary>
        public bool DimensionIsVisible { get; set; }

        /// <summary>Hierarchy ordinal</summary>
        public int HierarchyOrdinal { get; set; }

        /// <summary>Is the dimension shared?</summary>
        public bool DimensionIsShared { get; set; }

        /// <summary>Is the hierarchy visible?</summary>
        public bool HierarchyIsVisible { get; set; }

        /// <summary>Hierarchy origin</summary>
        public HierarchyOrigin HierarchyOrigin { get; set; }

        /// <summary>Hierarchy display folder</summary>
        public string HierarchyDisplayFolder { get; set; }

        /// <summary>Instance selection</summary>
        public InstanceSelection InstanceSelection { get; set; }

        #endregion
    }
}
