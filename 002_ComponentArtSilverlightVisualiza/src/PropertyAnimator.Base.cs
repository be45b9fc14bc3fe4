using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    /// <summary>
    /// Animates one property of TargetObject, named by TargetProperty. A subclass supplies the
    /// typed timeline; this part puts it into a storyboard of the allowed length and points it at
    /// the target, unless the subclass already did (TargetIsSet).
    /// </summary>
    public abstract partial class PropertyAnimator {
        /// <summary>The name of the animated property of TargetObject.</summary>
        public string TargetProperty { get; set; }

        /// <summary>The CLR property of TargetObject named by TargetProperty.</summary>
        public PropertyInfo Property {
            get { return this.TargetObject.GetType().GetProperty(this.TargetProperty); }
        }

        /// <summary>Set by a GetTimeline that has chosen the timeline's target itself.</summary>
        protected bool TargetIsSet { get; set; }

        public abstract Timeline GetTimeline();

        public override Storyboard GetStoryboard(double allowedTimeMs) {
            this.TargetIsSet = false;
            Timeline timeline = this.GetTimeline();
            timeline.Duration = new Duration(TimeSpan.FromMilliseconds(allowedTimeMs));
            timeline.AutoReverse = this.AutoReverse;
            if (!this.TargetIsSet) {
                Storyboard.SetTarget(timeline, this.TargetObject);
                Storyboard.SetTargetProperty(timeline, new PropertyPath(this.TargetProperty));
            }
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(timeline);
            return storyboard;
        }
    }
}
