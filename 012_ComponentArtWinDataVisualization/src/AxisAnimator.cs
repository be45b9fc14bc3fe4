/*
 * Groups an axis's grid and stripes animations into one composite animator, so both run whenever
 * the composite runs. SetStatus only passes the status to the base.
 */
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class AxisAnimator : ComponentArt.Win.DataVisualization.Utils.CompositeAnimator
    {
        public AxisAnimator() : base()
		{
		}
		
		public Animator GridAnimator 
		{
			get 
			{
				return this.gridAnimator ;
			}
			set
			{
				this.gridAnimator = value ;
				// Setting the property also adds the animator to the composite, which is what
				// makes it run with the others.
				this.Add(gridAnimator) ;
			}
		}
		
		public Animator StripesAnimator 
		{
			get 
			{
				return this.stripesAnimator ;
			}
			set
			{
				this.stripesAnimator = value ;
				this.Add(stripesAnimator) ;
			}			
		}
		
		internal Axis Axis { get ; set ; }
		
        public override void SetStatus(Animator.AnimationStatus status)
        {
            base.SetStatus(status);
        }

		private Animator gridAnimator ;
		private Animator stripesAnimator ;
    }
}
