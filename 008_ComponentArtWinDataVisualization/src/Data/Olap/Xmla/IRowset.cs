/*
 * Marks the classes that stand for one row of an XMLA schema rowset, so rows of different
 * rowsets can be held in one RowsetCollection.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public interface IRowset
	{
	}
}
