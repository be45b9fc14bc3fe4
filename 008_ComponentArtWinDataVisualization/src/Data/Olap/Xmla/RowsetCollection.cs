/*
 * A plain list of IRowset rows, so hierarchy and level rows can be held together in order.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    using System.Collections.Generic;
    
    /// <summary>
    /// A Collection class.
    /// </summary>
    public class RowsetCollection : System.Collections.Generic.List<IRowset>
    {
        public RowsetCollection() : base()
        {
        }
    }    
}
