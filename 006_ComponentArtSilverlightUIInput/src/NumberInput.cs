#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using ComponentArt.Silverlight.UI.Layout;
using ComponentArt.Silverlight.UI;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using ComponentArt.Silverlight.UI.Utils;

#endregion Using Directives

namespace ComponentArt.Silverlight.UI.Input
{
	/// <summary>
	/// A numeric entry box that keeps Value within MinimumValue and MaximumValue and shows it as
	/// text formatted for Culture. Typed text is parsed back into Value on Enter, on paste, and
	/// before each step.
	/// </summary>
	[TemplatePart(Name = "LayoutRoot", Type = typeof(Grid))]
	[TemplatePart(Name = "RootBorder", Type = typeof(Border))]
	[TemplatePart(Name = "RepeatUp", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "RepeatDown", Type = typeof(RepeatButton))]

	[TemplateVisualState(GroupName = "FocusStates", Name = "ControlFocused")]
	[TemplateVisualState(GroupName = "FocusStates", Name = "ControlUnfocused")]

	[TemplateVisualState(GroupName = "WatermarkStates", Name = "ControlWatermarked")]
	[TemplateVisualState(GroupName = "WatermarkStates", Name = "ControlActive")]

	public class NumberInput : Control, INotifyPropertyChanged, IControl, IDisposable
	{
		private const string Part_LayoutRoot = "LayoutRoot";
		private const string Part_RootBorder = "RootBorder";
		private const string Part_FilterTextBox = "FilterTextBox";
		private const string Part_WatermarkTextBox = "WatermarkTextBox";
		private const string Part_RepeatUp = "RepeatUp";
		private const string Part_RepeatDown = "RepeatDown";

		private const string GroupFocusStates = "FocusStates";
		private const string StateControlFocused = "ControlFocused";
		private const string StateControlUnfocused = "ControlUnfocused";

		private const string GroupWatermarkStates = "WatermarkStates";
		private const string StateControlWatermarked = "ControlWatermarked";
		private const string StateControlActive = "ControlActive";

		private Grid _layoutRoot;
		private Border _rootBorder;
		private InputTextBox _filterTextBox;
		private InputTextBox _watermarkTextBox;

		private RepeatButton _repeatUp;
		private RepeatButton _repeatDown;

		private bool _isComplete;
		private bool _isFocused;
		private bool _isWatermarked;
		private bool _initialized;
		private int _caretIndex;
		private bool _valueHasChanged;


		// for INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName) // propertyName from the calling code
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		// routed events
		public event RoutedEventHandler Initialized;
		internal void RaiseEvent(RoutedEventHandler handler, RoutedEventArgs args)
		{
			if (handler != null) handler(this, args);
		}


		public event RoutedPropertyChangedEventHandler<double> ValueChanged;
		private void RaiseValueChanged(double oldValue, double newValue)
		{
			if (ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
		}

		public NumberInput()
		{
			// Set the style key to the entire class
			this.DefaultStyleKey = typeof(NumberInput);

			// The watermark state starts as shown. No template parts exist yet.
			this._isComplete = this._isFocused = false;
			this._isWatermarked = true;
			this.IsTabStop = false;

			// Assigning Culture here runs OnCulturePropertyChanged, which sets NumberFormat and
			// DecimalDigits before any template is applied.
			this.Culture = Thread.CurrentThread.CurrentCulture;
		}

		public void Dispose()
		{
			// If the template was never applied, _filterTextBox is null and the unsubscribes
			// throw. The catch keeps Dispose from failing, but handlers listed after the failing
			// line stay attached.
			try
			{
				this.MouseEnter -= Self_MouseEnter;
				this.MouseLeave -= Self_MouseLeave;
				this.MouseLeftButtonDown -= Self_MouseDown;
				this.MouseLeftButtonUp -= Self_MouseUp;
				MouseRootClick.Instance.RootClick -= Root_LeftButtonDown;
				this._filterTextBox.GotFocus -= FilterTextBox_GotFocus;
				this._filterTextBox.LostFocus -= FilterTextBox_LostFocus;
				this._filterTextBox.InputTextBoxKeyPress -= FilterTextBox_InputTextBoxKeyPress;
				this.GotFocus -= Self_GotFocus;
				this.LostFocus -= Self_LostFocus;
				this._filterTextBox.TextChanged -= FilterTextBox_TextChanged;
			}
			catch 
			{

			}
		}


		/// <summary>
		/// Identifies the Theme dependency property.
		/// </summary>
		public static readonly DependencyProperty ThemeProperty =
			DependencyProperty.Register(
				"Theme",
				typeof(Theme),
				typeof(NumberInput),
				new PropertyMetadata(OnThemePropertyChanged));

		/// <summary>
		/// Gets or sets the Theme property.
		/// </summary>
		public Theme Theme
		{
			get { return (Theme)GetValue(ThemeProperty); }
			set { SetValue(ThemeProperty, value); }
		}

		/// <summary>
		/// Handles changes to the Theme property.
		/// </summary>
		/// <param name="dpObj">The control on which the Theme property was changed.</param>
		/// <param name="change">Event data that contains information about the theme.</param>
		private static void OnThemePropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				Theme thm = (Theme)change.NewValue;
				// The Style is replaced only for a theme with a Source. Otherwise the current
				// Style stays in place.
				if (thm != null && thm.Source != null)
				{
					ctrl.Style = (Style)Theming.GetResource(thm, typeof(NumberInput));
				}
			}
		}


