// Stand-in for Silverlight's System.ComponentModel.IPagedCollectionView (a paged collection view,
// such as a domain data source's), not part of the product; WPF has no such interface. Only the
// members part 004's DataGrid calls.
namespace System.ComponentModel
{
  public interface IPagedCollectionView
  {
    bool CanChangePage { get; }
    int PageIndex { get; }
    int PageSize { get; set; }
    int TotalItemCount { get; }

    bool MoveToPage(int pageIndex);
  }
}
