/*
 * An empty Grid subclass that only gives this panel a type of its own.
 */
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridRowCellsPresenter : Grid
    {
    }
}
