using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Input
{
	/// <summary>
	/// Provides a safe & convenient way for auxiliary classes to retrieve
	/// axis orientation-dependent properties of the host control.
	/// </summary>
	internal class AxisOrientExpress
	{
		/// <summary>
		/// The possibly specialized FrameworkElement that represents this object.
		/// </summary>
		public FrameworkElement HostControl;
		/// <summary>
		/// The axis of which this object is the representative component.
		/// </summary>
		public ISliderAxis ParentAxis;

		/// <summary>
		/// Returns an AxisOrientExpress object to represent the given axis component
		/// in code that depends on the axis's orientation.
		/// </summary>
		/// <param name="parent">Source axis.</param>
		/// <param name="host">Specialized framework element that represents this 
		/// axis component.</param>
		public AxisOrientExpress(ISliderAxis parent, FrameworkElement host) {
			// Both references are kept without checks. A null host fails on the first size access,
			// and the orientation is read from the parent on each call, so these wrappers follow
			// later orientation changes.
			this.HostControl = host;
			this.ParentAxis = parent;
		}

		/// <summary>
		/// Returns the actual size of the control along the direction
		/// of the axis line.
		/// </summary>
		public Double ActualSize {
			get {
				if (this.ParentAxis.AxisOrientation
					== Orientation.Horizontal) {
					return this.HostControl.ActualWidth;
				}
				else {
					return this.HostControl.ActualHeight;
				}

			}
		}

		/// <summary>
		/// Returns the actual size of the control along the direction
		/// perpendicular to the axis line.
		/// </summary>
		public Double OtherActualSize {
			get {
				if (this.ParentAxis.AxisOrientation
					!= Orientation.Horizontal) {
					return this.HostControl.ActualWidth;
				}
				else {
					return this.HostControl.ActualHeight;
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the control along the direction
		/// of the axis line.
		/// </summary>
		public Double Size {
			// Size and OtherSize read Width or Height, which may be NaN when unset. ActualSize and
			// OtherActualSize return the rendered dimensions.
			get {
				if (this.ParentAxis.AxisOrientation
					!= Orientation.Horizontal) {
					return this.HostControl.Height;
				}
				else {
					return this.HostControl.Width;
				}
			}
			set {
				if (this.ParentAxis.AxisOrientation
					== Orientation.Horizontal) {
					this.HostControl.Width = value;
				}
				else {
					this.HostControl.Height = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the control along the direction
		/// perpendicular to the axis line.
		/// </summary>
		public Double OtherSize {
			get {
				if (this.ParentAxis.AxisOrientation
					!= Orientation.Horizontal) {
					return this.HostControl.Width;
				}
				else {
					return this.HostControl.Height;
				}
			}
			set {
				if (this.ParentAxis.AxisOrientation
					== Orientation.Horizontal) {
					this.HostControl.Height = value;
				}
				else {
					this.HostControl.Width = value;
				}
			}
		}
	}
}
