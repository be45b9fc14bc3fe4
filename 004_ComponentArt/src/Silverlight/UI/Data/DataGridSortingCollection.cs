/*
 * Holds sort entries and renders them as a comma-separated ORDER BY list, e.g. Name ascending then
 * Age descending gives "Name ASC, Age DESC".
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridSortingCollection : Collection<DataGridSorting>
    {
        public bool IsEmpty
        {
            get
            {
                return (this.Items.Count == 0);
            }
        }

        /// <summary>
        /// An empty collection gives "", and each entry's text is joined with ", ".
        /// </summary>
        public string ToSqlString()
        {
            if (!this.IsEmpty)
            {
                string sResult = "";

                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (i > 0)
                        sResult += ", ";

                    sResult += this.Items[i].ToSqlString();
                }

                return sResult;
            }

            else
                return "";
        }
    }

    public class DataGridSorting
    {
        public DataGridColumn Column { get; set; }
        public SortDirection Direction { get; set; }

        public DataGridSorting(DataGridColumn oColumn, SortDirection oDirection)
        {
            this.Column = oColumn;
            this.Direction = oDirection;
        }

        /// <summary>
        /// Any direction other than Ascending gives DESC; a null column or an empty ColumnName
        /// gives "", and the name is written without brackets.
        /// </summary>
        public string ToSqlString()
        {
            if ((this.Column != null) && (this.Column.ColumnName != ""))
                return this.Column.ColumnName + " " + (this.Direction == SortDirection.Ascending ? "ASC" : "DESC");
            else
                return "";
        }
    }
}
