/*
 * An empty ContentPresenter subclass that only gives this presenter a type of its own.
 */
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridRowDetailsPresenter : ContentPresenter
    {
    }
}
