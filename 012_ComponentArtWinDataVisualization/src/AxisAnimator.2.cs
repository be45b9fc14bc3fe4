/*
 * Groups an axis's grid and stripe animators into one composite, so a single status call drives
 * both. Each property setter stores the animator and also adds it to the composite.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;


	internal class AxisAnimator: CompositeAnimator {        
        private Animator gridAnimator;
        private Animator stripesAnimator;

        public AxisAnimator() : base() {						
		} 
      
        public Animator GridAnimator { 
            get { 
                return gridAnimator; 
            } 
            set { 
                // Assigning again adds the new animator without removing the one added before.
                gridAnimator = value;
                Add(gridAnimator);
            } 
        }

        public Animator StripesAnimator { 
            get { 
                return stripesAnimator; 
            } 
            set { 
                stripesAnimator = value;
                Add(stripesAnimator);
            } 
        }

        internal Axis Axis { get; set; }			
						
        public override void SetStatus(AnimationStatus status) {
            base.SetStatus(status); 
        }       
	}
}
