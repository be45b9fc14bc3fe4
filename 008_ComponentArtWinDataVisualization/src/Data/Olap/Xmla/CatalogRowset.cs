/*
 * One row of the DBSCHEMA_CATALOGS rowset: a catalog's name, description, roles and the time it
 * was last modified. Each column is optional and read only when present; the date is parsed with
 * DateTime.Parse and throws on malformed text.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class CatalogRowset : PropertyContainer, IRowset
	{
		private const string CatalogNameField = "CATALOG_NAME";
		private const string DescriptionField = "DESCRIPTION";
		private const string RolesField = "ROLES";
		private const string DateModifiedField = "DATE_MODIFIED";

		/// <summary>
		/// Initializes a new instance of the <see cref="CatalogRowset"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public CatalogRowset(XElement xmlElement) : base(xmlElement)
		{
			if (PropertyExists(CatalogNameField))
			{
				CatalogName = GetProperty(CatalogNameField).Value;
			}

			if (PropertyExists(DescriptionField))
			{
				Description = GetProperty(DescriptionField).Value;
			}

			if (PropertyExists(RolesField))
			{
				Roles = GetProperty(RolesField).Value;
			}

			if (PropertyExists(DateModifiedField))
			{
				DateModified = DateTime.Parse(GetProperty(DateModifiedField).Value);
			}
		}

		public string CatalogName { get; set; }

		public string Description { get; set; }

		public string Roles { get; set; }

		public DateTime DateModified { get; set; }
	}
}
