// Part 006: the ComboBox's filter condition and the arguments of its data request event.
namespace ComponentArt.Silverlight.UI.Input
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A filter on one data field, as the ComboBox sends it to its data source.
    /// </summary>
    public class ComboBoxDataCondition
    {
        public string DataFieldName { get; set; }
        public object DataFieldValue { get; set; }
        public ComboBoxDataConditionOperand Operand { get; set; }

        public ComboBoxDataCondition(string dataFieldName, object dataFieldValue, ComboBoxDataConditionOperand operand)
        {
            DataFieldName = dataFieldName;
            DataFieldValue = dataFieldValue;
            Operand = operand;
        }
    }

    /// <summary>
    /// Raised by a ComboBox whose OperationType is Event when it needs a page of items: the
    /// handler puts the items matching Filters, from Offset and at most Count of them, in Items,
    /// and the number of all matching items in ItemCount.
    /// </summary>
    public class ComboBoxDataRequestEventArgs : EventArgs
    {
        public List<ComboBoxDataCondition> Filters { get; private set; }
        public int Offset { get; private set; }
        public int Count { get; private set; }
        public List<ComboBoxItem> Items { get; private set; }
        public int ItemCount { get; set; }

        public ComboBoxDataRequestEventArgs(List<ComboBoxDataCondition> filters, int offset, int count)
        {
            Filters = filters;
            Offset = offset;
            Count = count;
            Items = new List<ComboBoxItem>();
        }
    }
}
