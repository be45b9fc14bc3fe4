using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Utils
{
  /// <summary>
  /// Animates one property of TargetObject, named by TargetProperty, from From to To (or by By).
  /// A subclass supplies the typed timeline; this class puts it into a storyboard of the allowed
  /// length and points it at the target, unless the subclass already did (TargetIsSet).
  /// </summary>
  public abstract class PropertyAnimator : Animator
  {
    public object From { get; set; }
    public object To { get; set; }
    public object By { get; set; }

    /// <summary>The name of the animated property of TargetObject.</summary>
    public string TargetProperty { get; set; }

    /// <summary>The CLR property of TargetObject named by TargetProperty.</summary>
    public PropertyInfo Property
    {
      get { return TargetObject.GetType().GetProperty(TargetProperty); }
    }

    /// <summary>Set by a GetTimeline that has chosen the timeline's target itself.</summary>
    protected bool TargetIsSet { get; set; }

    public abstract Timeline GetTimeline();

    public override Storyboard GetStoryboard(double allowedTimeMs)
    {
      TargetIsSet = false;
      Timeline timeline = GetTimeline();
      timeline.Duration = new Duration(TimeSpan.FromMilliseconds(allowedTimeMs));
      timeline.AutoReverse = AutoReverse;
      if (!TargetIsSet)
      {
        Storyboard.SetTarget(timeline, TargetObject);
        Storyboard.SetTargetProperty(timeline, new PropertyPath(TargetProperty));
      }
      Storyboard result = new Storyboard();
      result.Children.Add(timeline);
      return result;
    }

    /// <summary>
    /// Nothing to snap: the storyboard itself starts the property at From and holds it at To.
    /// </summary>
    public override void SetStatus(AnimationStatus status)
    {
    }
  }
}
