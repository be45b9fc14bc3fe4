/*
 * Contract for animatable controls: an assigned and an actual Animator, an enable flag, and
 * Animate over a TimeSpan.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Utils
{
    public interface IAnimationProvider
    {
        Animator Animator {get;set;}
        Animator ActualAnimator {get;}
        void Animate(TimeSpan duration);
        bool EnableAnimation {get;set;}
        
    }
}