		void IControl.TreatAsUnlicensed()
		{
			Licensing.ShowWarning(this._layoutRoot);
		}

		private void Self_MouseDown(object sender, MouseButtonEventArgs e)
		{


		}

		private void Self_MouseUp(object sender, MouseButtonEventArgs e)
		{
		}

		private void Self_MouseEnter(object sender, MouseEventArgs e)
		{
			ChangeVisualState(true);
		}

		private void Self_MouseLeave(object sender, MouseEventArgs e)
		{
			ChangeVisualState(true);
		}

		private void Self_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void Self_GotFocus(object sender, RoutedEventArgs e)
		{
		}

		internal virtual void Root_LeftButtonDown(object sender, RootClickEventArgs e)
		{
			if (!e.objectsUnderPoint.Contains(this))
			{
			}
		}

		private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void FilterTextBox_SelectionChanged(object sender, RoutedEventArgs e)
		{

		}

		private void FilterTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			this._isFocused = true;
			InsertEmptyText();
			TransformForText(this._filterTextBox.Text);
		}

		private void FilterTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			this._isFocused = false;
			this._isComplete = true;
			InsertEmptyText();
			ChangeVisualState(true);
		}

		private void FilterTextBox_InputTextBoxKeyPress(object sender, InputTextBoxKeyPressEventArgs abkpea)
		{
			switch(abkpea.KeyPress)
			{
				case Key.Down:
					DecrementValue(this.Increment);
					break;
				case Key.Up:
					IncrementValue(this.Increment);
					break;
				case Key.PageDown:
					DecrementValue(this.LargeIncrement);
					break;
				case Key.PageUp:
					IncrementValue(this.LargeIncrement);
					break;
				// Enter commits the typed text and reformats it.
				case Key.Enter:
					TransformForText(this._filterTextBox.Text);
					break;
				case Key.Back:
				case Key.Delete:
					this._valueHasChanged = true;
					break;
				case Key.Escape:
				break;
				// Any key not handled above marks the text as edited, so the next commit parses
				// it. Escape leaves the flag as it is.
				default:
					this._valueHasChanged = true;
					break;
			}
		}

		private void FilterTextBox_InputTextBoxKeyOperation(object sender, InputTextBoxOperationEventArgs itboea)
		{
			// A paste goes through the same commit path as Enter; the pasted text counts as edited.
			if(itboea.Operation == InputTextBoxOperation.Paste)
			{
				this._valueHasChanged = true;
				TransformForText(this._filterTextBox.Text);
			}
		}

		private void _repeatDown_Click(object sender, RoutedEventArgs e)
		{
			DecrementValue(Increment);
		}

		private void _repeatUp_Click(object sender, RoutedEventArgs e)
		{
			IncrementValue(Increment);
		}

		public void IncrementValue(double value)
		{
			// The first commit parses any typed text into Value, so the step applies to what the
			// user sees. Example: the user types 7 over 5.00 and presses Up with Increment 1,
			// giving 8, not 6.
			TransformForText(this._filterTextBox.Text);
			this.Value += value;
			// The second pass replaces the raw ToString text left by the Value setter with the
			// formatted text.
			TransformForText(this._filterTextBox.Text);
		}

		public void DecrementValue(double value)
		{
			TransformForText(this._filterTextBox.Text);
			this.Value -= value;
			TransformForText(this._filterTextBox.Text);
		}

		internal void ChangeVisualState(bool useTransitions)
		{
			// Template parts are null until OnApplyTemplate completes, so state changes before
			// then are ignored.
			if (!this._initialized) return;
			if (this._isFocused)
				VisualStateManager.GoToState(this, StateControlFocused, true);
			else VisualStateManager.GoToState(this, StateControlUnfocused, true);
			// The watermarked state is entered while the watermark shows text, and the active
			// state otherwise.
			if (this._watermarkTextBox.Text.Length > 0)
				VisualStateManager.GoToState(this, StateControlWatermarked, true);
			else VisualStateManager.GoToState(this, StateControlActive, true);
		}

		private void TransformForText(string inputText)
		{
			// Text is re-read into Value only after a key marked it as edited. Otherwise the text
			// is rebuilt from the current Value.
			if (this._valueHasChanged)
				SetValueFromTextBox();
			FormatString();

			ChangeVisualState(true);
			InsertEmptyText();
		}

		private void SetValueFromTextBox()
		{
			double valuefromtextbox = ConvertToDouble(this._filterTextBox.Text);
			// The "p" format shows Value multiplied by 100, so the parsed number is divided back.
			// Example: the text shows 25 percent, which parses to 25 and stores 0.25.
			if (this.NumberType == NumberInputNumberType.Percent)
				valuefromtextbox /= 100;
			this.Value = Convert.ToDouble(valuefromtextbox);

			this._valueHasChanged = false;
		}

		private double ConvertToDouble(string str)
		{
			// This finds the first number in the text. The first branch is anchored at the start
			// and accepts a number wrapped in parentheses. The second branch accepts an optional
			// minus sign, digits with NumberFormat's group separator and an optional fraction after
			// its decimal separator, as FormatString writes them. Currency symbols, percent signs and
			// spaces around the number are skipped. Example: "$1,234.50" gives "1,234.50" and
			// "(12.5)" gives "(12.5)".
			NumberFormatInfo nfi = this.NumberFormat;
			string grp = "(?:" + Regex.Escape(nfi.NumberGroupSeparator) + ")?";
			string dec = Regex.Escape(nfi.NumberDecimalSeparator);
			string pattern = @"^\((?:\d{1,3}(?:" + grp + @"\d+)*(?:" + dec + @"\d+)?|" + dec + @"\d+)\)|-?(?:\d{1,3}(?:" + grp + @"\d+)*(?:" + dec + @"\d+)?|" + dec + @"\d+)";
			Match m = Regex.Match(str, pattern);

			double value;
			// NumberStyles.Any lets parentheses parse as a negative number and allows group
			// separators, so "(12.5)" becomes -12.5. NumberFormat is used as the provider. Text
			// with no number, or text that fails to parse, yields 0.
			if (m.Success && double.TryParse(m.Groups[0].ToString(), NumberStyles.Any, nfi, out value))
				return value;
			return 0.0d;
		}

		private void InsertEmptyText()
		{
			// The watermark shows EmptyText only when the box is empty and unfocused. In every
			// other case it is cleared, so it never overlaps typed text.
			if (this._filterTextBox.Text.Length == 0 && this._isFocused == false)
			{
				this._watermarkTextBox.Text = this.EmptyText;				
			}
			else
			{
				this._watermarkTextBox.Text = "";
			}
		}

		private string GenerateNumberFormat()
		{
			// This method creates an appropriate format string.
			string format = "{0:";

			// The result is a composite format such as "{0:n}", used by string.Format in
			// FormatString. Unknown enum values fall back to "n".
			switch (this.NumberType)
			{
				case NumberInputNumberType.Number:
					format += "n";
					break;
				case NumberInputNumberType.Percent:
					format += "p";
					break;
				case NumberInputNumberType.Currency:
					format += "c";
					break;
				case NumberInputNumberType.General:
					format += "g";
					break;
				default:
					format += "n";
					break;
			}

			format += "}";

			return format;
		}

		private void FormatString()
		{
			// NumberFormat may be read-only, and setting NumberDecimalDigits on it would throw.
			// The clone is writable and leaves NumberFormat unchanged.
			var format = (NumberFormatInfo)NumberFormat.Clone();


			if (DecimalDigits != format.NumberDecimalDigits)
				format.NumberDecimalDigits = DecimalDigits;
			// FormatString runs from property callbacks before any template exists, including from
			// the constructor's Culture assignment. In that case there is nothing to write to.
			if (this._filterTextBox != null)
				this._filterTextBox.Text = string.Format(format, GenerateNumberFormat(), Value);
		}


		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

		  
			// The casts need the named parts, with FilterTextBox and WatermarkTextBox as
			// InputTextBox. The code that follows dereferences them without null checks.
			this._layoutRoot = (Grid)this.GetTemplateChild(Part_LayoutRoot);
			this._filterTextBox = (InputTextBox)this.GetTemplateChild(Part_FilterTextBox);
			this._filterTextBox.AllowDecimal = true;
			this._filterTextBox.AllowMinusSign = true;
			this._watermarkTextBox = (InputTextBox)this.GetTemplateChild(Part_WatermarkTextBox);
			this._rootBorder = (Border)this.GetTemplateChild(Part_RootBorder);

			this._repeatUp = (RepeatButton)this.GetTemplateChild(Part_RepeatUp);
			this._repeatDown = (RepeatButton)this.GetTemplateChild(Part_RepeatDown);

			if(this.Theme != null)
			{
				this._filterTextBox.Theme = this.Theme;
			}

			// Each handler is removed before it is added, so applying the template again does not
			// attach it twice.
			this.MouseEnter -= Self_MouseEnter;
			this.MouseEnter += Self_MouseEnter;
			this.MouseLeave -= Self_MouseLeave;
			this.MouseLeave += Self_MouseLeave;

			this.MouseLeftButtonDown -= Self_MouseDown;
			this.MouseLeftButtonDown += Self_MouseDown;

			this.MouseLeftButtonUp -= Self_MouseUp;
			this.MouseLeftButtonUp += Self_MouseUp;

			// MouseRootClick is a shared instance. Its handler list keeps this control reachable
			// until Dispose removes Root_LeftButtonDown.
			MouseRootClick.Instance.startListening();
			MouseRootClick.Instance.RootClick -= Root_LeftButtonDown;
			MouseRootClick.Instance.RootClick += Root_LeftButtonDown;

			this._filterTextBox.GotFocus -= FilterTextBox_GotFocus;
			this._filterTextBox.GotFocus += FilterTextBox_GotFocus;

			this._filterTextBox.LostFocus -= FilterTextBox_LostFocus;
			this._filterTextBox.LostFocus += FilterTextBox_LostFocus;

			// The key handler is attached only if the control is not read-only when the template is
			// applied; on a read-only control arrow, page and Enter keys do nothing. Changing
			// IsReadOnly later does not attach or detach it.
			if (!this.IsReadOnly)
			{
				this._filterTextBox.InputTextBoxKeyPress -= FilterTextBox_InputTextBoxKeyPress;
				this._filterTextBox.InputTextBoxKeyPress += FilterTextBox_InputTextBoxKeyPress;
			}

			this.GotFocus -= Self_GotFocus;
			this.GotFocus += Self_GotFocus;

			this.LostFocus -= Self_LostFocus;
			this.LostFocus += Self_LostFocus;

			this._filterTextBox.TextChanged -= FilterTextBox_TextChanged;
			this._filterTextBox.TextChanged += FilterTextBox_TextChanged;

			this._filterTextBox.InputTextBoxKeyOperation += FilterTextBox_InputTextBoxKeyOperation;

			if (this.Foreground != null)
				this._filterTextBox.Foreground = this.Foreground;
			if (this.Background != null)
				this._filterTextBox.Background = this.Background;

			if (this._filterTextBox != null)
				this._filterTextBox.IsReadOnly = this.IsReadOnly;

			FormatString();
			this._filterTextBox.Restrict = InputTextBoxRestrictions.Numeric;
			
			// Delay and Interval are copied once here. Changes made after the template is applied
			// are not passed to the buttons.
			this._repeatDown.Delay = this.Delay;
			this._repeatDown.Interval = this.Interval;
			this._repeatDown.Click += _repeatDown_Click;

			this._repeatUp.Delay = this.Delay;
			this._repeatUp.Interval = this.Interval;
			this._repeatUp.Click += _repeatUp_Click;

			
			// Initial Textblock contents, including watermark
			InsertEmptyText();


			// Initialized is raised before _initialized is set. Handlers that set Value therefore
			// bypass clamping, and their visual state changes are skipped.
			RaiseEvent(Initialized, new RoutedEventArgs());
			this._initialized = true;

			Licensing.VerifyLicense(this);
		}


		/// <summary>
		/// Identifies the Culture dependency property.
		/// </summary>
		public static readonly DependencyProperty CultureProperty =
			DependencyProperty.Register(
				"Culture",
				typeof(CultureInfo),
				typeof(NumberInput),
				new PropertyMetadata(OnCulturePropertyChanged));

		/// <summary>
		/// Gets or sets the Culture property.
		/// </summary>
		public CultureInfo Culture
		{
			get { return (CultureInfo)GetValue(CultureProperty); }
			set { SetValue(CultureProperty, value); }
		}

		/// <summary>
		/// Handles changes to the Culture property.
		/// </summary>
		/// <param name="dpObj">The control on which the Culture property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnCulturePropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("Culture");
				// Only a CultureInfo value is passed on. Null leaves NumberFormat and the
				// displayed text as they were.
				if (change.NewValue is CultureInfo)
					try
					{
						ctrl.NumberFormat = ((CultureInfo)change.NewValue).NumberFormat;
					}
					catch (Exception)
					{

					}
			}
		}


		/// <summary>
		/// Identifies the CultureName dependency property.
		/// </summary>
		public static readonly DependencyProperty CultureNameProperty =
			DependencyProperty.Register(
				"CultureName",
				typeof(string),
				typeof(NumberInput),
				new PropertyMetadata(OnCultureNamePropertyChanged));

		/// <summary>
		/// Gets or sets the CultureName property.
		/// </summary>
		public string CultureName
		{
			get { return (string)GetValue(CultureNameProperty); }
			set { SetValue(CultureNameProperty, value); }
		}

		/// <summary>
		/// Handles changes to the CultureName property.
		/// </summary>
		/// <param name="dpObj">The control on which the CultureName property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnCultureNamePropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("CultureName");
				var value = new CultureInfo("");
				try
				{
					// An unknown or null name throws. The exception is swallowed and Culture keeps
					// its previous value.
					value = new CultureInfo(change.NewValue.ToString());
					ctrl.Culture = value;
				}
				catch (Exception)
				{

				}
			}
		}


		/// <summary>
		/// Identifies the Delay dependency property.
		/// </summary>
		public static readonly DependencyProperty DelayProperty =
			DependencyProperty.Register(
				"Delay",
				typeof(int),
				typeof(NumberInput),
				new PropertyMetadata(100, OnDelayPropertyChanged));

		/// <summary>
		/// Gets or sets the Delay property.
		/// </summary>
		public int Delay
		{
			get { return (int)GetValue(DelayProperty); }
			set { SetValue(DelayProperty, value); }
		}

		/// <summary>
		/// Handles changes to the Delay property.
		/// </summary>
		/// <param name="dpObj">The control on which the Delay property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnDelayPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("Delay");
			}
		}

		/// <summary>
		/// Identifies the DecimalDigits dependency property.
		/// </summary>
		public static readonly DependencyProperty DecimalDigitsProperty =
			DependencyProperty.Register(
				"DecimalDigits",
				typeof(int),
				typeof(NumberInput),
				new PropertyMetadata(OnDecimalDigitsPropertyChanged));


		/// <summary>
		/// Gets or sets the DecimalDigits property.
		/// </summary>
		public int DecimalDigits
		{
			get { return (int)GetValue(DecimalDigitsProperty); }
			set { SetValue(DecimalDigitsProperty, value); }
		}

		/// <summary>
		/// Handles changes to the DecimalDigits property.
		/// </summary>
		/// <param name="dpObj">The control on which the DecimalDigits property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnDecimalDigitsPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				// This only raises the notification. The new digit count shows the next time
				// FormatString runs, for example after a step or a focus change.
				ctrl.OnPropertyChanged("DecimalDigits");
			}
		}

		/// <summary>
		/// Identifies the EmptyText dependency property.
		/// </summary>
		public static readonly DependencyProperty EmptyTextProperty =
			DependencyProperty.Register(
				"EmptyText",
				typeof(string),
				typeof(NumberInput),
				new PropertyMetadata("", OnEmptyTextPropertyChanged));

		/// <summary>
		/// Gets or sets the EmptyText property.
		/// </summary>
		public string EmptyText
		{
			get { return (string)GetValue(EmptyTextProperty); }
			set { SetValue(EmptyTextProperty, value); }
		}

		/// <summary>
		/// Handles changes to the EmptyText property.
		/// </summary>
		/// <param name="dpObj">The control on which the EmptyText property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnEmptyTextPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("EmptyText");
			}
		}


		/// <summary>
		/// Identifies the Id dependency property.
		/// </summary>
		public static readonly DependencyProperty IdProperty =
			DependencyProperty.Register(
				"Id",
				typeof(string),
				typeof(NumberInput),
				new PropertyMetadata(OnIdPropertyChanged));

		/// <summary>
		/// Gets or sets the Id property.
		/// </summary>
		public string Id
		{
			get { return (string)GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		/// <summary>
		/// Handles changes to the Id property.
		/// </summary>
		/// <param name="dpObj">The control on which the Id property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnIdPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("Id");
			}
		}


		/// <summary>
		/// Identifies the Increment dependency property.
		/// </summary>
		public static readonly DependencyProperty IncrementProperty =
			DependencyProperty.Register(
				"Increment",
				typeof(double),
				typeof(NumberInput),
				new PropertyMetadata(1.0d, OnIncrementPropertyChanged));

		/// <summary>
		/// Gets or sets the Increment property.
		/// </summary>
		public double Increment
		{
			get { return (double)GetValue(IncrementProperty); }
			set { SetValue(IncrementProperty, value); }
		}

		/// <summary>
		/// Handles changes to the Increment property.
		/// </summary>
		/// <param name="dpObj">The control on which the Increment property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnIncrementPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("Increment");
			}
		}

		/// <summary>
		/// Identifies the IsReadOnly dependency property.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register(
				"IsReadOnly",
				typeof(bool),
				typeof(NumberInput),
				new PropertyMetadata(OnIsReadOnlyPropertyChanged));

		/// <summary>
		/// Gets or sets the IsReadOnly property.
		/// </summary>
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// Handles changes to the IsReadOnly property.
		/// </summary>
		/// <param name="dpObj">The control on which the IsReadOnly property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnIsReadOnlyPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("IsReadOnly");
			}
		}


		/// <summary>
		/// Identifies the Interval dependency property.
		/// </summary>
		public static readonly DependencyProperty IntervalProperty =
			DependencyProperty.Register(
				"Interval",
				typeof(int),
				typeof(NumberInput),
				new PropertyMetadata(50, OnIntervalPropertyChanged));

		/// <summary>
		/// Gets or sets the Interval property.
		/// </summary>
		public int Interval
		{
			get { return (int)GetValue(IntervalProperty); }
			set { SetValue(IntervalProperty, value); }
		}

		/// <summary>
		/// Handles changes to the Interval property.
		/// </summary>
		/// <param name="dpObj">The control on which the Interval property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnIntervalPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("Interval");
			}
		}


		/// <summary>
		/// Identifies the LargeIncrement dependency property.
		/// </summary>
		public static readonly DependencyProperty LargeIncrementProperty =
			DependencyProperty.Register(
				"LargeIncrement",
				typeof(double),
				typeof(NumberInput),
				new PropertyMetadata(3.0, OnLargeIncrementPropertyChanged));

		/// <summary>
		/// Gets or sets the LargeIncrement property.
		/// </summary>
		public double LargeIncrement
		{
			get { return (double)GetValue(LargeIncrementProperty); }
			set { SetValue(LargeIncrementProperty, value); }
		}

		/// <summary>
		/// Handles changes to the LargeIncrement property.
		/// </summary>
		/// <param name="dpObj">The control on which the LargeIncrement property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnLargeIncrementPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("LargeIncrement");
			}
		}

		/// <summary>
		/// Identifies the MaximumValue dependency property.
		/// </summary>
		public static readonly DependencyProperty MaximumValueProperty =
			DependencyProperty.Register(
				"MaximumValue",
				typeof(double),
				typeof(NumberInput),
				new PropertyMetadata(double.MaxValue, OnMaximumValuePropertyChanged));

		/// <summary>
		/// Gets or sets the MaximumValue property.
		/// </summary>
		public double MaximumValue
		{
			get { return (double)GetValue(MaximumValueProperty); }
			set { SetValue(MaximumValueProperty, value); }
		}

		/// <summary>
		/// Handles changes to the MaximumValue property.
		/// </summary>
		/// <param name="dpObj">The control on which the MaximumValue property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnMaximumValuePropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("MaximumValue");
			}
		}

		/// <summary>
		/// Identifies the MinimumValue dependency property.
		/// </summary>
		public static readonly DependencyProperty MinimumValueProperty =
			DependencyProperty.Register(
				"MinimumValue",
				typeof(double),
				typeof(NumberInput),
				new PropertyMetadata(double.MinValue, OnMinimumValuePropertyChanged));

		/// <summary>
		/// Gets or sets the MinimumValue property.
		/// </summary>
		public double MinimumValue
		{
			get { return (double)GetValue(MinimumValueProperty); }
			set { SetValue(MinimumValueProperty, value); }
		}

		/// <summary>
		/// Handles changes to the MinimumValue property.
		/// </summary>
		/// <param name="dpObj">The control on which the MinimumValue property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnMinimumValuePropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("MinimumValue");
			}
		}

		/// <summary>
		/// Identifies the NumberFormat dependency property.
		/// </summary>
		public static readonly DependencyProperty NumberFormatProperty =
			DependencyProperty.Register(
				"NumberFormat",
				typeof(NumberFormatInfo),
				typeof(NumberInput),
				new PropertyMetadata(OnNumberFormatPropertyChanged));

		/// <summary>
		/// Gets or sets the NumberFormat property.
		/// </summary>
		public NumberFormatInfo NumberFormat
		{
			get { return (NumberFormatInfo)GetValue(NumberFormatProperty); }
			set { SetValue(NumberFormatProperty, value); }
		}

		/// <summary>
		/// Handles changes to the NumberFormat property.
		/// </summary>
		/// <param name="dpObj">The control on which the NumberFormat property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnNumberFormatPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("NumberFormat");
				// Each new NumberFormat overwrites DecimalDigits with the culture's default.
				// Setting Culture or CultureName therefore discards an earlier DecimalDigits, so
				// DecimalDigits has to be set after them.
				ctrl.DecimalDigits = ctrl.NumberFormat.NumberDecimalDigits;
				ctrl.FormatString();
			}
		}



		/// <summary>
		/// Identifies the NumberType dependency property.
		/// </summary>
		public static readonly DependencyProperty NumberTypeProperty =
			DependencyProperty.Register(
				"NumberType",
				typeof(NumberInputNumberType),
				typeof(NumberInput),
				new PropertyMetadata(NumberInputNumberType.Number, OnNumberTypePropertyChanged));

		/// <summary>
		/// Gets or sets the NumberType property.
		/// </summary>
		public NumberInputNumberType NumberType
		{
			get { return (NumberInputNumberType)GetValue(NumberTypeProperty); }
			set { SetValue(NumberTypeProperty, value); }
		}

		/// <summary>
		/// Handles changes to the NumberType property.
		/// </summary>
		/// <param name="dpObj">The control on which the NumberType property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnNumberTypePropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("NumberType");
				ctrl.FormatString();
			}
		}
		/// <summary>
		/// Identifies the RepetitionsBeforeLargeIncrement dependency property.
		/// </summary>
		public static readonly DependencyProperty RepetitionsBeforeLargeIncrementProperty =
			DependencyProperty.Register(
				"RepetitionsBeforeLargeIncrement",
				typeof(int),
				typeof(NumberInput),
				new PropertyMetadata(OnRepetitionsBeforeLargeIncrementPropertyChanged));

		/// <summary>
		/// Gets or sets the RepetitionsBeforeLargeIncrement property.
		/// </summary>
		public int RepetitionsBeforeLargeIncrement
		{
			get { return (int)GetValue(RepetitionsBeforeLargeIncrementProperty); }
			set { SetValue(RepetitionsBeforeLargeIncrementProperty, value); }
		}

		/// <summary>
		/// Handles changes to the RepetitionsBeforeLargeIncrement property.
		/// </summary>
		/// <param name="dpObj">The control on which the RepetitionsBeforeLargeIncrement property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnRepetitionsBeforeLargeIncrementPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("RepetitionsBeforeLargeIncrement");
			}
		}


		/// <summary>
		/// Identifies the TextAlignment dependency property.
		/// </summary>
		public static readonly DependencyProperty TextAlignmentProperty =
			DependencyProperty.Register(
				"TextAlignment",
				typeof(TextAlignment),
				typeof(NumberInput),
				new PropertyMetadata(TextAlignment.Left, OnTextAlignmentPropertyChanged));

		/// <summary>
		/// Gets or sets the TextAlignment property.
		/// </summary>
		public TextAlignment TextAlignment
		{
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}

		/// <summary>
		/// Handles changes to the TextAlignment property.
		/// </summary>
		/// <param name="d">The control on which the TextAlignment property was changed.</param>
		/// <param name="e">Event data that contains information about the change.</param>
		private static void OnTextAlignmentPropertyChanged(
			DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			var alignment = ((TextAlignment)e.NewValue);
		}


		/// <summary>
		/// Identifies the Value dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof(double),
				typeof(NumberInput),
				new PropertyMetadata(OnValuePropertyChanged));

		/// <summary>
		/// Gets or sets the Value property.
		/// </summary>
		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			// Limits are applied only after OnApplyTemplate has finished. Values set earlier, from
			// XAML or the constructor, are stored as given. MinimumValue and MaximumValue default
			// to double.MinValue and double.MaxValue, so a control with no limit set keeps every
			// value. Example: with MinimumValue 0 and MaximumValue 10, setting 12 stores 10
			// and setting -3 stores 0.
			set
			{
				// Check if initialized because setting it to the dependency property
				// will cause chaos in the events
				if (this._initialized)
				{
					if (value > this.MaximumValue) value = this.MaximumValue;
					else if (value < this.MinimumValue) value = this.MinimumValue;
				}
				SetValue(ValueProperty, value);

				// This writes the value as plain ToString text in the thread culture, with no
				// culture format or decimal digits. Callers that need the formatted text call
				// FormatString afterwards, as TransformForText does.
				if (this._filterTextBox != null)
					this._filterTextBox.Text = this.Value.ToString();
			}
		}

		/// <summary>
		/// Handles changes to the Value property.
		/// </summary>
		/// <param name="dpObj">The control on which the Value property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnValuePropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("Value");
				// ValueChanged fires before ValueDefined and the visual state are updated.
				// Handlers therefore see ValueDefined in its previous state.
				ctrl.RaiseValueChanged((double)change.OldValue, (double)change.NewValue);
				// Value is a double, so NewValue here is always a boxed number, and any change
				// sets ValueDefined to true.
				if (change.NewValue != null)
				{
					ctrl.ValueDefined = true;
				}
				else
				{
					ctrl.ValueDefined = false;
				}
				ctrl.ChangeVisualState(true);
			}
		}


		/// <summary>
		/// Identifies the ValueDefined dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueDefinedProperty =
			DependencyProperty.Register(
				"ValueDefined",
				typeof(bool),
				typeof(NumberInput),
				new PropertyMetadata(OnValueDefinedPropertyChanged));

		/// <summary>
		/// Gets or sets the ValueDefined property.
		/// </summary>
		public bool ValueDefined
		{
			get { return (bool)GetValue(ValueDefinedProperty); }
			set { SetValue(ValueDefinedProperty, value); }
		}

		/// <summary>
		/// Handles changes to the ValueDefined property.
		/// </summary>
		/// <param name="dpObj">The control on which the ValueDefined property was changed.</param>
		/// <param name="change">Event data that contains information about the change.</param>
		private static void OnValueDefinedPropertyChanged(
			DependencyObject dpObj,
			DependencyPropertyChangedEventArgs change)
		{
			NumberInput ctrl = dpObj as NumberInput;
			if (ctrl != null)
			{
				ctrl.OnPropertyChanged("ValueDefined");
			}
		}
	}
}
