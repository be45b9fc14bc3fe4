/*
 * Defines the serializable contracts a data grid exchanges with a service for reading, grouping,
 * inserting, updating and deleting rows, and turns filters, groupings and sortings into SQL
 * fragments. Conditions are rendered by type and operand as in the combo box, and a condition may
 * also be a compound one whose chained condition is appended with AND or OR inside parentheses.
 * Grouping and sorting entries render as "[Column] ASC/DESC" and the list extensions join them
 * with commas, skipping entries that render empty. SoaDataGridService returns null from all five
 * operations, so a subclass supplies the real behaviour.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Data.SqlTypes;

namespace ComponentArt.SOA.UI
{
    public static class SoaDataGridHelper
    {
        /// <summary>
        /// Joins the conditions with " AND "; compound conditions come back already parenthesized,
        /// so their OR parts stay grouped in the joined text.
        /// </summary>
        public static string ToSqlString(this List<SoaDataGridDataCondition> list)
        {
            if (list.Count > 0)
            {
                String str = "";

                for (int index = 0; index < list.Count; index++)
                {
                    if (index > 0) str += " AND ";

                    str += list[index].ToSqlString();
                }

                return str;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Comma-joins only the non-empty renderings: for groupings (A, Ascending), (null column),
        /// (B, Descending) the result is "[A] ASC, [B] DESC". A leading empty entry adds no comma
        /// because str is still "". Each element's ToSqlString is called twice per pass.
        /// </summary>
        public static string ToSqlString(this List<SoaDataGridGrouping> list)
        {
            if (list.Count > 0)
            {
                String str = "";

                for (int index = 0; index < list.Count; index++)
                {
                    if (str != "" && list[index].ToSqlString() != "") str += ", ";

                    str += list[index].ToSqlString();
                }

                return str;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Same comma join as for groupings, used for the sort list; entries without a column name
        /// are dropped.
        /// </summary>
        public static string ToSqlString(this List<SoaDataGridSorting> list)
        {
            if (list.Count > 0)
            {
                String str = "";

                for (int index = 0; index < list.Count; index++)
                {
                    if (str != "" && list[index].ToSqlString() != "") str += ", ";

                    str += list[index].ToSqlString();
                }

                return str;
            }
            else
            {
                return "";
            }
        }
    }

    /// <summary>
    /// All five operations are virtual and return null here; a subclass overrides the ones it
    /// supports.
    /// </summary>
    public class SoaDataGridService : ISoaDataGridService
    {
        public virtual SoaDataGridGroupResponse Group(SoaDataGridGroupRequest request)
        {
            return null;
        }
        public virtual SoaDataGridSelectResponse Select(SoaDataGridSelectRequest request)
        {
            return null;
        }
        public virtual SoaDataGridDeleteResponse Delete(SoaDataGridDeleteRequest request)
        {
            return null;
        }
        public virtual SoaDataGridInsertResponse Insert(SoaDataGridInsertRequest request)
        {
            return null;
        }
        public virtual SoaDataGridUpdateResponse Update(SoaDataGridUpdateRequest request)
        {
            return null;
        }
    }

    [DataContract]
    public class SoaDataGridColumn
    {
        [DataMember]
        public string Name;

        public SoaDataGridColumn()
        {
        }

        public SoaDataGridColumn(string sName)
        {
            Name = sName;
        }
    }

    /// <summary>
    /// The KnownType entries let a list typed as the base condition carry compound conditions and
    /// Object[] values through the data contract serializer.
    /// </summary>
    [KnownType(typeof(Object[]))]
    [KnownType(typeof(SoaDataGridCompoundDataCondition))]
    [DataContract]
    public class SoaDataGridDataCondition
    {
        [DataMember]
        public String DataFieldName;
        [DataMember]
        public Object DataFieldValue;
        [DataMember]
        public SoaDataGridDataConditionOperand Operand;

        public SoaDataGridDataCondition() { }
        public SoaDataGridDataCondition(String sName, Object oValue)
        {
            DataFieldName = sName;
            DataFieldValue = oValue;
            Operand = SoaDataGridDataConditionOperand.Equals;
        }
        public SoaDataGridDataCondition(String sName, Object oValue, SoaDataGridDataConditionOperand oOperand)
        {
            DataFieldName = sName;
            DataFieldValue = oValue;
            Operand = oOperand;
        }

        /// <summary>
        /// Renders field and value exactly as the combo box condition does, adds NotIn, and then
        /// wraps the result when this object is a compound condition.
        /// </summary>
        public String ToSqlString()
        {
            String sFieldName = "[" + (DataFieldName ?? "").Replace("]", "]]") + "]";
            String sSqlFormattedValue;

            if (DataFieldValue is Int32 || DataFieldValue is Double)
            {
                sSqlFormattedValue = Convert.ToString(DataFieldValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (DataFieldValue is DateTime)
            {
                SqlDateTime x = new SqlDateTime((DateTime)DataFieldValue);
                sSqlFormattedValue = "'" + x.ToSqlString().Value + "'";
            }
            else if (DataFieldValue is Object[])
            {
                sSqlFormattedValue = "(";
                foreach (Object subValue in (Object[])DataFieldValue)
                {
                    if (sSqlFormattedValue.Length > 1) sSqlFormattedValue += ",";
                    sSqlFormattedValue += subValue == null ? "NULL" : "'" + subValue.ToString().Replace("'", "''") + "'";
                }
                sSqlFormattedValue += ")";
            }
            else if (DataFieldValue == null)
            {
                sSqlFormattedValue = "NULL";
            }
            else
            {
                sSqlFormattedValue = "'" + DataFieldValue.ToString().Replace("'", "''") + "'";
            }

            String result = "";
            switch (Operand)
            {
                case SoaDataGridDataConditionOperand.Equals:
                    if (DataFieldValue != null)
                        result = sFieldName + " = " + sSqlFormattedValue;
                    else
                        result = sFieldName + " IS NULL";
                    break;
                case SoaDataGridDataConditionOperand.NotEqualTo:
                    if (DataFieldValue != null)
                        result = sFieldName + " <> " + sSqlFormattedValue;
                    else
                        result = sFieldName + " IS NOT NULL";
                    break;
                case SoaDataGridDataConditionOperand.GreaterThan:
                    result = sFieldName + " > " + sSqlFormattedValue;
                    break;
                case SoaDataGridDataConditionOperand.LessThan:
                    result = sFieldName + " < " + sSqlFormattedValue;
                    break;
                case SoaDataGridDataConditionOperand.GreaterThanOrEqual:
                    result = sFieldName + " >= " + sSqlFormattedValue;
                    break;
                case SoaDataGridDataConditionOperand.LessThanOrEqual:
                    result = sFieldName + " <= " + sSqlFormattedValue;
                    break;
                case SoaDataGridDataConditionOperand.Contains:
                    result = sFieldName + " LIKE '%" + Convert.ToString(DataFieldValue).Replace("'", "''") + "%'";
                    break;
                case SoaDataGridDataConditionOperand.StartsWith:
                    result = sFieldName + " LIKE '" + Convert.ToString(DataFieldValue).Replace("'", "''") + "%'";
                    break;
                case SoaDataGridDataConditionOperand.In:
                    if (sSqlFormattedValue == "()")
                        result = "1 = 0";
                    else
                        result = sFieldName + " IN " + sSqlFormattedValue;
                    break;
                case SoaDataGridDataConditionOperand.NotIn:
                    // Mirror of the empty In case: excluding nothing keeps every row, so 1 = 1
                    // replaces the invalid "NOT IN ()".
                    if (sSqlFormattedValue == "()")
                        result = "1 = 1";
                    else
                        result = sFieldName + " NOT IN " + sSqlFormattedValue;
                    break;
                default:
                    throw new NotImplementedException("Filtering with operand " + Operand + " is not yet supported.");
            }
            // The chained condition renders itself through this same method, so a chain nests to
            // the right: with links A, B and C the text is "(A OR (B AND C))". Any operator other
            // than And renders as OR.
            SoaDataGridCompoundDataCondition compound = this as SoaDataGridCompoundDataCondition;
            if (compound != null && compound.CompoundCondition != null)
            {
                // Bracketed so the chain keeps its meaning beside the list's AND: A OR (B AND C) as the grid evaluates it.
                result = "(" + result + (compound.CompoundOperator == SoaDataGridDataConditionLogicalOperator.And ? " AND " : " OR ") + compound.CompoundCondition.ToSqlString() + ")";
            }
            return result;
        }
    }

    /// <summary>
    /// One node of a grouping tree: Column and GroupValue identify the group, child groups nest
    /// under Groups, and Items holds rows. The constructor starts both lists empty.
    /// </summary>
    [DataContract]
    public class SoaDataGridGroup
    {
        [DataMember]
        public string Column;
        [DataMember]
        public Object GroupValue;
        [DataMember]
        public List<SoaDataGridGroup> Groups;
        [DataMember]
        public List<Object> Items;
        [DataMember]
        public bool IsExpanded;

        public SoaDataGridGroup()
        {
            Items = new List<Object>();
            Groups = new List<SoaDataGridGroup>();
        }
    }

    [DataContract]
    public class SoaDataGridGrouping
    {
        [DataMember]
        public SoaDataGridColumn Column { get; set; }
        [DataMember]
        public SoaSortDirection Direction { get; set; }

        public SoaDataGridGrouping() {}

        public SoaDataGridGrouping(SoaDataGridColumn oColumn, SoaSortDirection oDirection)
        {
            Column = oColumn;
            Direction = oDirection;
        }

        /// <summary>
        /// Returns "" when there is no column or its name is "", which lets the list join drop the
        /// entry; any direction other than Ascending renders DESC.
        /// </summary>
        public String ToSqlString()
        {
            if (Column != null && Column.Name != "")
            {
                return "[" + (Column.Name ?? "").Replace("]", "]]") + "]" + " " + (Direction == SoaSortDirection.Ascending ? "ASC" : "DESC");
            }
            return "";
        }
    }

    [DataContract]
    public class SoaDataGridSorting
    {
        [DataMember]
        public SoaDataGridColumn Column { get;set;}
        [DataMember]
        public SoaSortDirection Direction {get;set;}

        public SoaDataGridSorting() {}

        public SoaDataGridSorting(SoaDataGridColumn oColumn, SoaSortDirection oDirection)
        {
            Column = oColumn;
            Direction = oDirection;
        }

        /// <summary>
        /// Produces the same text as a grouping does; the two classes render identically.
        /// </summary>
        public String ToSqlString()
        {
            if (Column != null && Column.Name != "")
            {
                return "[" + (Column.Name ?? "").Replace("]", "]]") + "]" + " " + (Direction == SoaSortDirection.Ascending ? "ASC" : "DESC");
            }
            return "";
        }
    }

    [DataContract]
    public class SoaDataGridRequest
    {
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaDataGridResponse
    {
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaDataGridDeleteRequest : SoaDataGridRequest
    {
        [DataMember]
        public List<SoaDataGridColumn> Columns;
        [DataMember]
        public List<Object> Values;
    }

    [DataContract]
    public class SoaDataGridDeleteResponse : SoaDataGridResponse
    {
        [DataMember]
        public bool Cancel;
        /// <summary>
        /// Message starts as "" rather than null; the insert and update responses follow the same
        /// pattern.
        /// </summary>
        [DataMember]
        public string Message = "";
    }

    [DataContract]
    public class SoaDataGridGroupRequest : SoaDataGridRequest
    {
        [DataMember]
        public List<SoaDataGridDataCondition> Filters;
        [DataMember]
        public List<SoaDataGridGrouping> Groupings;
        [DataMember]
        public int Offset;
        [DataMember]
        public int Count;

        /// <summary>
        /// Groupings and Filters start empty so both list extensions can be called on a fresh
        /// request.
        /// </summary>
        public SoaDataGridGroupRequest()
        {
            Groupings = new List<SoaDataGridGrouping>();
            Filters = new List<SoaDataGridDataCondition>();
        }
    }

    [DataContract]
    public class SoaDataGridGroupResponse : SoaDataGridResponse
    {
        [DataMember]
        public List<SoaDataGridGroup> Groups;
        [DataMember]
        public int GroupCount;

        /// <summary>
        /// Groups starts empty; GroupCount is set separately from the list.
        /// </summary>
        public SoaDataGridGroupResponse()
        {
            Groups = new List<SoaDataGridGroup>();
        }
    }

    [DataContract]
    public class SoaDataGridInsertRequest : SoaDataGridRequest
    {
        [DataMember]
        public List<SoaDataGridColumn> Columns;
        [DataMember]
        public List<Object> Values;
    }

    [DataContract]
    public class SoaDataGridInsertResponse : SoaDataGridResponse
    {
        [DataMember]
        public bool Cancel;
        [DataMember]
        public string Message = "";
    }

    [DataContract]
    public class SoaDataGridSelectRequest : SoaDataGridRequest
    {
        [DataMember]
        public List<SoaDataGridColumn> Columns;
        [DataMember]
        public int Count;
        [DataMember]
        public List<SoaDataGridDataCondition> Filters;
        [DataMember]
        public int Offset;
        [DataMember]
        public List<SoaDataGridSorting> Sortings;

        /// <summary>
        /// Columns, Filters and Sortings all start empty, so a fresh request renders an empty
        /// filter and an empty sort list.
        /// </summary>
        public SoaDataGridSelectRequest()
        {
            Columns = new List<SoaDataGridColumn>();
            Filters = new List<SoaDataGridDataCondition>();
            Sortings = new List<SoaDataGridSorting>();
        }
    }

    [DataContract]
    public class SoaDataGridSelectResponse : SoaDataGridResponse
    {
        [DataMember]
        public int ItemCount;
        /// <summary>
        /// Rows are plain value lists, unlike the combo box response, whose rows are dictionaries
        /// keyed by string.
        /// </summary>
        [DataMember]
        public List<List<Object>> Data;
    }


    [DataContract]
    public class SoaDataGridUpdateRequest : SoaDataGridRequest
    {
        [DataMember]
        public List<SoaDataGridColumn> Columns;
        [DataMember]
        public List<Object> Values;
    }

    [DataContract]
    public class SoaDataGridUpdateResponse : SoaDataGridResponse
    {
        [DataMember]
        public bool Cancel;
        [DataMember]
        public string Message = "";
    }
}
