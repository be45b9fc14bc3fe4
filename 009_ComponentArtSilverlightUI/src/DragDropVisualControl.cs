using System;
using System.Windows;
using System.Windows.Controls;

using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI
{
	/// <summary>
	/// A control that displays content as it's being dragged by DragDrop.  The DragDropVisualControl
	/// can be handled through the template of DragDrop.  The default template defines a custom visual.
	/// </summary>
	[TemplateVisualState(Name = "Dragging", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "DragStarted", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Drop", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "DragHover", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "CancelDrop", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "DragOverAllowDrop", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "DragOverDisallowDrop", GroupName = "CommonStates")]
	public class DragDropVisualControl : ContentControl, System.IDisposable
	{
		#region Members
		// Private Member Variables
		private ContentPresenter _contentPresenter;
		private Panel _layoutRoot;

		private System.Windows.Media.Animation.Storyboard _dropState;
		private System.Windows.Media.Animation.Storyboard _cancelState;
		private System.Windows.Media.Animation.Storyboard _draggingState;
		private System.Windows.Media.Animation.Storyboard _startDragState;
		private System.Windows.Media.Animation.Storyboard _dragHoverState;
		private System.Windows.Media.Animation.Storyboard _dragOverAllowDropState;
		private System.Windows.Media.Animation.Storyboard _dragOverDisallowDropState;

		private Panel _overlayRoot;
		private FrameworkElement _overlay;

		private System.Collections.Generic.Dictionary<DragDropVisualStates, string>
			_states;
		#endregion

		#region Constructors and Destructors
		/// <summary>Default constructor.</summary>
		public DragDropVisualControl()
		{
			this.DefaultStyleKey = typeof(DragDropVisualControl);
			// Only these four states have names. Any other DragDropVisualStates value throws
			// KeyNotFoundException in SetVSMStateDoubleAnimationValue and doGotoState, which is
			// why GotoState passes only these four on.
			_states = new System.Collections.Generic.Dictionary<DragDropVisualStates, string>();
			_states[DragDropVisualStates.CancelDrop] = "CancelDrop";
			_states[DragDropVisualStates.Dragging] = "Dragging";
			_states[DragDropVisualStates.Drop] = "Drop";
			_states[DragDropVisualStates.DragStarted] = "DragStarted";
		}
		#endregion

		#region Public Properties
		/// <summary>Gets the current visual state.</summary>
		public DragDropVisualStates CurrentState { get; private set; }

		/// <summary>
		/// Gets a reference to the parent DragDrop control hosting this visual.
		/// </summary>
		public DragDrop ParentDragControl { get; internal set; }

		internal Panel LayoutRoot { get { return _layoutRoot; } }

		#endregion

		/// <summary>
		/// Sets a double value in a VSM state animation.
		/// </summary>
		public void SetVSMStateDoubleAnimationValue(DragDropVisualStates state,
			string animationName, double? value)
		{
			System.Windows.Media.Animation.Storyboard sb =
				Utils.Visual.FindStoryboard(_layoutRoot, "CommonStates",
					_states[state]);
			if (sb != null)
			{
				System.Windows.Media.Animation.DoubleAnimation da =
					Utils.Visual.FindAnimationByName(sb, animationName)
						as System.Windows.Media.Animation.DoubleAnimation;
				if (da != null)
				{
					da.To = value;
				}
				else
				{
					System.Windows.Media.Animation.DoubleKeyFrame dkf =
						Utils.Visual.FindDoubleKeyFrame(sb, animationName);
					// A key frame takes a plain double, so a null value throws here, while a
					// DoubleAnimation simply accepts a null To.
					if (dkf != null) dkf.Value = value.Value;
				}
			}
		}

		private void notifyDragDrop(DragDropVisualStates state)
		{
			// With no parent attached, completion notices are dropped.
			if (ParentDragControl != null)
				ParentDragControl.OnAnimationCompleted(state);
		}

		internal FrameworkElement Overlay
		{
			get	{ return _overlay; }
			set
			{
				// Before the template is applied, neither panel exists, so the overlay is only
				// stored; OnApplyTemplate adds it later.
				Panel layout = null;
				// To support non-default template (which may not define an overlay panel).
				if (_overlayRoot != null) layout = _overlayRoot;
				else if (LayoutRoot != null) layout = LayoutRoot;
					
				if (layout != null)
				{
					// If we already have an overlay defined, remove it from the root.
					if (_overlay != null) layout.Children.Remove(_overlay);
					if (value != null) layout.Children.Add(value);
				}
				// Save the new overlay.
				_overlay = value;
			}
		}

		#region Event Handlers
		private void dropState_Completed(object sender, EventArgs e)
		{ notifyDragDrop(DragDropVisualStates.Drop); }
		private void cancelState_Completed(object sender, EventArgs e)
		{ notifyDragDrop(DragDropVisualStates.CancelDrop); }
		private void draggingState_Completed(object sender, EventArgs e)
		{ notifyDragDrop(DragDropVisualStates.Dragging); }
		private void startDragState_Completed(object sender, EventArgs e)
		{ notifyDragDrop(DragDropVisualStates.DragStarted); }
		#endregion
		
		#region State Machine
		/// <summary> Method for transitioning the visualizer to a new state.</summary>
		/// <param name="state">The new DragDrop state.</param>
		/// <param name="useTransitions">
		/// Setting to true indicates to use transition, otherwise no transition will
		/// be used.
		/// </param>
		/// <returns>True if success, otherwise false.</returns>
		public bool GotoState(DragDropVisualStates state, bool useTransitions)
		{
			bool handled = false;

			// Save the current state.
			this.CurrentState = state;
			switch (state)
			{
			case DragDropVisualStates.Drop:
			case DragDropVisualStates.DragStarted:
			case DragDropVisualStates.CancelDrop:
			case DragDropVisualStates.Dragging:
				// Go to the applied state, if possible
				handled = doGotoState(state, useTransitions);
				break;
			}
			return handled;
		}

		private bool doGotoState(DragDropVisualStates state, bool useTransitions)
		{
			bool handled = false;
			// Go to the applied state, if possible
			handled = VisualStateManager.GoToState(this, _states[state],
				useTransitions);

			// If the state transition is not handled by the template, it's because the
			// storyboard cannot be found or the state does not exist.  Instead of failing,
			// notify the DragDrop that the animation has been completed.
			if (!handled ||
				Utils.Visual.FindStoryboard(_layoutRoot, "CommonStates", _states[state]) == null)
				notifyDragDrop(state);
			return handled;
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Disposes of the instance variables.
		/// </summary>
		public void Dispose()
		{
			// Only the Completed handlers are detached, so later storyboard completions no longer
			// reach the parent.
			if (_dropState != null)
				_dropState.Completed -= dropState_Completed;
			if (_cancelState != null)
				_cancelState.Completed -= cancelState_Completed;
			if (_draggingState != null)
				_draggingState.Completed -= draggingState_Completed;
			if (_startDragState != null)
				_startDragState.Completed -= startDragState_Completed;
		}
		#endregion

		#region Template
		/// <summary>When overridden in a derived class, is invoked whenever application code
		/// or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
		/// In simplest terms, this means the method is called just before a UI element
		/// displays in an application.</summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_contentPresenter = (ContentPresenter)GetTemplateChild("DragDropContentPresenter");
			if (_contentPresenter == null)
				throw new Utils.MissingTemplateException("DragDrop.DragDropContentPresenter");

			_layoutRoot = (Panel)GetTemplateChild("LayoutRoot");
			// The overlay panel is optional; when it is absent, the Overlay setter falls back to
			// LayoutRoot.
			_overlayRoot = (Panel)GetTemplateChild("OverlayPanel");
			if (_layoutRoot == null)
				throw new Utils.MissingTemplateException("DragDrop.LayoutRoot");

			// Each Completed hook reports its own state, so the parent learns which animation
			// ended.
			_dropState = Utils.Visual.FindStoryboard(
				_layoutRoot, "CommonStates", _states[DragDropVisualStates.Drop]);
			if (_dropState != null)
				_dropState.Completed += new EventHandler(dropState_Completed);

			_cancelState = Utils.Visual.FindStoryboard(
				_layoutRoot, "CommonStates", _states[DragDropVisualStates.CancelDrop]);
			if (_cancelState != null)
				_cancelState.Completed += new EventHandler(cancelState_Completed);

			_draggingState = Utils.Visual.FindStoryboard(
				_layoutRoot, "CommonStates", _states[DragDropVisualStates.Dragging]);
			if (_draggingState != null)
				_draggingState.Completed += new EventHandler(draggingState_Completed);

			_startDragState = Utils.Visual.FindStoryboard(
				_layoutRoot, "CommonStates", _states[DragDropVisualStates.DragStarted]);
			if (_startDragState != null)
				_startDragState.Completed += new EventHandler(startDragState_Completed);

			// Re-running the setter with the same overlay adds an overlay that was assigned before
			// the template existed, or from an older template, to the panel of the current
			// template.
			if (Overlay != null) Overlay = Overlay;
		}
		#endregion
	}
}
