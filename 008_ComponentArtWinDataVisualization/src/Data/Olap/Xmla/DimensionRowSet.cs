/*
 * Maps one dimension row from the server into typed properties in the same way as the cube row.
 * Each named column is read only if present: strings are copied, and numbers, identifiers, flags
 * and the dimension type are parsed. Absent columns leave defaults such as null, zero, Guid.Empty
 * and false. Malformed text in any parsed column throws and aborts construction.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    /// <summary>
    /// Dimension row set
    /// </summary>
    public class DimensionRowset : PropertyContainer, IRowset
    {
        /// <summary>
        /// These names are the keys passed to PropertyExists and GetProperty for each column.
        /// </summary>
        private const string CatalogNameField = "CATALOG_NAME";
        private const string SchemaNameField = "SCHEMA_NAME";
        private const string CubeNameField = "CUBE_NAME";
        private const string DimensionNameField = "DIMENSION_NAME";
        private const string DimensionUniqueNameField = "DIMENSION_UNIQUE_NAME";
        private const string DimensionGuidField = "DIMENSION_GUID";
        private const string DimensionCaptionField = "DIMENSION_CAPTION";
        private const string DimensionOrdinalField = "DIMENSION_ORDINAL";
        private const string DimensionTypeField = "DIMENSION_TYPE";
        private const string DimensionCardinalityField = "DIMENSION_CARDINALITY";
        private const string DefaultHierarchyField = "DEFAULT_HIERARCHY";
        private const string DescriptionField = "DESCRIPTION";
        private const string IsVirtualField = "IS_VIRTUAL";
        private const string IsReadWriteField = "IS_READWRITE";
        private const string DimensionUniqueSettingsField = "DIMENSION_UNIQUE_SETTINGS";
        private const string DimensionMasterNameField = "DIMENSION_MASTER_NAME";
        private const string DimensionMasterUniqueNameField = "DIMENSION_MASTER_UNIQUE_NAME";
        private const string DimensionIsVisibleField = "DIMENSION_IS_VISIBLE";
        private const string CubeSourceField = "CUBE_SOURCE";
        private const string DimensionVisibilityField = "DIMENSION_VISIBILITY";

        public DimensionRowset(XElement xmlElement)
            : base(xmlElement)
        {
            if (this.PropertyExists(CatalogNameField))
            {
                this.CatalogName = this.GetProperty(CatalogNameField).Value;
            }

            if (this.PropertyExists(SchemaNameField))
            {
                this.SchemaName = this.GetProperty(SchemaNameField).Value;
            }

            if (this.PropertyExists(CubeNameField))
            {
                this.CubeName = this.GetProperty(CubeNameField).Value;
            }

            if (this.PropertyExists(DimensionNameField))
            {
                this.DimensionName = this.GetProperty(DimensionNameField).Value;
            }

            if (this.PropertyExists(DimensionUniqueNameField))
            {
                this.DimensionUniqueName = this.GetProperty(DimensionUniqueNameField).Value;
            }

            if (this.PropertyExists(DimensionGuidField))
            {
                // Guid.Parse throws FormatException on text that is not a GUID; an absent column
                // leaves Guid.Empty.
                this.DimensionGuid = Guid.Parse(this.GetProperty(DimensionGuidField).Value);
            }

            if (this.PropertyExists(DimensionCaptionField))
            {
                this.DimensionCaption = this.GetProperty(DimensionCaptionField).Value;
            }

            if (this.PropertyExists(DimensionOrdinalField))
            {
                // Int32.Parse throws FormatException for non-numeric text and OverflowException
                // beyond the int range; an absent ordinal stays 0, the same value as a real first
                // ordinal.
                this.DimensionOrdinal = Int32.Parse(this.GetProperty(DimensionOrdinalField).Value);
            }

            if (this.PropertyExists(DimensionTypeField))
            {
                // The parsed number is cast straight to DimensionType, and C# accepts any int in
                // this cast, so an undefined code becomes an unnamed enum value rather than an
                // error; an absent column leaves value 0.
                this.DimensionType = (DimensionType)Int32.Parse(this.GetProperty(DimensionTypeField).Value);
            }

            if (this.PropertyExists(DimensionCardinalityField))
            {
                // Cardinality is parsed as an int, so a count above Int32.MaxValue throws
                // OverflowException.
                this.DimensionCardinality = Int32.Parse(this.GetProperty(DimensionCardinalityField).Value);
            }
            
            if (this.PropertyExists(DefaultHierarchyField))
            {
                this.DefaultHierarchy = this.GetProperty(DefaultHierarchyField).Value;
            }

            if (this.PropertyExists(DescriptionField))
            {
                this.Description = this.GetProperty(DescriptionField).Value;
            }

            if (this.PropertyExists(IsVirtualField))
            {
                // Boolean.Parse accepts only true or false in any case, so numeric flags such as 1
                // throw FormatException.
                this.IsVirtual = Boolean.Parse(this.GetProperty(IsVirtualField).Value);
            }

            if (this.PropertyExists(IsReadWriteField))
            {
                this.IsReadWrite = Boolean.Parse(this.GetProperty(IsReadWriteField).Value);
            }

            if (this.PropertyExists(DimensionUniqueSettingsField))
            {
                // Kept as a plain int; no meaning is given to its value here.
                this.DimensionUniqueSettings = Int32.Parse(this.GetProperty(DimensionUniqueSettingsField).Value);
            }
            
            if (this.PropertyExists(DimensionMasterNameField))
            {
                this.DimensionMasterName = this.GetProperty(DimensionMasterNameField).Value;
            }
            
            if (this.PropertyExists(DimensionMasterUniqueNameField))
            {
                this.DimensionMasterUniqueName = this.GetProperty(DimensionMasterUniqueNameField).Value;
            }

            if (this.PropertyExists(DimensionIsVisibleField))
            {
                this.DimensionIsVisible = Boolean.Parse(this.GetProperty(DimensionIsVisibleField).Value);
            }

            if (this.PropertyExists(CubeSourceField))
            {
                this.CubeSource = Int32.Parse(this.GetProperty(CubeSourceField).Value);
            }

            if (this.PropertyExists(DimensionVisibilityField))
            {
                // Also kept as a raw int.
                this.DimensionVisibility = Int32.Parse(this.GetProperty(DimensionVisibilityField).Value);
            }
        }

        /// <summary>
        /// Public setters allow later changes to any parsed value.
        /// </summary>
        public string CatalogName { get; set; }
        public string SchemaName { get; set; }
        public string CubeName { get; set; }
        public string DimensionName { get; set; }
        public string DimensionUniqueName { get; set; }
        public Guid DimensionGuid { get; set; }
        public string DimensionCaption { get; set; }
        public int DimensionOrdinal { get; set; }
        public DimensionType DimensionType { get; set; }
        public int DimensionCardinality { get; set; }
        public string DefaultHierarchy { get; set; }
        public string Description { get; set; }
        public bool IsVirtual { get; set; }
        public bool IsReadWrite { get; set; }
        public int DimensionUniqueSettings { get; set; }
        public string DimensionMasterName { get; set; }
        public string DimensionMasterUniqueName { get; set; }
        public bool DimensionIsVisible { get; set; }
        public int CubeSource { get; set; }
        public int DimensionVisibility { get; set; }
    }
}
