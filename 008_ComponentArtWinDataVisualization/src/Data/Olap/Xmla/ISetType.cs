/*
 * Marks the classes that stand for a set on an axis of an MDDataSet result: TupleCollection and
 * MemberCollection.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public interface ISetType
	{
	}
}
