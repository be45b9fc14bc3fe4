/*
 * Turns the grid's filters into a WHERE expression. Each condition renders as a bracketed column
 * name, an operator chosen from its Operand, and a literal built from its value according to the
 * value's type. The collection joins conditions with AND, and a compound condition brackets itself
 * with a second condition after AND or OR. For example, Name StartsWith "Jo" and Age GreaterThan 30 give
 * "[Name] LIKE 'Jo%' AND [Age] > 30".
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// A collection of filters (conditions), used by the grid to determine which items to display.
    /// </summary>
    public class GridViewDataConditionCollection : Collection<GridViewDataCondition>
    {
        /// <summary>
        /// Inicates whether the collection is empty.  An empty collection means no filter will be applied to the data displayed.
        /// </summary>
        public bool IsEmpty
        {
            get { return Items.Count == 0; }
        }

        /// <summary>
        /// Converts the filters to a where expression for a data query against a SQL database.  
        /// </summary>
        /// <returns>A pseudo-sql condition statment, suitable as an expression following a SQL statment's WHERE clause.</returns>
        public string ToSqlString()
        {
            // An empty collection renders as "1", an always-true expression, so the result can
            // follow WHERE unchanged even when nothing is filtered.
            if (IsEmpty) return "1";
            else
            {
                string str = "";
                for(int i = 0; i < Items.Count; i++)
                {

                    if (i > 0) str += " AND ";
                    str += Items[i].ToSqlString();
 
                }
                return str;
            }
        }
    }

    /// <summary>
    /// A filter (condition) used to limit the display of data in the grid.
    /// </summary>
    public class GridViewDataCondition
    {
        /// <summary>
        /// The name of the field on which to apply the filter.
        /// </summary>
        public string DataFieldName;
        /// <summary>
        /// The value to use as a boundary in the filter.
        /// </summary>
        public object DataFieldValue;
        /// <summary>
        /// The means of comparison between the boundary value and the actual data values under consideration.
        /// </summary>
        public GridViewDataConditionOperand Operand;
        /// <summary>
        /// Creates a new data condition filter with no special comparison operand.  The filter implies an equals test.
        /// </summary>
        /// <param name="sName">The name of the field on which to apply the filter.</param>
        /// <param name="oValue">The value to use as a boundary in the filter.</param>
        public GridViewDataCondition(string sName, object oValue)
        {
            DataFieldName = sName;
            DataFieldValue = oValue;
            Operand = GridViewDataConditionOperand.Equals;
        }
        /// <summary>
        /// Creates a new data condition filter.
        /// </summary>
        /// <param name="sName">The name of the field on which to apply the filter.</param>
        /// <param name="oValue">The value to use as a boundary in the filter.</param>
        /// <param name="oOperand">The means of comparison between the boundary value and the actual data values under consideration.</param>
        public GridViewDataCondition(string sName, object oValue, GridViewDataConditionOperand oOperand)
        {
            DataFieldName = sName;
            DataFieldValue = oValue;
            Operand = oOperand;

        }

        /// <summary>
        /// Converts the filter to an expression suitable for inclusion in a SQL WHERE clause
        /// </summary>
        /// <returns>a psuedo-sql expression, suitable for inclusion after a WHERE clause</returns>
        public string ToSqlString()
        {
            // Brackets quote the name and any ] inside it is doubled, so a field named a]b becomes
            // [a]]b]; a null name gives [].
            string strColumnName = "[" + (DataFieldName ?? "").Replace("]", "]]") + "]";

            string strValue;
            // The literal depends on the runtime type: null becomes NULL, int and double are
            // written unquoted, DateTime is quoted, an object array becomes a parenthesized list,
            // and anything else becomes quoted text.
            if (DataFieldValue == null)
            {
                strValue = "NULL";
            }
            else if (DataFieldValue is int  || DataFieldValue is double)
            {
                strValue = Convert.ToString(DataFieldValue, CultureInfo.InvariantCulture);
            }
            else if (DataFieldValue is DateTime)
            {
                strValue = "'" + DataFieldValue.ToString() + "'";
            }
            else if (DataFieldValue is Object[])
            {
                // Each element is quoted with embedded quotes doubled, and the length test puts a
                // comma before every element but the first. So {"a", "O'Neil"} becomes
                // ('a','O''Neil'), and an empty array gives ().
                strValue = "(";
                foreach (object value in (DataFieldValue as Object[]))
                {
                    if(strValue.Length>1) strValue += ",";
                    strValue += value == null ? "NULL" : "'" + value.ToString().Replace("'","''") + "'";
                }
                strValue += ")";
            }
            else
            {
                // Single quotes are doubled so the text stays one literal: O'Brien becomes
                // 'O''Brien'. Numeric types other than int and double, such as long or decimal,
                // also take this branch and are quoted.
                strValue = "'" + DataFieldValue.ToString().Replace("'","''") + "'";
            }
            // LIKE patterns are built from the raw value text rather than from strValue, so no
            // second set of quotes appears inside the pattern. Convert.ToString gives an empty
            // string for null, which makes Contains produce '%%'.
            string likeValue = Convert.ToString(DataFieldValue).Replace("'", "''");
            string str = "";
            switch(Operand)
            {
                // Only Equals and NotEqualTo switch to IS NULL or IS NOT NULL for a null value;
                // the ordering comparisons use the NULL literal as it is.
                case GridViewDataConditionOperand.Equals:
                    if(DataFieldValue!=null)
                        str = strColumnName + " = " + strValue;
                    else
                        str = strColumnName + " IS NULL";
                    break;
                case GridViewDataConditionOperand.NotEqualTo:
                    if(DataFieldValue!=null)
                        str = strColumnName + " <> " + strValue;
                    else
                        str = strColumnName + " IS NOT NULL";
                    break;
                case GridViewDataConditionOperand.GreaterThan:
                    str = strColumnName + " > " + strValue;
                    break;
                case GridViewDataConditionOperand.LessThan:
                    str = strColumnName + " < " + strValue;
                    break;
                case GridViewDataConditionOperand.GreaterThanOrEqual:
                    str = strColumnName + " >= " + strValue;
                    break;
                case GridViewDataConditionOperand.LessThanOrEqual:
                    str = strColumnName + " <= " + strValue;
                    break;
                case GridViewDataConditionOperand.Contains:
                    str = strColumnName + " LIKE '%" + likeValue + "%'";
                    break;
                case GridViewDataConditionOperand.StartsWith:
                    str = strColumnName + " LIKE '" + likeValue + "%'";
                    break;
                // IN expects strValue to be a parenthesized list, which only an object array value
                // produces.
                case GridViewDataConditionOperand.In:
                    str = strColumnName + " IN " + strValue;
                    break;
                default:
                    // An Operand without a case here throws rather than producing a partial
                    // expression.
                    throw new NotImplementedException("Filtering with operand " + Operand + " is not yet supported.");

            }
            // A compound condition renders its right-hand condition recursively and brackets the
            // pair, so a chain keeps its meaning beside the collection's AND: A OR (B AND C) as the
            // grid evaluates it. Any operator other than AND renders as OR.
            if (this is GridViewCompoundDataCondition && (this as GridViewCompoundDataCondition).CompoundCondition!=null)
            {
                str = "(" + str + ((this as GridViewCompoundDataCondition).CompoundOperator==GridViewDataConditionLogicalOperator.And?" AND ":" OR ");
                str += (this as GridViewCompoundDataCondition).CompoundCondition.ToSqlString() + ")";
            }
            return str;
        }
    }

    /// <summary>
    /// Links two GridViewDataCondition objects under an OR or AND logical operator
    /// </summary>
    public class GridViewCompoundDataCondition : GridViewDataCondition
    {
        /// <summary>
        /// Links two GridViewDataCondition objects under an OR or AND logical operator
        /// </summary>
        public GridViewCompoundDataCondition(string sName, object oValue) : base(sName, oValue)
        {
        }
        /// <summary>
        /// Links two GridViewDataCondition objects under an OR or AND logical operator
        /// </summary>
        public GridViewCompoundDataCondition(string sName, object oValue, GridViewDataConditionOperand oOperand) : base(sName, oValue, oOperand)
        {
        }

        /// <summary>
        /// Whether the current condition and the compound condition are linked by an OR (UNION) or an AND (INTERSECT) operation.
        /// </summary>
        public GridViewDataConditionLogicalOperator CompoundOperator;
        /// <summary>
        /// The right-hand side of the operation
        /// </summary>
        public GridViewDataCondition CompoundCondition;
    }
}
