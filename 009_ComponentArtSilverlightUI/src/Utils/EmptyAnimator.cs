/*
 * Represents no animation: it builds no storyboard and ignores status changes, so starting it does
 * nothing and CompositeAnimator.Add drops it.
 */
namespace ComponentArt.Silverlight.UI.Utils
{
    public class EmptyAnimator : Animator
    {
        #region ctor EmptyAnimator()
        public EmptyAnimator()
        {
        }
        #endregion

        #region public override void SeStatus(AnimationStatus status)
        public override System.Windows.Media.Animation.Storyboard GetStoryboard(double allowedTimeMs)
        {
            return null;
        }
        public override void SetStatus(AnimationStatus status)
        {
        }
        #endregion
    }
}
