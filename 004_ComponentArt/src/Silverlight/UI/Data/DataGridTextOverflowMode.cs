/*
 * Lists the three text overflow modes, Ellipsis, Fade and Hide, numbered from zero.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    public enum DataGridTextOverflowMode
    {
        Ellipsis = 0,
        Fade = 1,
        Hide = 2
    }
}
