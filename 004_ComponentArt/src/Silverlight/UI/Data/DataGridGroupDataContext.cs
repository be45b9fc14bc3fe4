/*
 * Bundles a grid group with its column and value into one object; the constructor sets all three,
 * and each stays settable.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridGroupDataContext
    {
        public DataGridGroup Group { get; set; }
        public DataGridColumn Column { get; set; }
        public object Value { get; set; }

        public DataGridGroupDataContext(DataGridGroup group, DataGridColumn column, object value)
        {
            Group = group;
            Column = column;
            Value = value;
        }

    }
}
