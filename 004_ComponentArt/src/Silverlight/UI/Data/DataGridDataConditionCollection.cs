/*
 * Models row filters and turns them either into a filter expression string or into the SoaDataGrid
 * condition objects. A collection joins its conditions' strings with AND. Each condition renders a
 * bracketed field name, an operator and a literal whose form depends on the value's runtime type.
 * A compound condition chains one further condition with AND or OR, recursively, both in the
 * string and in the SOA copy.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridDataConditionCollection : Collection<DataGridDataCondition>
    {
        public bool IsEmpty
        {
            get
            {
                return (this.Items.Count == 0);
            }
        }

        /// <summary>
        /// With no conditions this returns the literal "1" rather than an empty string; otherwise
        /// each condition's text is joined with " AND ", e.g. two conditions give "[A] = 1 AND [B]
        /// = 'x'".
        /// </summary>
        public string ToSqlString()
        {
            if (!this.IsEmpty)
            {
                string sResult = "";

                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (i > 0)
                        sResult += " AND ";

                    sResult += this.Items[i].ToSqlString();
                }

                return sResult;
            }

            else
                return "1";
        }
    }

    public class DataGridDataCondition
    {
        public string DataFieldName;
        public object DataFieldValue;
        public DataGridDataConditionOperand Operand;

        /// <summary>
        /// Without an operand the condition tests for equality.
        /// </summary>
        public DataGridDataCondition(string sName, object oValue)
        {
            this.DataFieldName = sName;
            this.DataFieldValue = oValue;
            this.Operand = DataGridDataConditionOperand.Equals;
        }

        public DataGridDataCondition(string sName, object oValue, DataGridDataConditionOperand oOperand)
        {
            this.DataFieldName = sName;
            this.DataFieldValue = oValue;
            this.Operand = oOperand;
        }

        /// <summary>
        /// The operand and operator enums are cast by number, so each must keep the same numeric
        /// values as its SOA counterpart; a compound condition recurses into its chained condition
        /// and copies null when none is set.
        /// </summary>
        public ComponentArt.SOA.UI.SoaDataGridDataCondition ToSoaObject()
        {
            if (this is DataGridCompoundDataCondition)
            {
                return new ComponentArt.SOA.UI.SoaDataGridCompoundDataCondition()
                {
                    DataFieldName = this.DataFieldName,
                    DataFieldValue = this.DataFieldValue,
                    Operand = (ComponentArt.SOA.UI.SoaDataGridDataConditionOperand)this.Operand,

                    CompoundOperator = (ComponentArt.SOA.UI.SoaDataGridDataConditionLogicalOperator)(this as DataGridCompoundDataCondition).CompoundOperator,
                    CompoundCondition = (this as DataGridCompoundDataCondition).CompoundCondition == null ? null : (this as DataGridCompoundDataCondition).CompoundCondition.ToSoaObject()
                };
            }
            else
            {
                return new ComponentArt.SOA.UI.SoaDataGridDataCondition()
                {
                    DataFieldName = this.DataFieldName,
                    DataFieldValue = this.DataFieldValue,
                    Operand = (ComponentArt.SOA.UI.SoaDataGridDataConditionOperand)this.Operand
                };
            }
        }

        public string ToSqlString()
        {
            // Closing brackets in the name are doubled, so a]b becomes [a]]b], and a null name
            // becomes [].
            string sLeftResult = "[" + (this.DataFieldName ?? "").Replace("]", "]]") + "]";
            string sRightResult = "";
            // Convert.ToString gives an empty string for null; this escaped raw text is what the
            // LIKE operands use, whatever the value's type.
            string sEscapedValue = System.Convert.ToString(this.DataFieldValue).Replace("'", "''");

            // int and double are written without quotes in the invariant culture; a DateTime is
            // quoted in the current culture, which DataTable expressions parse.
            if (this.DataFieldValue is int || this.DataFieldValue is double)
                sRightResult = System.Convert.ToString(this.DataFieldValue, System.Globalization.CultureInfo.InvariantCulture);
            else if (this.DataFieldValue is System.DateTime)
                sRightResult = "'" + this.DataFieldValue.ToString() + "'";
            else if (this.DataFieldValue is object[])
            {
                // An object[] value becomes a quoted, comma-separated list used by the In operand,
                // e.g. {1, "o'k"} gives ('1','o''k'), and an empty array gives ().
                sRightResult = "(";
                foreach (object single in (object[])this.DataFieldValue)
                {
                    // A length above 1 means at least one item already follows the opening
                    // bracket, so a comma is needed.
                    if (sRightResult.Length > 1)
                        sRightResult += ",";

                    sRightResult += "'" + System.Convert.ToString(single).Replace("'", "''") + "'";
                }
                sRightResult += ")";
            }
            else if (this.DataFieldValue != null)
                sRightResult = "'" + sEscapedValue + "'";


            string sResult = "";

            switch (this.Operand)
            {
                // A null value turns Equals into IS NULL and NotEqualTo into IS NOT NULL.
                case DataGridDataConditionOperand.Equals: if (this.DataFieldValue != null)
                        sResult = sLeftResult + " = " + sRightResult;
                    else
                        sResult = sLeftResult + " IS NULL";
                    break;

                case DataGridDataConditionOperand.NotEqualTo: if (this.DataFieldValue != null)
                        sResult = sLeftResult + " <> " + sRightResult;
                    else
                        sResult = sLeftResult + " IS NOT NULL";
                    break;

                case DataGridDataConditionOperand.GreaterThan: sResult = sLeftResult + " > " + sRightResult;
                    break;

                case DataGridDataConditionOperand.LessThan: sResult = sLeftResult + " < " + sRightResult;
                    break;

                case DataGridDataConditionOperand.GreaterThanOrEqual: sResult = sLeftResult + " >= " + sRightResult;
                    break;

                case DataGridDataConditionOperand.LessThanOrEqual: sResult = sLeftResult + " <= " + sRightResult;
                    break;

                // Contains and StartsWith always quote the value's plain text, so a number is
                // matched as text, e.g. value 5 gives [A] LIKE '%5%'.
                case DataGridDataConditionOperand.Contains: sResult = sLeftResult + " LIKE '%" + sEscapedValue + "%'";
                    break;

                case DataGridDataConditionOperand.StartsWith: sResult = sLeftResult + " LIKE '" + sEscapedValue + "%'";
                    break;

                case DataGridDataConditionOperand.In: sResult = sLeftResult + " IN " + sRightResult;
                    break;

                // Any operand not listed here throws NotImplementedException.
                default: throw new System.NotImplementedException("Filtering with operand " + this.Operand +
                                                                  " is not yet supported.");
            }

            // Bracketed so the chain keeps its meaning beside the collection's AND: A OR (B AND C) as the grid evaluates it.
            if (this is DataGridCompoundDataCondition && (this as DataGridCompoundDataCondition).CompoundCondition != null)
            {
                // E.g. A = 1 chained by OR to B = 2 gives "([A] = 1 OR [B] = 2)"; the chained
                // condition may itself be compound, so the brackets nest.
                sResult = "(" + sResult + ((this as DataGridCompoundDataCondition).CompoundOperator == DataGridDataConditionLogicalOperator.And
                               ? " AND "
                               : " OR ");
                sResult += (this as DataGridCompoundDataCondition).CompoundCondition.ToSqlString() + ")";
            }

            return sResult;
        }
    }

    /// <summary>
    /// Links one further condition through CompoundOperator; with a null CompoundCondition it
    /// renders the same string as a plain condition.
    /// </summary>
    public class DataGridCompoundDataCondition : DataGridDataCondition
    {
        public DataGridDataCondition CompoundCondition;
        public DataGridDataConditionLogicalOperator CompoundOperator;

        public DataGridCompoundDataCondition(string sName, object oValue)
            : base(sName, oValue)
        {
        }

        public DataGridCompoundDataCondition(string sName, object oValue, DataGridDataConditionOperand oOperand)
            : base(sName, oValue, oOperand)
        {
        }
    }
}
