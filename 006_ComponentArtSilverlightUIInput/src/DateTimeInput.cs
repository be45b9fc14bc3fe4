/*
 * A templated Silverlight input control whose look comes from a default style keyed on its own
 * type. Its attributes name the layout parts and the focus and watermark visual states a template
 * is expected to supply. Assigning the Theme property swaps the control's Style for one that
 * Theming resolves for this type. Dispose and the interface member have empty bodies.
 */
namespace ComponentArt.Silverlight.UI.Input {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    /// <summary>
    /// The part and state names come from the constants below, so renaming one means keeping the
    /// attribute and the template in step.
    /// </summary>
    [TemplatePart(Name = Part_LayoutRoot, Type = typeof(Grid))]
	[TemplatePart(Name = Part_RootBorder, Type = typeof(Border))]
	[TemplateVisualState(GroupName = GroupFocusStates, Name = StateControlFocused)]
	[TemplateVisualState(GroupName = GroupFocusStates, Name = StateControlUnfocused)]
	[TemplateVisualState(GroupName = GroupWatermarkStates, Name = StateControlWatermarked)]
	[TemplateVisualState(GroupName = GroupWatermarkStates, Name = StateControlActive)]
	public class DateTimeInput : Control, INotifyPropertyChanged, IControl, IDisposable {
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void OnPropertyChanged(string propertyName) {
			// With no subscribers the event is null and nothing is raised.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		const string Part_LayoutRoot = "LayoutRoot";
		const string Part_RootBorder = "RootBorder";
		const string GroupFocusStates = "FocusStates";
		const string StateControlFocused = "ControlFocused";
		const string StateControlUnfocused = "ControlUnfocused";
		const string GroupWatermarkStates = "WatermarkStates";
		const string StateControlWatermarked = "ControlWatermarked";
		const string StateControlActive = "ControlActive";

        #region Constructors (1) 

        public DateTimeInput()
            : base() {
            // This makes the runtime find the default template in theme resources under
            // DateTimeInput.
            DefaultStyleKey = typeof(DateTimeInput);
		}

		#endregion Constructors 

 
        #region Public Methods (2) 

        public void Dispose() { }

        void IControl.TreatAsUnlicensed() { }

        #endregion Public Methods 

        public Theme Theme {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
        /// <summary>
        /// There is no default value, so Theme starts null and the callback runs only when the
        /// value changes.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(Theme), typeof(DateTimeInput), new PropertyMetadata(OnThemePropertyChanged));

        static void OnThemePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            DateTimeInput c = dpObj as DateTimeInput;
            if (c != null) {
                // Clearing the Theme passes a null NewValue, which leaves the current Style in
                // place.
                Theme newTheme = (Theme)change.NewValue;
                // A theme with a null Source leaves the Style unchanged. The cast throws if
                // GetResource returns a non-Style object.
                if (newTheme != null && newTheme.Source != null)
                    c.Style = (Style)Theming.GetResource(newTheme, typeof(DateTimeInput));
            }
        }
    }
}
