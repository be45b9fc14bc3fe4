/*
 * Contract for renderers returning bitmap snapshots of the background and of selected and
 * unselected content at a given scale.
 */
using System.Windows.Media.Imaging;

namespace ComponentArt.Win.DataVisualization.Common
{
    public interface ITreeListRenderer
    {
        BitmapSource GetBackgroundSnapshot(double scale);
        BitmapSource GetSelectedContentSnapshot(double scale);
        BitmapSource GetUnSelectedContentSnapshot(double scale);
    }
}
