/*
 * Coordinates the animators of an axis's grid lines and strips as one composite animator.
 * Assigning GridAnimator or StripsAnimator also adds it to the composite. On the Initial status,
 * both canvases are sized to the coordinate system's centre canvas and become the animators'
 * targets, and only then is the status passed on to the base class.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting 
{
    public class AxisAnimator:CompositeAnimator
    {
        private Animator gridAnimator;
        private Animator stripsAnimator;

        public AxisAnimator()
        {
        }
        
        public Animator GridAnimator
        {
            get
            {
                return gridAnimator;
            }
            set
            {
                gridAnimator = value;
                Add(gridAnimator);
            }
        }
        
        public Animator StripsAnimator
        {
            get
            {
                return stripsAnimator;
            }
            set
            {
                stripsAnimator = value;
                Add(stripsAnimator);
            }
        }

        internal Axis Axis { get; set; }
     
        
        public override void SetStatus(AnimationStatus status)
        {
            
            // With no axis attached the status is ignored completely, including the base call.
            if (Axis == null)
                return;
            if (status == AnimationStatus.Initial)
            {
                Axis.GridCanvas.Width = Axis.CoordinateSystem.CenterCanvasWidth;
                Axis.GridCanvas.Height = Axis.CoordinateSystem.CenterCanvasHeight;

                Axis.StripsCanvas.Width = Axis.CoordinateSystem.CenterCanvasWidth;
                Axis.StripsCanvas.Height = Axis.CoordinateSystem.CenterCanvasHeight;

                
                if (GridAnimator != null)
                    GridAnimator.TargetObject = Axis.GridCanvas;
                if (StripsAnimator != null)
                    StripsAnimator.TargetObject = Axis.StripsCanvas;

            }
            
            base.SetStatus(status);
        }
    }
}
