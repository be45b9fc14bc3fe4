/*
 * Progress animators that move or fade an element (part 008's forms of part 009's Bouncing,
 * Dropping and FadeIn animators). Bouncing and Dropping move the target on a Canvas from
 * StartPoint to EndPoint (by default its current position); on Begin the element waits hidden at
 * the start until the first tick, and any other status snaps it to the end. FadeIn runs the
 * opacity from 0 to 1 and restores the saved opacity on any status but Begin.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Utils
{
	/// <summary>
	/// When moving downward, the vertical path bounces with decaying height and settles on the end.
	/// </summary>
	public class BouncingAnimator : ProgressAnimator
	{
		/// <summary>
		/// A fixed seed gives the same sequence of phases on every run.
		/// </summary>
		private static Random Rnd = new Random(13);
		private double rnd = Rnd.NextDouble();

		private Point P1;
		private Point P2;

		public Point? StartPoint { get; set; }
		public Point? EndPoint { get; set; }

		public override void SetStatus(AnimationStatus status)
		{
			FrameworkElement fe = TargetObject as FrameworkElement;
			if (fe == null) return;

			if (status == AnimationStatus.Begin)
			{
				Point current = new Point((double)fe.GetValue(Canvas.LeftProperty), (double)fe.GetValue(Canvas.TopProperty));
				P1 = StartPoint ?? current;
				P2 = EndPoint ?? current;
				HandleProgress(0);
				fe.Visibility = Visibility.Collapsed;
			}
			else
			{
				fe.SetValue(Canvas.LeftProperty, P2.X);
				fe.SetValue(Canvas.TopProperty, P2.Y);
			}

			base.SetStatus(status);
		}

		public override void HandleProgress(double p)
		{
			FrameworkElement fe = TargetObject as FrameworkElement;
			if (fe == null) return;

			fe.Visibility = Visibility.Visible;
			double left = p * P2.X + (1 - p) * P1.X;
			double top;
			if (P2.Y > P1.Y)
			{
				double top2 = Math.Max(0, (1 - p) * (1 - p));
				top2 *= Math.Cos((6 * p + rnd) * Math.PI);
				top = P2.Y + (P1.Y - P2.Y) * Math.Abs(top2);
			}
			else
			{
				top = p * P2.Y + (1 - p) * P1.Y;
			}
			fe.SetValue(Canvas.LeftProperty, left);
			fe.SetValue(Canvas.TopProperty, top);
		}
	}

	/// <summary>
	/// Moves along the line from start to end, bouncing back toward the start with decaying height.
	/// </summary>
	public class DroppingAnimator : ProgressAnimator
	{
		private static Random Rnd = new Random(13);
		private double rnd = Rnd.NextDouble();

		private Point P1;
		private Point P2;

		public Point? StartPoint { get; set; }
		public Point? EndPoint { get; set; }

		public override void SetStatus(AnimationStatus status)
		{
			FrameworkElement fe = TargetObject as FrameworkElement;
			if (fe == null) return;

			if (status == AnimationStatus.Begin)
			{
				Point current = new Point((double)fe.GetValue(Canvas.LeftProperty), (double)fe.GetValue(Canvas.TopProperty));
				P1 = StartPoint ?? current;
				P2 = EndPoint ?? current;
				HandleProgress(0);
				fe.Visibility = Visibility.Collapsed;
			}
			else
			{
				fe.SetValue(Canvas.LeftProperty, P2.X);
				fe.SetValue(Canvas.TopProperty, P2.Y);
			}

			base.SetStatus(status);
		}

		public override void HandleProgress(double p)
		{
			FrameworkElement fe = TargetObject as FrameworkElement;
			if (fe == null) return;

			fe.Visibility = Visibility.Visible;
			double top1 = Math.Max(0, (1 - p) * (1 - p));
			top1 = Math.Abs(top1 * Math.Cos((6 * p + rnd) * Math.PI));
			fe.SetValue(Canvas.LeftProperty, top1 * P1.X + (1 - top1) * P2.X);
			fe.SetValue(Canvas.TopProperty, top1 * P1.Y + (1 - top1) * P2.Y);
		}
	}

	public class FadeInAnimator : ProgressAnimator
	{
		private double savedOpacity;

		public override void SetStatus(AnimationStatus status)
		{
			FrameworkElement fe = TargetObject as FrameworkElement;
			if (fe == null) return;

			if (status == AnimationStatus.Begin)
			{
				savedOpacity = fe.Opacity;
				fe.Opacity = 0;
			}
			else
			{
				fe.Opacity = savedOpacity;
			}

			base.SetStatus(status);
		}

		public override void HandleProgress(double p)
		{
			FrameworkElement fe = TargetObject as FrameworkElement;
			if (fe == null) return;

			fe.Opacity = p;
		}
	}
}
