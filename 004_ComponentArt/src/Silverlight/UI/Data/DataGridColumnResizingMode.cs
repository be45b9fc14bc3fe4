/*
 * Declares the two column resizing modes, Distribute and Normal, numbered 0 and 1.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    public enum DataGridColumnResizingMode
    {
        Distribute = 0,
        Normal = 1
    }
}
