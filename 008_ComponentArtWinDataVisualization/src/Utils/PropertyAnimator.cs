/*
 * Base of the animators that run one typed timeline (Double, Color, Point, Brush) on the property
 * named TargetProperty of TargetObject. A subclass builds the timeline from From, To and By; one
 * that aims the timeline elsewhere itself sets TargetIsSet. The timeline lasts the allowed time.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;

namespace ComponentArt.Win.DataVisualization.Utils
{
	public abstract class PropertyAnimator : Animator
	{
		public Object From { get; set; }
		public Object To { get; set; }
		public Object By { get; set; }
		public string TargetProperty { get; set; }

		/// <summary>
		/// True once the timeline's target and property are set by the subclass.
		/// </summary>
		protected bool TargetIsSet { get; set; }

		/// <summary>
		/// The CLR property of TargetObject named TargetProperty.
		/// </summary>
		protected PropertyInfo Property
		{
			get { return TargetObject.GetType().GetProperty(TargetProperty); }
		}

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
			Storyboard ret = new Storyboard();
			ret.Children.Add(timeline);
			return ret;
		}

		public override void SetStatus(AnimationStatus status)
		{
		}
	}
}
