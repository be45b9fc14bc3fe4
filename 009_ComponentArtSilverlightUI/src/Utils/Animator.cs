using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// This functionality is mostly provided by Silverlight 3 but the implementation is hidden,
    /// so I am providing my own for convenience. The idea is simple: animator objects control 
    /// arbitrary property of a dependency object. This is done using storyboards.
    /// </summary>
    public abstract class Animator : DependencyObject
    {
        #region public enum AnimationStatus

        /// <summary>
        /// Begin and End are the two states SetStatus snaps a target to: the start of the animation
        /// and its end.
        /// </summary>
        public enum AnimationStatus
        {
            Begin,
            End
        }
        
        #endregion

        #region public event EventHandler Completed

        public event EventHandler Completed
        {
            // Lock-free add: retry the combine until no other thread has replaced the handler list
            // between the read and the swap, so concurrent subscriptions are not lost.
            add
            {
                EventHandler oldHandler, newHandler;
                do
                {
                    oldHandler = completedHandlers;
                    newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<EventHandler>(ref completedHandlers, newHandler, oldHandler) != oldHandler);
            }
            // Same compare-and-swap loop as add, so a concurrent add and remove cannot overwrite
            // each other.
            remove
            {
                EventHandler oldHandler, newHandler;
                do
                {
                    oldHandler = completedHandlers;
                    newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<EventHandler>(ref completedHandlers, newHandler, oldHandler) != oldHandler);
            }
        }
        private EventHandler completedHandlers;

#endregion

        #region ctor

        /// <summary>
        /// Default is 1000 ms with QuarticEase. The completion delegate is created once so the same
        /// instance can later be detached from sb.Completed.
        /// </summary>
        public Animator()
        {
            DesiredDurationMs = 1000.0;
            storyboardCompletedHandler = new EventHandler(StoryboardCompleted);
            EasingFunction = new QuarticEase();
        }

        #endregion

        #region public static void Animate(Animator animator, TimeSpan duration)

        /// <summary>
        /// Starts at offset 0 and ignores the animator's own BeginTimeMs.
        /// </summary>
        public static void Animate(Animator animator, TimeSpan duration)
        {
            animator.Animate(0, duration.TotalMilliseconds);
        }

        #endregion

        #region public Duration of animation

        public TimeSpan Duration
        {
            get { return TimeSpan.FromMilliseconds(DesiredDurationMs); }
            set { DesiredDurationMs = value.TotalMilliseconds; }
        }

        #endregion

        #region public BeginTimeMs : double [milliseconds]

        public TimeSpan BeginTime
        {
            get { return TimeSpan.FromMilliseconds(BeginTimeMs); }
            set { BeginTimeMs = value.TotalMilliseconds; }
        }
        
        #endregion

        #region object such MyDependecyObject which properties we animate
        
        public DependencyObject TargetObject { get; set; }

        #endregion

        #region public IEasingFunction EasingFunction;
        public IEasingFunction EasingFunction { get; set; }
        #endregion

        #region public AutoReverse : bool
        public bool AutoReverse { get; set; }
        #endregion

        #region public DesiredDurationMs : double
        /// <summary>
        /// Virtual because CompositeAnimator computes it from its children and ignores assignments.
        /// </summary>
        public virtual double DesiredDurationMs { get; set; }
        #endregion

        #region public BeginTimeMs : double, default 0
        public double BeginTimeMs { get; set; }
        #endregion

        #region public virtual void SetDesiredDurationMs(double duration)
        public virtual void SetDesiredDurationMs(double duration)
        {
            DesiredDurationMs = duration;
        }
        #endregion

        #region public void Animate(TimeSpan duration) {...}
        /// <summary>
        /// Use Animate(double beginTimeMs, double durationMs), leave this method for backwards compatibility.
        /// </summary>
        /// <param name="duration"></param>
        public void Animate(TimeSpan duration)
        {
            Animate(BeginTimeMs, duration.TotalMilliseconds);
        }
        #endregion
        
        
        #region public virtual void Animate(double beginTimeMs, double durationMs)

        /// <param name="beginTimeMs">Offset from the beginning</param>
        /// <param name="durationMs">The allowed time</param>
        public virtual void Animate(double beginTimeMs, double durationMs)
        {
            // If GetStoryboard returns null, nothing runs and Completed is never raised.
            sb = GetStoryboard(durationMs);
            if (sb == null) return;
            // Snap the target to its start state before the storyboard begins. Subscribe before
            // Begin so the finish is always observed.
            SetStatus(AnimationStatus.Begin);
            sb.Completed += storyboardCompletedHandler;
            sb.BeginTime = TimeSpan.FromMilliseconds(beginTimeMs);
            sb.Begin();
        }               

        #endregion

        #region public abstract Storyboard GetStoryboard(double allowedTimeMs)
        /// <summary>
        /// Returns a clean, non-running storyboard. Override in derived classes.
        /// You don't need to call  this unless for debugging purposes.
        /// 
        /// </summary>
        /// <param name="allowedTimeMs">The allowed time</param>
        /// <returns>Animation storyboard without a target.</returns>
        public abstract Storyboard GetStoryboard(double allowedTimeMs);
        #endregion
        #region public abstract void SetStatus(AnimationStatus status)
        /// <summary>
        ///  In the derived classes set the target DependencyObject property to either From or To values. 
        /// This allows deriving animator classes that do not have their Storyboards.
        ///  The better, but more cumbersome way, is to use Storyboards.
        /// </summary>
        public abstract void SetStatus(AnimationStatus status);
        #endregion

        #region protected storyboardCompletedHandler, sb;
        
        protected EventHandler storyboardCompletedHandler;
        /// <summary>
        /// Detach first so the handler does not pile up if the same storyboard is started again.
        /// Then force the end state and notify listeners. CompositeAnimator also calls this
        /// directly without a storyboard having run.
        /// </summary>
        protected void StoryboardCompleted(object sender, EventArgs e)
        {
            if (sb != null)
            {
                sb.Completed -= storyboardCompletedHandler;
            }
            SetStatus(AnimationStatus.End);
            if (completedHandlers != null)
            {
                completedHandlers(this, EventArgs.Empty);
            }
        }
        #endregion

        protected Storyboard sb;
        
        #region private void Dump(Timeline sb, int depth)
        /// <summary>
        /// Recurses into child storyboards, one depth level per nesting.
        /// </summary>
        void Dump(Timeline sb, int depth)
        {
            string indent = "";
            for (int i = 0; i < depth; i++)
            {
                indent += "  ";
            }
            if (sb is Storyboard)
            {
                Storyboard storyboard = sb as Storyboard;
                if (storyboard.Children != null && storyboard.Children.Count > 0)
                {
                    for (int i = 0; i < storyboard.Children.Count; i++)
                    {
                        Dump(storyboard.Children[i], depth + 1);
                    }
                }
            }
        }
        #endregion

        #region virtual public void Dump(int depth)
        virtual public void Dump(int depth)
        {
            string indent = "";
            for (int i = 0; i < depth; i++)
            {
                indent += "  ";
            }
        }
        #endregion

        #region virtual public void Trace(string message)
        virtual public void Trace(string message)
        {
            // base implementation does nothing
        }
        #endregion

        #region virtual public void DumpTrace(string header, int indent)
        virtual public void DumpTrace(string header, int indent)
        {
            // base implementation does nothing
        }
        #endregion
    }
}
