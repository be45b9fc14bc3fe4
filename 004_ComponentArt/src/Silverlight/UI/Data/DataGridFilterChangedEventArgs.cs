/*
 * Event data carrying a DataGridDataConditionCollection of filters, stored in a public field by
 * the constructor.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    using System;

    public class DataGridFilterChangedEventArgs : EventArgs
    {
        public DataGridDataConditionCollection Filters;

        public DataGridFilterChangedEventArgs(DataGridDataConditionCollection arFilters)
        {
            Filters = arFilters;
        }
    }
}
