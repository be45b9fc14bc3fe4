/*
 * Builds WPF storyboards that animate chart elements and reports when they finish.
 * Animator.Animate asks a subclass for a Storyboard fitted to the allowed time, calls
 * SetStatus(Begin), starts the storyboard, and on completion calls SetStatus(End) and raises
 * Completed. CompositeAnimator holds child animators with relative begin times and durations, and
 * scales them so the latest end fits the requested time. It either starts each child and counts
 * their completions, or nests their storyboards into one. ProgressAnimator animates its own
 * Progress property, and every change calls HandleProgress, which the clip, radial swipe and
 * stretch animators override to reshape TargetObject. The Double, Color, Point and Brush animators
 * each build a single typed timeline from From, To and By.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace ComponentArt.Win.DataVisualization.Utils
{
	/// <summary>
	/// Base contract: a subclass supplies the storyboard and reacts to Begin and End through
	/// SetStatus, while this class starts the run and raises the completion notification.
	/// </summary>
	public abstract class Animator : DependencyObject
	{
		public enum AnimationStatus
		{
			Begin, 
			End
		}

		/// <summary>
		/// Milliseconds. A CompositeAnimator treats its children's values as relative lengths and
		/// rescales them when it runs.
		/// </summary>
		double durationMs;

		/// <summary>
		/// Returning null means there is nothing to animate, and Animate then completes at once.
		/// </summary>
		public abstract Storyboard GetStoryboard(double allowedTimeMs);
		public abstract void SetStatus(AnimationStatus status);

		event EventHandler completedEvent;
		
		
		/// <summary>
		/// Both accessors read the current delegate, build the combined one, and swap it in only if
		/// no other thread replaced the field meanwhile; otherwise they retry with the newer value,
		/// so no concurrent subscription is lost.
		/// </summary>
		public event EventHandler Completed {
			add {
				EventHandler prev;
				EventHandler current = completedEvent;
				do {
					prev=current;
					EventHandler next = (System.EventHandler)Delegate.Combine(prev, value);
					current = System.Threading.Interlocked.CompareExchange(ref completedEvent, next, prev);
				} while(current!=prev);
			}
			remove {
				EventHandler prev;
				EventHandler current = completedEvent;
				do {
					prev=current;
					EventHandler next = (EventHandler)Delegate.Remove(prev, value);
					current = System.Threading.Interlocked.CompareExchange(ref completedEvent, next, prev);
				} while(current!=prev);
			}
		}		
			
		/// <summary>
		/// The handler is created once so that the same delegate instance can be attached to a
		/// storyboard and later detached from it.
		/// </summary>
		public Animator()
		{
			Duration = 1000; // 1 second
			storyboardCompletedHandler = new EventHandler(StoryboardCompleted);
		}
		void Register()
		{
		}


		/// <summary>
		/// Starts at time 0 and ignores the animator's own BeginTime.
		/// </summary>
		public static void Animate(Animator animator, TimeSpan duration)
		{
			animator.Animate(0, duration.TotalMilliseconds);
		}

		public double Duration
		{
			get { return durationMs; }
			set { durationMs = value; }
		}
		public double BeginTime{ get; set;}
		public DependencyObject TargetObject { get; set; }
		public bool AutoReverse { get; set; }
		/// <summary>
		/// The total time this animator wants. A leaf animator returns Duration, and
		/// CompositeAnimator overrides it with the latest child end.
		/// </summary>
		internal virtual double DesiredDuration
		{
			get { return Duration; }
		}
		/// <summary>
		/// Uses the animator's own BeginTime as the start delay.
		/// </summary>
		public void Animate(TimeSpan duration)
		{
			Animate(BeginTime, duration.TotalMilliseconds );
		}
		/// <summary>
		/// SetStatus(Begin) runs before sb.Begin(), so the target is put in its start state right
		/// away, even when BeginTime delays the storyboard. A null storyboard skips Begin but still
		/// runs End and raises Completed synchronously.
		/// </summary>
		public virtual void Animate(double beginTimeMs, double durationMs)
		{
			Register();
			sb = GetStoryboard(durationMs);
			if(sb == null)
			{
				storyboardCompletedHandler(this, EventArgs.Empty);
				return;
			}
			SetStatus(AnimationStatus.Begin);
			// The handler is attached before Begin, and StoryboardCompleted detaches it, so
			// running the animator again does not stack handlers.
			sb.Completed += storyboardCompletedHandler;
			sb.BeginTime = TimeSpan.FromMilliseconds(beginTimeMs);
			sb.Begin();
		}
		/// <summary>
		/// The storyboard from the latest Animate call. StoryboardCompleted detaches the handler
		/// from it.
		/// </summary>
		protected Storyboard sb;
		protected EventHandler storyboardCompletedHandler;
		/// <summary>
		/// Also called directly by CompositeAnimator when all children have finished or when there
		/// is nothing to run. In either case End is applied before the Completed handlers see it.
		/// </summary>
		protected void StoryboardCompleted(object sender, EventArgs e)
		{
			if(sb != null)
			{
				sb.Completed -= storyboardCompletedHandler;
			}
			SetStatus(AnimationStatus.End);
			if(completedEvent != null)
			{
				completedEvent(this, EventArgs.Empty);
			}
		}
		private void Dump(Timeline sb, int depth)
		{
			string s = ""; 
			for(int i = 0; i < depth; i++) s += "  "; 
			if( sb is Storyboard)
			{
				Storyboard sb2 = sb as Storyboard;
				if( sb2.Children != null && sb2.Children.Count > 0 ) 
				{	for(int i = 0; i < sb2.Children.Count; i++) 
					{
						Dump(sb2.Children[i], depth + 1);	
					}
				} 
			}
		}
		internal virtual void Dump(int depth)
		{
			string s = ""; 
			for(int i = 0; i < depth; i++) s += "  "; 
		}
		internal virtual void Trace(string message)
		{
		}
		internal virtual void DumpTrace(string header, int indent)
		{ 
		}
	}
	/// <summary>
	/// Always finishes immediately with no storyboard. CompositeAnimator.Add silently drops it.
	/// </summary>
	public class EmptyAnimator : Animator
	{
		public override Storyboard GetStoryboard(double allowedTimeMs)
		{
			return null;
		}
		public override void SetStatus(AnimationStatus status) {}
	}
	public class CompositeAnimator : Animator
	{
		protected Collection<Animator> SubAnimators = new Collection<Animator>();
		/// <summary>
		/// Counts the children that have finished in the current run. It is reset at the start of
		/// each Animate call.
		/// </summary>
		int nCompleted;
		protected EventHandler subAnimatorCompletedHandler;

		public CompositeAnimator() 
		{
			subAnimatorCompletedHandler = new EventHandler(SubAnimatorCompleted);
		}

		/// <summary>
		/// Null entries are skipped, and each child keeps the BeginTime it already had.
		/// </summary>
		public CompositeAnimator(params Animator[] animators) : this()
		{
			for(int i= 0; i < animators.Length; i++)
			{
				Animator animator = animators[i];
				if(animator != null)
				{
					Add(animator, animator.BeginTime);
				}
			}
		}
		public int Count { get { return SubAnimators.Count; } }
		/// <summary>
		/// Example: child A has BeginTime 0 and Duration 1000, child B has BeginTime 500 and
		/// Duration 1000, so DesiredDuration is 1500. For durationMs 3000 the scale is 2. A runs
		/// from beginTimeMs for 2000 ms, and B starts 1000 ms later for 2000 ms, so both end at
		/// 3000.
		/// </summary>
		public override void Animate(double beginTimeMs, double durationMs)
		{
			SetStatus(AnimationStatus.Begin);
			double totalDuration = DesiredDuration;
			// With no children or zero length, End and Completed fire synchronously here.
			if(Count == 0 || totalDuration == 0)
			{
				StoryboardCompleted(this, EventArgs.Empty);
				return;
			}
			double scale = durationMs / totalDuration;
			nCompleted = 0;
			for(int i= 0; i < Count; i++)
			{
				Animator animator = SubAnimators[i];
				// The handler is subscribed before the child starts, because a child whose
				// storyboard is null completes inside its own Animate call.
				SubAnimators[i].Completed += new System.EventHandler(this.subAnimatorCompletedHandler);
				SubAnimators[i].Animate(beginTimeMs + scale * SubAnimators[i].BeginTime, scale * animator.Duration);
			}
		}
		/// <summary>
		/// Each child is unsubscribed once it finishes. The composite completes only when the count
		/// reaches Count, so children must not be added or removed during a run.
		/// </summary>
		void SubAnimatorCompleted(object sender, EventArgs args)
		{
			((Animator) sender).Completed -= this.subAnimatorCompletedHandler;
			nCompleted++;
			if(nCompleted == Count)
			{
				StoryboardCompleted(this, EventArgs.Empty);
			}
		}
		internal override void DumpTrace(string header, int indent)
		{
			base.DumpTrace(header, indent);
			for(int i = 0; i < Count; i++)
			{
				SubAnimators[i].DumpTrace("Subanimator " + i, indent + 1);
			}
		}
		public void Clear()
		{
			SubAnimators.Clear();
		}
		/// <summary>
		/// Null and EmptyAnimator are ignored. The given begin time overwrites the animator's own
		/// BeginTime.
		/// </summary>
		public void Add(Animator animator, double beginTimeMs)
		{
			if(animator == null)
				return;
			if(animator is EmptyAnimator)
				return;
			SubAnimators.Add(animator);
			animator.BeginTime = beginTimeMs; 
		}
		/// <summary>
		/// The delay is measured from the begin time of the last child added, not from its end. If
		/// the last child starts at 200 and the delay is 300, the new child starts at 500. With no
		/// children it starts at delayMs.
		/// </summary>
		public void AppendWithDelay(Animator animator, double delayMs)
		{
			if(Count > 0) Add(animator, SubAnimators[Count - 1].BeginTime + delayMs);
			else Add(animator, delayMs);
		}
		/// <summary>
		/// Keeps the animator's existing BeginTime.
		/// </summary>
		public void Add(Animator animator)
		{
			if(animator != null)
				Add(animator, animator.BeginTime);
		}

		// this makes each member start and end roughly 'overlap' seconds later which means that 
		// they overlap and it looks more interesting
		public void SetMembersOverlap(double overlap)
		{
			// Example: Duration 1000, four children, overlap 0.5. The interval is 1000*0.5/4 = 125
			// and each child runs 1000*(1+0.5*3)/4 = 625, so they start at 0, 125, 250 and 375,
			// and the last ends at 1000. Overlap 0 plays the children back to back at Duration/n
			// each; overlap 1 starts them all at 0 for the full Duration.
			int n = SubAnimators.Count;
			if(Duration == 0 || n == 0)
			{
				return;
			}
			// Clamped to the range 0..1.
			overlap = Math.Max(0, Math.Min(1, overlap));
			double interval = Duration * (1 - overlap) / n;
			double desired = Duration * (1 + overlap * (n - 1)) / n;
			double t = 0;
			for(int i = 0; i < n; i++)
			{
				SubAnimators[i].BeginTime = t;
				SubAnimators[i].Duration = desired;
				t += interval;
			}
		}
		
		/// <summary>
		/// The latest child end plus the composite's own BeginTime. In the example above this is
		/// 1500 when BeginTime is 0.
		/// </summary>
		internal override double DesiredDuration
		{
			get
			{
				double duration = 0; 
				for(int i = 0; i < Count; i++)
				{
					duration = Math.Max(duration, SubAnimators[i].BeginTime + SubAnimators[i].Duration);
				}
				return duration + BeginTime;
			}
		}


		// for some weird reason sharing animations between storyboards doesn't work, so we can't just iterate the same set for each member storyboard 
		// containing a subset
		public override Storyboard GetStoryboard(double allowedTimeMs)
		{
			// Each child gets a time of scale times its DesiredDuration and a begin offset of
			// scale times its BeginTime, nested inside a fresh storyboard. Children that return
			// null are left out, and a zero total returns null so Animate completes at once.
			double totalDuration = DesiredDuration;
			if(totalDuration == 0)
			{
				return null;
			}
			double scale = allowedTimeMs / totalDuration;
			Storyboard ret = new Storyboard();
			for(int i = 0; i < Count; i++)
			{
				Storyboard childsb = SubAnimators[i].GetStoryboard( scale * SubAnimators[i].DesiredDuration);
				if(childsb != null)
				{
					childsb.BeginTime = TimeSpan.FromMilliseconds(scale * SubAnimators[i].BeginTime);
					ret.Children.Add(childsb);
				}
			}
			// Fixing the outer duration to allowedTimeMs makes the nested storyboard last exactly
			// the requested time.
			ret.Duration = TimeSpan.FromMilliseconds(allowedTimeMs);
			ret.AutoReverse = AutoReverse;
			return ret;

		}
		/// <summary>
		/// Forwards the status to every child, so nested composites pass it further down.
		/// </summary>
		public override void SetStatus(AnimationStatus status)
		{
			foreach(Animator animator in SubAnimators)
			{
				animator.SetStatus(status);
			}
		}
		internal override void Dump(int depth)
		{
			base.Dump(depth);
			for(int i = 0; i < SubAnimators.Count; i++)
			{
				SubAnimators[i].Dump(depth + 1);
			}
		}
	}
	public class DoubleAnimator : PropertyAnimator
	{
		public DoubleAnimator() {}
		public override Timeline GetTimeline()
		{
			DoubleAnimation da = new DoubleAnimation();
			if(From != null) da.From = Convert.ToDouble(From);
			if(To != null) da.To = Convert.ToDouble(To);
			if(By != null) da.By = Convert.ToDouble(By);
			return da;
		}
	}
	/// <summary>
	/// These are unboxing casts, so From, To and By must hold boxed Color values or the cast
	/// throws.
	/// </summary>
	public class ColorAnimator : PropertyAnimator
	{
		public ColorAnimator() {}
		public override Timeline GetTimeline()
		{
			ColorAnimation ca = new ColorAnimation();
			if(From != null) ca.From = (Color)From;
			if(To != null) ca.To = (Color)To;
			if(By != null) ca.By = (Color)By;
			return ca;
		}
	}
	public class PointAnimator : PropertyAnimator
	{
		public PointAnimator() {}
		public override Timeline GetTimeline()
		{
			PointAnimation pa = new PointAnimation();
			if(From != null)
				pa.From = (Point)From;
			if(To != null)
				pa.To = (Point)To;
			if(By != null)
				pa.By = (Point)By;
			return pa;
		}
	}
	/// <summary>
	/// The timeline targets this animator's own Color property instead of the target's brush. Each
	/// value change then writes a new SolidColorBrush onto TargetObject through Property.SetValue.
	/// </summary>
	public class BrushAnimator : PropertyAnimator
	{
		public BrushAnimator() {}
		
		public override Timeline GetTimeline()
		{
			ColorAnimation ca = new ColorAnimation();
			if(From != null) ca.From = (Color)From;
			if(To != null) ca.To = (Color)To;
			if(By != null) ca.By = (Color)By;
			Storyboard.SetTarget(ca, this);
			Storyboard.SetTargetProperty(ca, new PropertyPath("Color"));
			// Marks that this timeline already has its target and property set.
			this.TargetIsSet = true;
			return ca;
		}

		// Using a DependencyProperty as the backing store for Color.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ColorProperty =
			DependencyProperty.Register("Color", typeof(Color), typeof(BrushAnimator),
			new PropertyMetadata(new Color(), OnColorChanged));
		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		/// <summary>
		/// Runs on every animated frame, so each frame assigns a newly allocated brush.
		/// </summary>
		static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BrushAnimator ba = (BrushAnimator) o;
			if(e.NewValue != null)
			{
				ba.SetBrush((Color) e.NewValue);
			}
		}
		void SetBrush(Color color)
		{	
			Property.SetValue(TargetObject, new SolidColorBrush(color), null); 
		}
	}		

	// animates the Progress property from 0 to 1
	public class ProgressAnimator : Animator
	{
		/// <summary>
		/// By default Progress runs from 0 to 1.
		/// </summary>
		public ProgressAnimator()
		{
			From = 0;
			To = 1;
		}

		public Object From {get; set;}
		public Object To {get; set;}
		public Object By {get; set;}

		DoubleAnimation da;
		/// <summary>
		/// A single DoubleAnimation drives this object's Progress for allowedTimeMs. The outer
		/// storyboard has no duration of its own, so it ends with the animation.
		/// </summary>
		public override Storyboard GetStoryboard(double allowedTimeMs)
		{
			Register();
			Storyboard ret = new Storyboard();

			da = new DoubleAnimation();
			if(From != null) da.From = Convert.ToDouble(From);
			if(To != null) da.To = Convert.ToDouble(To);
			if(By != null) da.By = Convert.ToDouble(By);			
			da.Duration = new Duration(TimeSpan.FromMilliseconds(allowedTimeMs));
			da.AutoReverse = AutoReverse;
			Storyboard.SetTarget(da, this);
			Storyboard.SetTargetProperty(da, new System.Windows.PropertyPath("Progress"));
			ret.Children.Add(da);
			
			return ret;
		}
		string guid;
		void Register()
		{
		}

		public virtual void HandleProgress(double p)
		{
		}
		/// <summary>
		/// On Begin, the target is set to From at once, before the first tick. A null From converts
		/// to 0. Any exception from the conversion or from HandleProgress is swallowed. End does
		/// nothing here; the final look comes from the last Progress change.
		/// </summary>
		public override void SetStatus(AnimationStatus status)
		{
			try
			{
				if(status == AnimationStatus.Begin)
				{
					double f = Convert.ToDouble(From);
					HandleProgress(f);
				}
			}
			catch(Exception)
			{}
		}

		public override string ToString()
		{
			if(TargetObject != null)
			{
				return "Animator '" + GetType().Name + " Target='" + TargetObject.ToString() + "', Property='" + ProgressProperty.ToString() +"'";
			}
			else
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// The default is 0.0. The callback runs for every value the storyboard writes.
		/// </summary>
		public static readonly DependencyProperty ProgressProperty =
			DependencyProperty.Register("Progress", typeof(double), typeof(ProgressAnimator),
			new PropertyMetadata(0.0, new PropertyChangedCallback(OnProgressChanged)));
		public double Progress
		{
			get { return (double) GetValue(ProgressProperty); }
			set { SetValue(ProgressProperty, value); }
		}
		/// <summary>
		/// Forwards each new Progress value to the subclass's HandleProgress.
		/// </summary>
		static void OnProgressChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			ProgressAnimator animator = (ProgressAnimator) o;
			if(e.NewValue != null)
			{
				animator.HandleProgress((double)e.NewValue);
			}
		}

		internal override void Dump(int depth)
		{	string s = ""; 
			for(int i = 0; i < depth; i++) s += "  "; 
			base.Dump(depth);
			string tf = From == null ? "" : "From: " + From.ToString() + " ";
			string tft = tf + (To == null ? "" : "To: " + To.ToString() + " ");
			if(tft == ""){ tft = "From, To undefined";};
		}
	}

	/// <summary>
	/// Reveals the target by setting its Clip to a shape that grows with progress. VerticalGrow is
	/// the default.
	/// </summary>
	public class ClipAnimator : ProgressAnimator
	{
		public enum Kind
		{
			HorizontalGrow, 
			HorizontalGrowBackwards, 
			HorizontalGrowFromCentre, 
			VerticalGrow,
			VerticalGrowDownwards,
			VerticalGrowFromCentre, 
			RadialGrow,
			EllipticGrow
		}

		// uses the size of the target object for the size and centre of the animation
		// by clipping the target control

		public ClipAnimator()
		{
			ClipKind = Kind.VerticalGrow;
		}
		public Kind ClipKind { get; set; }	
		/// <summary>
		/// Size replaces the element's actual size when it is set. Center is used only by
		/// EllipticGrow, because RadialGrow always uses the middle of the padded size.
		/// </summary>
		public Size? Size { get; set;}
		public Point? Center { get; set;}
		/// <summary>
		/// Above 0.99 the clip is removed entirely. An unusable width or height leaves the current
		/// clip as it is.
		/// </summary>
		public override void HandleProgress(double p)
		{
			FrameworkElement elt = TargetObject as FrameworkElement;
			if(elt == null)
			{
				return;
			}
			/* firstly, if the animation is complete, set the clip to null so we don't hamper rendering */
			if(p > 0.99)
			{
				elt.Clip = null;
				return;
			}
			double eltWidth, eltHeight; 
			if(Size.HasValue)
			{
				eltWidth = Size.Value.Width;
				eltHeight = Size.Value.Height;
			}
			else
			{
				eltWidth = elt.ActualWidth;
				eltHeight = elt.ActualHeight;
			}
			if(double.IsNaN(eltWidth) || double.IsInfinity(eltWidth) || eltWidth <= 0)
				return;
			if(double.IsNaN(eltHeight) || double.IsInfinity(eltHeight) || eltHeight <= 0)
				return;

			// Example: a 100x50 element is treated as 120x70 with its origin at (-10,-10).
			// HorizontalGrow at p=0.5 then gives Rect(-10,-10,60,70), which covers x from -10 to
			// 50.
			double minClipSize = 10;

			eltWidth += 2 * minClipSize;
			eltHeight += 2 * minClipSize;
			double left = - minClipSize;
			double top = - minClipSize;

			// The default centre is half of the padded size, which is (60,35) in the example.
			Point c = Center.HasValue ? Center.Value : new Point(eltWidth * 0.5, eltHeight * 0.5);
			if(ClipKind == Kind.EllipticGrow)
			{
				EllipseGeometry eg = new EllipseGeometry();
				eg.Center = c;
				eg.RadiusX = eltWidth / 2 * p;
				eg.RadiusY = eltHeight / 2 * p;
				elt.Clip = eg; 
			}
			else if(ClipKind == Kind.RadialGrow)
			{
				EllipseGeometry eg = new EllipseGeometry();
				eg.Center = new Point(eltWidth / 2, eltHeight / 2);
				// This makes a circle whose radius is half the larger padded side. For 120x70 at
				// p=0.5 the radius is 30.
				eg.RadiusX = Math.Max(eltWidth, eltHeight) / 2 * p;
				eg.RadiusY = eg.RadiusX; 
				elt.Clip = eg; 
			}
			else
			{
				RectangleGeometry crg = new RectangleGeometry();
				switch(ClipKind)
				{
					case Kind.HorizontalGrow:
						crg.Rect = new Rect(left, top, eltWidth * p, eltHeight);
						break;
					case Kind.HorizontalGrowBackwards:
						crg.Rect = new Rect( eltWidth * (1 - p), top, eltWidth * p, eltHeight);
						break;
					case Kind.HorizontalGrowFromCentre:
						crg.Rect = new Rect( eltWidth / 2 * (1 - p), top, eltWidth * p, eltHeight);
						break;
					case Kind.VerticalGrow:
						crg.Rect = new Rect(left, eltHeight * (1 - p), eltWidth, eltHeight * p);
						break;
					case Kind.VerticalGrowDownwards:
						crg.Rect = new Rect(left, top, eltWidth, eltHeight * p);
						break;
					case Kind.VerticalGrowFromCentre:
						crg.Rect = new Rect(left, eltHeight / 2 * (1 - p), eltWidth, eltHeight * p);
						break;
				}
				elt.Clip = crg; 
			}
		}
	}
	public class RadialSwipeAnimator : ProgressAnimator
	{
		/// <summary>
		/// Angles are in degrees, and 90 to 450 is one full turn. GetPoint negates the angle, so
		/// with screen y pointing down, 90 is straight above Center and the sweep runs
		/// counter-clockwise on screen.
		/// </summary>
		public RadialSwipeAnimator()
		{
			StartingAngle = 90;
			EndingAngle = 90 + 360;
		}
		public double StartingAngle{ get; set;}
		public double EndingAngle{ get; set;}
		/// <summary>
		/// Both are in the target's own coordinates and default to (0,0) and 0, so callers must set
		/// them.
		/// </summary>
		public Point Center{ get; set;}
		public double Radius { get; set;}
	
		FrameworkElement targetObject;
		PathGeometry clip;
		/// <summary>
		/// Begin installs a fresh PathGeometry as the clip, and HandleProgress rebuilds its figure
		/// in place. A target that is not a FrameworkElement returns early, so the base class never
		/// applies From.
		/// </summary>
		public override void SetStatus(AnimationStatus status)
		{
			if(status == AnimationStatus.Begin)
			{
				targetObject = TargetObject as FrameworkElement;
				if(targetObject == null)
				{
					return;
				}
				clip = new PathGeometry();
				targetObject.Clip = clip;
			}
			base.SetStatus(status);
		}
		Point GetPoint(double progress)
		{
			double angleRadians = -(StartingAngle * ( 1 - progress) + EndingAngle * progress) * Math.PI / 180;
			Point pt = new Point();
			pt.X = Center.X + Radius * Math.Cos(angleRadians);
			pt.Y = Center.Y + Radius *  Math.Sin(angleRadians);
			return pt;
		}
		
	
		public override void HandleProgress(double p)
		{
			if(targetObject == null)
			{
				return;
			}
			/* firstly, if the animation is complete, set the clip to null so we don't hamper rendering */
			if(p > 0.99)
			{
				targetObject.Clip = null;
				return;
			}
			clip.Figures.Clear();
			PathFigure figure = new PathFigure();
			clip.Figures.Add(figure);
			figure.StartPoint = Center;
			// The arc is approximated by floor(p*100) chords. At p=0.25 there are 25 segments with
			// a step of 0.01, running from GetPoint(0) to GetPoint(0.25), which is a quarter turn;
			// the fill closes back to Center. Below p=0.01 there are no segments, so the clip
			// shows nothing.
			int nSegments = (int) Math.Floor(p * 100);
			if(nSegments > 0)
			{
				double step = p / nSegments;
				double pp = 0;
				figure.Segments.Add(new LineSegment(){ Point = GetPoint(0)});
				for(int i = 0; i < nSegments; i++)
				{
					pp += step;
					figure.Segments.Add(new LineSegment(){ Point = GetPoint(pp)});
				}
			}
		}

	}
	/// <summary>
	/// Scales and shifts the target through RenderTransform so that OrigRect is mapped onto a
	/// rectangle interpolated from FromRect to ToRect.
	/// </summary>
	public class StretchAnimator : ProgressAnimator
	{
		public enum Kind
		{
			HorizontalGrow, 
			HorizontalGrowBackwards, 
			HorizontalGrowFromCentre, 
			VerticalGrow,
			VerticalGrowDownwards,
			VerticalGrowFromCentre, 
			ScalingGrow
		}
		public StretchAnimator()
		{
			StretchKind = Kind.HorizontalGrowFromCentre;
		}
		/// <summary>
		/// Whatever SetStatus fills in stays set, so later runs reuse the same rectangles.
		/// </summary>
		public Rect? OrigRect { get; set; }
		public Rect? FromRect { get; set; }
		public Rect? ToRect { get; set; }
		public Kind StretchKind { get; set;}

		/// <summary>
		/// A width or height of 0 becomes 1 so that HandleProgress never divides by zero; a NaN or
		/// negative size throws. Begin picks a default FromRect for the kind, makes ToRect the full
		/// rect and applies p=0. End snaps to p=1.
		/// </summary>
		public override void SetStatus(AnimationStatus status)
		{
			FrameworkElement elt = TargetObject as FrameworkElement;
			if(elt == null)
			{
				return;
			}
			if(OrigRect == null)
			{
				Size size;
				size = MeaningFulSize(elt);
				if(size.Width == 0) size = new Size(1, size.Height);
				if(size.Height == 0) size = new Size(size.Width, 1);
				if(IsValidSize(size))
				{
					OrigRect = new Rect(0, 0, size.Width, size.Height);
				}
				else
				{
					throw new Exception("Size not set on StretchAnimator for an object type '" + TargetObject.GetType().Name + "'.");
				}
			}
			double width = OrigRect.Value.Width;
			double height = OrigRect.Value.Height;
		
			if(status == AnimationStatus.Begin)
			{
				if(FromRect == null)
				{
					switch(StretchKind)
					{
						case Kind.HorizontalGrow:	
							FromRect  = new Rect(0, 0, 0, height);
							break;
						case Kind.HorizontalGrowBackwards:  
							FromRect  = new Rect(width, 0, 0, height);
							break;
						case Kind.HorizontalGrowFromCentre: 
							FromRect  = new Rect(width / 2, 0, 0, height);
							break;
						case Kind.VerticalGrow:	
							FromRect  = new Rect(0, height, width, 0);
							break;
						case Kind.VerticalGrowDownwards:	
							FromRect  = new Rect(0, 0, width, 0);
							break;
						case Kind.VerticalGrowFromCentre: 
							FromRect  = new Rect(0, height / 2, width, 0);
							break;
						case Kind.ScalingGrow:	
							FromRect  = new Rect(width / 2, height / 2, 0, 0);
							break;
						default:
							FromRect  = new Rect(width/2, height /2 , 0, 0);
							break;
						}				
				}
				if(!ToRect.HasValue)
				{
					ToRect = new Rect(0, 0, width, height);
				}
				HandleProgress(0);
			}
			else
			{
				HandleProgress(1);
			}				
		}
		/// <summary>
		/// Example: OrigRect is (0,0,200,100) and HorizontalGrowFromCentre starts from
		/// (100,0,0,100). At p=0.5 this gives left 50 and width 100, so sx=0.5 and sy=1 with an
		/// offset of (50,0), and the element is drawn half-width and centred.
		/// </summary>
		public override void HandleProgress(double p)
		{
			FrameworkElement elt = TargetObject as FrameworkElement;
			if(elt == null)
			{
				return;
			}
			double left = p * ToRect.Value.Left + (1 - p) * FromRect.Value.Left;
			double top = p * ToRect.Value.Top + (1 - p) * FromRect.Value.Top;
			double width = p * ToRect.Value.Width + (1 - p) * FromRect.Value.Width;
			double height = p * ToRect.Value.Height + (1 - p) * FromRect.Value.Height;
			
			double sx = width / OrigRect.Value.Width;
			double sy = height/ OrigRect.Value.Height;
			MatrixTransform mt = new MatrixTransform();
			// The scaled OrigRect origin is subtracted so that OrigRect's top-left corner lands
			// exactly on the interpolated left and top.
			Matrix m = new Matrix(sx, 0, 0, sy, left - sx * OrigRect.Value.Left, top - sy * OrigRect.Value.Top);
			mt.Matrix = m;
			elt.RenderTransform = mt;
		}
		public static bool IsValidActualSize(FrameworkElement e)
		{
			return IsValidSize(e.ActualWidth, e.ActualHeight);
		}
		/// <summary>
		/// Accepts any width and height that are not NaN and are greater than zero.
		/// </summary>
		public static bool IsValidSize(Size size)
		{
			return	!double.IsNaN(size.Width) && !double.IsNaN(size.Height) && 
					size.Width > 0 && size.Height > 0;
		}
		public static bool IsValidSize(double w, double h)
		{
			return	!double.IsNaN(w) && !double.IsNaN(h) && 
					w > 0 && h > 0 ;
		}
		public static Size MeaningFulSize(FrameworkElement e)
		{
			// for templated controls, e.ActualWidth can be zero, but we want to 
			// get a reasonable width/height from somewhere 
			// Most popups don't have a width and height set so we need to use the Desired size if we can't get anything else
			// BUT the width and height might NaN until rendered, so do this around the point we want to know the width and height, not 
			// the point at which the oldrect should be established

			// Given the figures for ActualWidth and Actual height, Width and Height, or the 
			// Desired size, choose the first usable value.
			
			Size desired = e.DesiredSize;;
			// DesiredSize is the last fallback and may be 0, which SetStatus then replaces with 1.
			double w = ChooseFrom(e.ActualWidth, e.Width, desired.Width);
			double h = ChooseFrom(e.ActualHeight, e.Height, desired.Height);
			return new Size(w, h);
			
		}
		
		/// <summary>
		/// Returns the first of the first two values that is finite and positive; otherwise it
		/// returns the third unchecked.
		/// </summary>
		static double ChooseFrom(double v0, double v1, double v2)
		{
			if(!double.IsNaN(v0) && !double.IsInfinity(v0) && v0 > 0) return v0;
			if(!double.IsNaN(v1) && !double.IsInfinity(v1) && v1 > 0) return v1;
			return v2;
		}
	}
}
