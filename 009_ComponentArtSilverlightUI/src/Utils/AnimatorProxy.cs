namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// The proxy will delegate the original calls to an instantiated inner animator,
    /// passing on the target object.
    /// </summary>
    public class AnimatorProxy : Animator
    {
        public Animator InnerAnimator { get; set; }

        #region public override Storyboard GetStoryboard(double allowedTimeMs)
        public override System.Windows.Media.Animation.Storyboard GetStoryboard(double allowedTimeMs)
        {
            // The inner animator is given this proxy's target on every call, so the target may
            // change between runs. With no inner animator, nothing is animated.
            if (InnerAnimator == null) return null;
            InnerAnimator.TargetObject = this.TargetObject;
            return InnerAnimator.GetStoryboard(allowedTimeMs);
        }
        #endregion

        #region public override void SetStatus(AnimationStatus status)
        public override void SetStatus(AnimationStatus status)
        {
            if (InnerAnimator == null) return;
            InnerAnimator.TargetObject = this.TargetObject;
            InnerAnimator.SetStatus(status);
        }
        #endregion
    }
}
