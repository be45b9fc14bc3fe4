/*
 * Maps one cube row returned by the server into typed properties, reading each column by its field
 * name through PropertyContainer. Every column is optional: it is parsed only when present, and an
 * absent column leaves the property at its default. Text columns are copied unchanged, while
 * number, identifier, date and flag columns are parsed and throw on malformed text.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    /// <summary>
    /// Cube row set
    /// </summary>
    public class CubeRowset : PropertyContainer, IRowset
    {
        /// <summary>
        /// Each constant is passed to PropertyExists and GetProperty; SchemeNameField holds
        /// SCHEMA_NAME and fills SchemeName.
        /// </summary>
        private const string CatalogNameField = "CATALOG_NAME";
        private const string SchemeNameField = "SCHEMA_NAME";
        private const string CubeNameField = "CUBE_NAME";
        private const string CubeTypeField = "CUBE_TYPE";
        private const string CubeSourceField = "CUBE_SOURCE";
        private const string CubeGuidField = "CUBE_GUID";
        private const string CreatedOnField = "CREATED_ON";
        private const string LastSchemaUpdateField = "LAST_SCHEMA_UPDATE";
        private const string SchemaUpdatedByField = "SCHEMA_UPDATED_BY";
        private const string LastDataUpdateField  = "LAST_DATA_UPDATE";
        private const string DataUpdatedByField = "DATA_UPDATED_BY";
        private const string DescriptionField = "DESCRIPTION";
        private const string IsDrillThroughEnabledField = "IS_DRILLTHROUGH_ENABLED";
        private const string IsLinkableField = "IS_LINKABLE";
        private const string IsWriteEnabledField = "IS_WRITE_ENABLED";
        private const string IsSqlEnabledField = "IS_SQL_ENABLED";
        private const string CubeCaptionField = "CUBE_CAPTION";
        private const string BaseCubeNameField = "BASE_CUBE_NAME";
        private const string AnnotationsField = "ANNOTATIONS";

        /// <summary>
        /// Columns are read one after another, so a parse error in any column stops the constructor
        /// and no object is produced.
        /// </summary>
        public CubeRowset(XElement xmlElement)
            : base(xmlElement)
        {
            if (this.PropertyExists(CatalogNameField))
            {
                this.CatalogName = this.GetProperty(CatalogNameField).Value;
            }

            if (this.PropertyExists(SchemeNameField))
            {
                this.SchemeName = this.GetProperty(SchemeNameField).Value;
            }

            if (this.PropertyExists(CubeNameField))
            {
                this.CubeName = this.GetProperty(CubeNameField).Value;
            }

            if (this.PropertyExists(CubeTypeField))
            {
                this.CubeType = this.GetProperty(CubeTypeField).Value;
            }

            if (this.PropertyExists(CubeSourceField))
            {
                // Int32.Parse uses the current culture and throws FormatException for non-numeric
                // text and OverflowException outside the int range.
                this.CubeSource = Int32.Parse(this.GetProperty(CubeSourceField).Value);
            }

            if (this.PropertyExists(CubeGuidField))
            {
                // Guid.Parse accepts the usual hyphenated and braced formats and throws
                // FormatException otherwise; an absent column leaves Guid.Empty.
                this.CubeGuid = Guid.Parse(this.GetProperty(CubeGuidField).Value);
            }

            if (this.PropertyExists(CreatedOnField))
            {
                // DateTime.Parse uses the current culture; an absent date leaves
                // DateTime.MinValue, which cannot be told apart from a real minimum date.
                this.CreatedOn = DateTime.Parse(this.GetProperty(CreatedOnField).Value);
            }

            if (this.PropertyExists(LastSchemaUpdateField))
            {
                this.LastSchemaUpdate = DateTime.Parse(this.GetProperty(LastSchemaUpdateField).Value);
            }

            if (this.PropertyExists(SchemaUpdatedByField))
            {
                this.SchemaUpdatedBy = this.GetProperty(SchemaUpdatedByField).Value;
            }

            if (this.PropertyExists(LastDataUpdateField))
            {
                this.LastDataUpdate = DateTime.Parse(this.GetProperty(LastDataUpdateField).Value);
            }

            if (this.PropertyExists(DataUpdatedByField))
            {
                this.DataUpdatedBy = this.GetProperty(DataUpdatedByField).Value;
            }

            if (this.PropertyExists(DescriptionField))
            {
                this.Description = this.GetProperty(DescriptionField).Value;
            }

            if (this.PropertyExists(IsDrillThroughEnabledField))
            {
                // Boolean.Parse accepts only true or false, ignoring case and surrounding white
                // space, so 1 or 0 throws FormatException.
                this.IsDrillThroughEnabled = Boolean.Parse(this.GetProperty(IsDrillThroughEnabledField).Value);
            }

            if (this.PropertyExists(IsLinkableField))
            {
                this.IsLinkable = Boolean.Parse(this.GetProperty(IsLinkableField).Value);
            }

            if (this.PropertyExists(IsWriteEnabledField))
            {
                this.IsWriteEnabled = Boolean.Parse(this.GetProperty(IsWriteEnabledField).Value);
            }

            if (this.PropertyExists(IsSqlEnabledField))
            {
                this.IsSqlEnabled = Boolean.Parse(this.GetProperty(IsSqlEnabledField).Value);
            }

            if (this.PropertyExists(CubeCaptionField))
            {
                this.CubeCaption = this.GetProperty(CubeCaptionField).Value;
            }

            if (this.PropertyExists(BaseCubeNameField))
            {
                this.BaseCubeName = this.GetProperty(BaseCubeNameField).Value;
            }

            if (this.PropertyExists(AnnotationsField))
            {
                this.Annotations = this.GetProperty(AnnotationsField).Value;
            }
        }

        /// <summary>
        /// Public setters let callers overwrite parsed values after construction.
        /// </summary>
        public string CatalogName { get; set; }
        public string SchemeName { get; set; }
        public string CubeName { get; set; }
        public string CubeType { get; set; }
        public int CubeSource { get; set; }
        public Guid CubeGuid { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastSchemaUpdate { get; set; }
        public string SchemaUpdatedBy { get; set; }
        public DateTime LastDataUpdate { get; set; }
        public string DataUpdatedBy { get; set; }
        public string Description { get; set; }
        public bool IsDrillThroughEnabled { get; set; }
        public bool IsLinkable { get; set; }
        public bool IsWriteEnabled { get; set; }
        public bool IsSqlEnabled { get; set; }
        public string CubeCaption { get; set; }
        public string BaseCubeName { get; set; }
        public string Annotations { get; set; }
    }
}
