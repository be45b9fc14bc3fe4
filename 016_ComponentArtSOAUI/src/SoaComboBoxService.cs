/*
 * Defines the serializable request and response shapes a combo box exchanges with a service, and
 * turns filter conditions into SQL predicate text. A SoaComboBoxDataCondition formats its value by
 * runtime type and then chooses the comparison from its operand. The list extension joins those
 * predicates with AND. SoaComboBoxService answers Select and Insert with null, so a subclass
 * overrides them to do real work, typically by reading Filters off a select request and calling
 * ToSqlString on it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Data.SqlTypes;

namespace ComponentArt.SOA.UI
{
    public static class SoaComboBoxHelper
    {
        /// <summary>
        /// Joins the conditions with " AND " and adds no outer parentheses; an empty list gives "".
        /// Example: conditions (A, 1) and (B, null) give "[A] = 1 AND [B] IS NULL".
        /// </summary>
        public static string ToSqlString(this List<SoaComboBoxDataCondition> list)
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
    }

    /// <summary>
    /// Both operations are virtual and return null here; a subclass overrides them to build the
    /// responses.
    /// </summary>
    public class SoaComboBoxService : ISoaComboBoxService
    {

        public virtual SoaComboBoxSelectResponse Select(SoaComboBoxSelectRequest request)
        {
            return null;
        }
        public virtual SoaComboBoxInsertResponse Insert(SoaComboBoxInsertRequest request)
        { 
            return null;
        }
    }

    [DataContract]
    public class SoaComboBoxColumn
    {
        [DataMember]
        public string Name;

        public SoaComboBoxColumn()
        {
        }

        public SoaComboBoxColumn(string sName)
        {
            Name = sName;
        }
    }

    /// <summary>
    /// The KnownType entry lets the data contract serializer carry an Object[] inside the untyped
    /// DataFieldValue, which the In operand relies on.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Object[]))]
    public class SoaComboBoxDataCondition
    {
        [DataMember]
        public String DataFieldName;
        [DataMember]
        public Object DataFieldValue;
        [DataMember]
        public SoaComboBoxDataConditionOperand Operand;

        public SoaComboBoxDataCondition() { }
        /// <summary>
        /// Two-argument form defaults the operand to Equals.
        /// </summary>
        public SoaComboBoxDataCondition(String sName, Object oValue)
        {
            DataFieldName = sName;
            DataFieldValue = oValue;
            Operand = SoaComboBoxDataConditionOperand.Equals;
        }
        public SoaComboBoxDataCondition(String sName, Object oValue, SoaComboBoxDataConditionOperand oOperand)
        {
            DataFieldName = sName;
            DataFieldValue = oValue;
            Operand = oOperand;
        }

        /// <summary>
        /// Works in two steps: the value is rendered as a SQL literal chosen by its runtime type,
        /// then the operand wraps it with the field name.
        /// </summary>
        public String ToSqlString()
        {
            // The name is bracketed with every ] doubled, so a]b becomes [a]]b]; a null name gives
            // [].
            String sFieldName = "[" + (DataFieldName ?? "").Replace("]", "]]") + "]";
            String sSqlFormattedValue;

            // Only Int32 and Double stay unquoted, and invariant culture keeps the decimal point a
            // dot (2.5 stays 2.5 under any locale); other numeric types such as Int64 or Decimal
            // fall through to the quoted string branch.
            if (DataFieldValue is Int32 || DataFieldValue is Double)
            {
                sSqlFormattedValue = Convert.ToString(DataFieldValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (DataFieldValue is DateTime)
            {
                // SqlDateTime produces SQL Server's date text; its constructor throws for dates
                // outside its supported range, such as any before 1753.
                SqlDateTime x = new SqlDateTime( (DateTime) DataFieldValue );
                sSqlFormattedValue = "'" + x.ToSqlString().Value + "'";
            }
            else if (DataFieldValue is Object[])
            {
                // Every element is quoted as a string, numbers included, and null elements become
                // NULL: {1, "o'k", null} gives ('1','o''k',NULL); an empty array gives "()".
                sSqlFormattedValue = "(";
                foreach(Object subValue in (Object[]) DataFieldValue)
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
                // Any other value uses its ToString with single quotes doubled, so O'Neil becomes
                // 'O''Neil'.
                sSqlFormattedValue = "'" + DataFieldValue.ToString().Replace("'", "''") + "'";
            }

            String result = "";
            switch (Operand)
            {
                case SoaComboBoxDataConditionOperand.Equals: 
                    // A null value is turned into IS NULL because "= NULL" matches no row in SQL.
                    if (DataFieldValue != null)
                        result = sFieldName + " = " + sSqlFormattedValue;
                    else
                        result = sFieldName + " IS NULL";
                    break;
                case SoaComboBoxDataConditionOperand.NotEqualTo:
                    if (DataFieldValue != null)
                        result = sFieldName + " <> " + sSqlFormattedValue;
                    else
                        result = sFieldName + " IS NOT NULL";
                    break;
                case SoaComboBoxDataConditionOperand.GreaterThan:
                    result = sFieldName + " > " + sSqlFormattedValue;
                    break;
                case SoaComboBoxDataConditionOperand.LessThan:
                    result = sFieldName + " < " + sSqlFormattedValue;
                    break;
                case SoaComboBoxDataConditionOperand.GreaterThanOrEqual:
                    result = sFieldName + " >= " + sSqlFormattedValue;
                    break;
                case SoaComboBoxDataConditionOperand.LessThanOrEqual:
                    result = sFieldName + " <= " + sSqlFormattedValue;
                    break;
                // The LIKE patterns are built from the raw value rather than sSqlFormattedValue;
                // Convert.ToString turns null into "", so a null value gives LIKE '%%'. Example:
                // "ab" gives [F] LIKE '%ab%'.
                case SoaComboBoxDataConditionOperand.Contains:
                    result = sFieldName + " LIKE '%" + Convert.ToString(DataFieldValue).Replace("'", "''") + "%'";
                    break;
                case SoaComboBoxDataConditionOperand.StartsWith:
                    result = sFieldName + " LIKE '" + Convert.ToString(DataFieldValue).Replace("'", "''") + "%'";
                    break;
                case SoaComboBoxDataConditionOperand.In:
                    // An empty array would render as "IN ()", which is invalid SQL, so it is
                    // replaced by 1 = 0, which matches no rows.
                    if (sSqlFormattedValue == "()")
                        result = "1 = 0";
                    else
                        result = sFieldName + " IN " + sSqlFormattedValue;
                    break;
                default:
                    // Any operand not listed above throws, so a new enum member needs its own case
                    // here.
                    throw new NotImplementedException("Filtering with operand " + Operand + " is not yet supported.");
            }
            return result;
        }
    }

    [DataContract]
    public class SoaComboBoxRequest
    {
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaComboBoxResponse
    {
        [DataMember]
        public Object Tag;
    }

    [DataContract]
    public class SoaComboBoxInsertRequest : SoaComboBoxRequest
    {
        [DataMember]
        public List<SoaComboBoxColumn> Columns;
        [DataMember]
        public List<Object> Values;
    }

    [DataContract]
    public class SoaComboBoxInsertResponse : SoaComboBoxResponse
    {
    }

    [DataContract]
    public class SoaComboBoxSelectRequest : SoaComboBoxRequest
    {
        [DataMember]
        public List<SoaComboBoxColumn> Columns;
        [DataMember]
        public int Count;
        [DataMember]
        public List<SoaComboBoxDataCondition> Filters;
        [DataMember]
        public int Offset;

        /// <summary>
        /// Columns and Filters start as empty lists, so Filters.ToSqlString() works on a fresh
        /// request; Count and Offset default to 0.
        /// </summary>
        public SoaComboBoxSelectRequest()
        {
            Columns = new List<SoaComboBoxColumn>();
            Filters = new List<SoaComboBoxDataCondition>();
        }
    }

    [DataContract]
    public class SoaComboBoxSelectResponse : SoaComboBoxResponse
    {
        [DataMember]
        public int ItemCount;
        [DataMember]
        public List<Dictionary<String, Object>> Data;
    }
}
