/*
 * Holds one computed layout slot for an item-flow item: its polygon, stacking order, angle,
 * visibility, scale, opacity and horizontal rotation centre.
 */
using System.Windows;
using System.Windows.Shapes;

namespace ComponentArt.Silverlight.UI.Navigation
{
    internal class ItemFlowItemPosition
    {
        public Polygon PositionPolygon { get; set; }
        public int ZIndex { get; set; }
        public double Angle { get; set; }
        public Visibility Visibility { get; set; }
        public double Scale { get; set; }
        public double Opacity { get; set; }
        public double CenterOfRotationX { get; set; }
    }
}
