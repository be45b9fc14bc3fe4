/*
 * A templated text control that limits, formats and checks what is typed. It checks the text
 * against a transform taken from CustomTransform, a preset mode or a validation pattern, and shows
 * the result through visual states. OnApplyTemplate finds the inner input and watermark boxes,
 * hooks their events and runs the stored Text through TransformForText. That method sets the inner
 * box's character filter and length limit, reformats the text, rechecks validity and copies the
 * result back to Text. Focus entry unmasks the text for editing, and focus exit masks it again
 * when it is valid. In Password mode the watermark box is reused to show asterisks, which the key
 * handler keeps in step.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using ComponentArt.Silverlight.UI;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// ChangeVisualState moves between the state names declared here. VisualStateManager.GoToState
    /// returns false for a state the template lacks and leaves that group as it was.
    /// </summary>
    [TemplatePart(Name = MaskedInput.Part_LayoutRoot, Type = typeof(Grid))]
    [TemplatePart(Name = MaskedInput.Part_RootBorder, Type = typeof(Border))]
    [TemplateVisualState(Name = MaskedInput.StateControlNormal, GroupName = MaskedInput.GroupValidityStates)]
    [TemplateVisualState(Name = MaskedInput.StateControlValid, GroupName = MaskedInput.GroupValidityStates)]
    [TemplateVisualState(Name = MaskedInput.StateControlInvalid, GroupName = MaskedInput.GroupValidityStates)]
    [TemplateVisualState(Name = MaskedInput.StateControlFocused, GroupName = MaskedInput.GroupFocusStates)]
    [TemplateVisualState(Name = MaskedInput.StateControlUnfocused, GroupName = MaskedInput.GroupFocusStates)]
    [TemplateVisualState(Name = MaskedInput.StateControlWatermarked, GroupName = MaskedInput.GroupWatermarkStates)]
    [TemplateVisualState(Name = MaskedInput.StateControlActive, GroupName = MaskedInput.GroupWatermarkStates)]
    [TemplateVisualState(Name = MaskedInput.StatePasswordEnabled, GroupName = MaskedInput.GroupPasswordStates)]
    [TemplateVisualState(Name = MaskedInput.StatePasswordDisabled, GroupName = MaskedInput.GroupPasswordStates)]
    public class MaskedInput : Control, INotifyPropertyChanged, ComponentArt.Silverlight.UI.IControl, IDisposable
    {
        /// <summary>
        /// Setting a theme that has a source replaces the control's Style with the theme's resource
        /// for MaskedInput. The same theme is passed to the inner box only when the template is
        /// applied.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.Register("Theme", typeof(Theme), typeof(MaskedInput),
        new PropertyMetadata(new PropertyChangedCallback(OnThemePropertyChanged)));

        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        private static void OnThemePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                Theme theme = (Theme)change.NewValue;
                // A null theme, or one with no Source, leaves the current Style in place.
                if (theme != null && theme.Source != null)
                    ctrl.Style = (Style)Theming.GetResource(theme, typeof(MaskedInput));
            }
        }

        /// <summary>
        /// Template part names looked up in OnApplyTemplate. FilterTextBox holds the real typed
        /// text. WatermarkTextBox shows EmptyText or, in Password mode, asterisks.
        /// </summary>
        private const string Part_LayoutRoot = "LayoutRoot";
        private const string Part_RootBorder = "RootBorder";
        private const string Part_FilterTextBox = "FilterTextBox";
        private const string Part_WatermarkTextBox = "WatermarkTextBox";
        private const string Part_ValidityIndicator = "ValidityIndicator";
 

        /// <summary>
        /// Each of the four groups is set separately in ChangeVisualState, so one state from each
        /// group can be active at once.
        /// </summary>
        private const string GroupValidityStates = "ValidityStates";
        private const string StateControlNormal = "ControlNormal";
        private const string StateControlValid = "ControlValid";
        private const string StateControlInvalid = "ControlInvalid";

        private const string GroupFocusStates = "FocusStates";
        private const string StateControlFocused = "ControlFocused";
        private const string StateControlUnfocused = "ControlUnfocused";

        private const string GroupWatermarkStates = "WatermarkStates";
        private const string StateControlWatermarked = "ControlWatermarked";
        private const string StateControlActive = "ControlActive";

        private const string GroupPasswordStates = "PasswordStates";
        private const string StatePasswordEnabled = "PasswordEnabled";
        private const string StatePasswordDisabled = "PasswordDisabled";        

        /// <summary>
        /// These fields are null until OnApplyTemplate runs, so the Text and EmptyText callbacks,
        /// which can run earlier, check for null first.
        /// </summary>
        private Grid _layoutRoot;
        private Border _rootBorder;
        private InputTextBox _filterTextBox;
        private InputTextBox _watermarkTextBox;
        private ContentPresenter _validityIndicator;

        /// <summary>
        /// Reports the latest result computed by the transform. A value written here lasts only
        /// until the next focus change or TransformForText call, because both overwrite _isValid.
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _userSetIsValid = true;
                _isValid = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var evnt = PropertyChanged;
            if (evnt != null)
            {
                evnt(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public delegate void ValidityChangedEventHandler(object sender, MaskedInputEventArgs evargs);
        public event ValidityChangedEventHandler ValidityChanged;

        /// <summary>
        /// Raised from TransformForText only when validity flips. The arguments carry a freshly
        /// built transform and the inner box's current text.
        /// </summary>
        internal virtual void OnValidityChanged()
        {
            ValidityChangedEventHandler evnt = ValidityChanged;
            MaskedInputTransform transform = GetTransform();
            MaskedInputEventArgs args = new MaskedInputEventArgs(transform, _filterTextBox.Text);
            if (evnt != null) evnt(this, args);
        }

        public event RoutedEventHandler Initialized;
        /// <summary>
        /// Invokes the handler with this control as sender, and skips it when nobody has
        /// subscribed.
        /// </summary>
        internal void RaiseEvent(RoutedEventHandler handler, RoutedEventArgs args)
        {
            if (handler != null) handler(this, args);
        }


        /// <summary>
        /// The control starts invalid, incomplete and unfocused. With IsTabStop off, focus goes to
        /// the inner templated box rather than to the control.
        /// </summary>
        public MaskedInput()
        {
            this.DefaultStyleKey = typeof(MaskedInput);

            _isValid = _isComplete = _isFocused = false;
            _isWatermarked = true;

            IsTabStop = false;
        }

        /// <summary>
        /// Removes the handlers OnApplyTemplate attached, including the one on the shared
        /// MouseRootClick instance, whose event would otherwise keep a reference to this control.
        /// OnApplyTemplate must have run first, because _filterTextBox is used without a null
        /// check.
        /// </summary>
        public void Dispose()
        {
            this.MouseEnter -= Self_MouseEnter;
            this.MouseLeave -= Self_MouseLeave;
            this.MouseLeftButtonDown -= Self_MouseDown;
            this.MouseLeftButtonUp -= Self_MouseUp;
            ComponentArt.Silverlight.UI.Utils.MouseRootClick.Instance.RootClick -= Root_LeftButtonDown; ;

            _filterTextBox.GotFocus -= FilterTextBox_GotFocus;
            _filterTextBox.LostFocus -= FilterTextBox_LostFocus;
            _filterTextBox.InputTextBoxKeyPress -= FilterTextBox_InputTextBoxKeyPress;

            this.GotFocus -= Self_GotFocus;
            this.LostFocus -= Self_LostFocus;

            _filterTextBox.TextChanged -= FilterTextBox_TextChanged;
        }

        void IControl.TreatAsUnlicensed()
        {
            ComponentArt.Silverlight.UI.Licensing.ShowWarning(_layoutRoot);
        }

        private void Self_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Self_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Entering or leaving with the mouse reapplies the visual states from the current flags;
        /// no hover state is tracked.
        /// </summary>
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

        /// <summary>
        /// Called by the shared MouseRootClick listener for left clicks under the root; checks
        /// whether this control is among the elements under the pointer.
        /// </summary>
        internal virtual void Root_LeftButtonDown(object sender, ComponentArt.Silverlight.UI.Utils.RootClickEventArgs e)
        {
            bool result = e.objectsUnderPoint.Contains(this);
        }


        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void FilterTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focus entry sets _isFocused before InsertEmptyText runs, so the watermark is cleared.
        /// TransformForText then puts back the filter and length limit and reformats the unmasked
        /// text.
        /// </summary>
        private void FilterTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _isFocused = true;
            MaskedInputTransform transform = GetTransform();

            // The patterns match unmasked text, so validity is read after unmasking for editing;
            // the state shown on entry then matches what was displayed while unfocused.
            _filterTextBox.Text = transform.Unmask(_filterTextBox.Text);
            _isValid = transform.Validate(_filterTextBox.Text);
            
            InsertEmptyText();
            TransformForText(_filterTextBox.Text);
        }

        /// <summary>
        /// Leaving the box counts as finishing input, so _isComplete is set whatever the length.
        /// ChangeVisualState then shows Invalid, not Normal, for non-empty text that fails.
        /// </summary>
        private void FilterTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _isFocused = false;
            MaskedInputTransform transform = GetTransform();

            _isValid = transform.Validate(_filterTextBox.Text);
            _isComplete = true;

            // Only valid text is masked; invalid text stays as typed.
            if (_isValid)
                _filterTextBox.Text = transform.Mask(_filterTextBox.Text);

            // With focus gone and the box empty, this puts back the EmptyText watermark before
            // states are refreshed, so the Watermarked state is chosen.
            InsertEmptyText();
            ChangeVisualState(true);
        }

        /// <summary>
        /// Keeps the Password-mode asterisk string the same length as the real text, then defers
        /// reformatting.
        /// </summary>
        private void FilterTextBox_InputTextBoxKeyPress(object sender, InputTextBoxKeyPressEventArgs abkpea)
        {
            switch (abkpea.KeyPress)
            {
                case Key.Back:
                    // Back and Delete rebuild the asterisks from the current text length, but only
                    // while the watermark box already shows something.
                    if (this.TextMode == MaskedInputTextMode.Password && _watermarkTextBox.Text.Length > 0)
                        _watermarkTextBox.Text = new string('*', _filterTextBox.Text.Length);
                    break;

                case Key.Delete:
                    if (this.TextMode == MaskedInputTextMode.Password && _watermarkTextBox.Text.Length > 0)
                        _watermarkTextBox.Text = new string('*', _filterTextBox.Text.Length);
                    break;

                // Enter and Escape leave the asterisks unchanged and still fall through to the
                // deferred reformat.
                case Key.Enter:
                    break;

                case Key.Escape:
                    break;

                default:
                    // Other keys count one character ahead of the box's current text, for the
                    // character this key press adds. Example: with four characters typed, the
                    // fifth key press shows five asterisks.
                    if (this.TextMode == MaskedInputTextMode.Password)
                        _watermarkTextBox.Text = new string('*', _filterTextBox.Text.Length + 1);
                    break;
            }

            // Queued on the dispatcher so that TransformForText reads the box text after the key
            // has been applied rather than before.
            this.Dispatcher.BeginInvoke(delegate()
            {
                TransformForText(_filterTextBox.Text);
            });
        }

        private void FilterTextBox_InputTextBoxKeyOperation(object sender, InputTextBoxOperationEventArgs itboea)
        {
            switch (itboea.Operation)
            {
                case InputTextBoxOperation.Paste:
                    break;
                case InputTextBoxOperation.Cut:
                    break;
            }
        }

        /// <summary>
        /// Both helpers build the transform from the current settings on each call and read the
        /// inner box, so the template must already be applied.
        /// </summary>
        public string GetUnmaskedInput()
        {
            MaskedInputTransform transform = GetTransform();
            return transform.Unmask(_filterTextBox.Text);
        }

        public string GetMaskedInput()
        {
            MaskedInputTransform transform = GetTransform();
            return transform.Mask(_filterTextBox.Text);
        }

        /// <summary>
        /// Checks any string against the current transform without touching the control's text or
        /// flags.
        /// </summary>
        public bool ValidateString(string input)
        {
            MaskedInputTransform transform = GetTransform();
            return transform.Validate(input);
        }

        /// <summary>
        /// Maps the flags to states. Password mode sets PasswordEnabled and returns, so validity,
        /// focus and watermark states are not changed there. Otherwise, valid text gives Valid, and
        /// invalid but incomplete text gives Normal. Invalid, complete and non-empty text gives
        /// Invalid, and complete but empty text gives Normal. Example: with a limit of 5, three
        /// failing characters give Normal while typing; on focus loss _isComplete becomes true and
        /// the state turns Invalid.
        /// </summary>
        internal void ChangeVisualState(bool useTransitions)
        {
            if (TextMode == MaskedInputTextMode.Password)
            {
                VisualStateManager.GoToState(this, StatePasswordEnabled, true);
                return;
            }
            else 
            {
                if (_isValid)
                {
                    VisualStateManager.GoToState(this, StateControlValid, true);
                }
                else if (!_isComplete)
                {
                    VisualStateManager.GoToState(this, StateControlNormal, true);
                }
                else
                {
                    if (_filterTextBox.Text.Length > 0)
                        VisualStateManager.GoToState(this, StateControlInvalid, true);
                    else
                        VisualStateManager.GoToState(this, StateControlNormal, true);
                }
            }

            if (_isFocused)
            {
                
                VisualStateManager.GoToState(this, StateControlFocused, true);
            }
            else
            {
                VisualStateManager.GoToState(this, StateControlUnfocused, true);
            }

            // The watermark group follows the watermark box's text, which InsertEmptyText or the
            // password key handler set.
            if (_watermarkTextBox.Text.Length > 0)
            {
                VisualStateManager.GoToState(this, StateControlWatermarked, true);
            }
            else
            {
                 if (TextMode != MaskedInputTextMode.Password)
                    VisualStateManager.GoToState(this, StateControlActive, true);
            }
        }

        /// <summary>
        /// Central refresh for any new text. It applies the transform's character filter and length
        /// limit to the box, reformats the text and rechecks validity. It then updates
        /// completeness, mirrors the box text into Text, and refreshes the states and the
        /// watermark.
        /// </summary>
        private void TransformForText(string inputText)
        {
            MaskedInputTransform transform = GetTransform();
            _filterTextBox.Restrict = transform.Restrict;
            _filterTextBox.MaxLength = transform.maxLength;

            transform.Mask(inputText);

            // The text is formatted through the MaskedInputFormat provider, and the result
            // replaces the box text.
            _filterTextBox.Text = string.Format(string.Format(new MaskedInputFormat(), "{0:}", inputText));

            // Validity is checked on the box text as it now stands, so a new Text value is judged
            // by itself. ValidityChanged fires only on a real flip, not on every keystroke.
            bool validity = transform.Validate(_filterTextBox.Text);
            if (validity != _isValid)
            {
                _isValid = validity;
                OnValidityChanged();
            }

            // Completeness means the box has reached its length limit. Example: with maxLength 10,
            // 7 characters are incomplete and 10 are complete.
            if (_filterTextBox.Text.Length < _filterTextBox.MaxLength)
                _isComplete = false;
            else
                _isComplete = true;

            // Setting Text to a different value comes back into this method through
            // OnTextPropertyChanged with the formatted string; setting an equal value raises no
            // callback.
            Text = _filterTextBox.Text;

            MaskedInputTextMode textMode = TextMode;
            ChangeVisualState(true);
            InsertEmptyText();
        }

        /// <summary>
        /// Only SingleLine mode manages the watermark here. In Password mode the watermark box
        /// keeps whatever the key handler wrote.
        /// </summary>
        private void InsertEmptyText()
        {
            switch (this.TextMode)
            {
                case MaskedInputTextMode.SingleLine:

                    // An empty EmptyText is filled from the transform's visual mask. Setting it
                    // raises OnEmptyTextPropertyChanged, which calls this method again once the
                    // template is in place.
                    if (this.EmptyText == "")
                    {
                        MaskedInputTransform transform = GetTransform();
                        EmptyText = transform.maskVisual;
                    }

                    // The watermark shows only when the box is empty and unfocused; otherwise it
                    // is cleared.
                    if (_filterTextBox.Text.Length == 0 && !_isFocused)
                        _watermarkTextBox.Text = EmptyText;
                    else
                        _watermarkTextBox.Text = "";

                    break;
            }
        }

        /// <summary>
        /// Picks the transform by precedence: a set CustomTransform is returned at once, then a
        /// listed Transform mode, then ValidationRegex with MaxLength, then the None transform.
        /// Every path except CustomTransform builds a new instance on each call.
        /// </summary>
        private MaskedInputTransform GetTransform()
        {
            MaskedInputTransform transform = new MaskedInputValidation.None();

            if (ValidationRegex != null)
                transform = new MaskedInputValidation.Custom(ValidationRegex, MaxLength);

            if (CustomTransform != null)
                if (CustomTransform != null)
                    return CustomTransform;

            // Example: with ValidationRegex set and Transform set to ZipCode, the ZipCode
            // transform replaces the Custom one and the pattern is ignored.
            switch (Transform)
            {
                case MaskedInputTransformMode.CreditCard_AmEx:
                    transform = new MaskedInputValidation.CreditCard.AmEx();
                    break;

                case MaskedInputTransformMode.CreditCard_VisaMasterCard:
                    transform = new MaskedInputValidation.CreditCard.VisaMasterCard();
                    break;

                case MaskedInputTransformMode.PostalCode_Canada:
                    transform = new MaskedInputValidation.PostalCode.Canada();
                    break;

                case MaskedInputTransformMode.PostalCode_Australia:
                    transform = new MaskedInputValidation.PostalCode.Australia();
                    break;

                case MaskedInputTransformMode.EmailAddress:
                    transform = new MaskedInputValidation.EmailAddress();
                    break;

                case MaskedInputTransformMode.ZipCode:
                    transform = new MaskedInputValidation.ZipCode();
                    break;

                case MaskedInputTransformMode.Telephone_NorthAmerica_10:
                    transform = new MaskedInputValidation.Telephone.NorthAmerica_10();
                    break;

                case MaskedInputTransformMode.Telephone_NorthAmerica_7:
                    transform = new MaskedInputValidation.Telephone.NorthAmerica_7();
                    break;
            }

            return transform;
        }

        /// <summary>
        /// Each handler is removed before it is added, so applying the template again does not
        /// subscribe twice.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing part gives null, and the code below uses the filter and watermark boxes
            // without checks.
            _layoutRoot = (Grid)GetTemplateChild(Part_LayoutRoot);
            _filterTextBox = (InputTextBox)GetTemplateChild(Part_FilterTextBox);

            _watermarkTextBox = (InputTextBox)GetTemplateChild(Part_WatermarkTextBox);

            _rootBorder = (Border)GetTemplateChild(Part_RootBorder);
            _validityIndicator = (ContentPresenter)GetTemplateChild(Part_ValidityIndicator);

            if (this.Theme != null)
                _filterTextBox.Theme = this.Theme;               

            this.MouseEnter -= Self_MouseEnter;
            this.MouseEnter += Self_MouseEnter;

            this.MouseLeave -= Self_MouseLeave;
            this.MouseLeave += Self_MouseLeave;

            this.MouseLeftButtonDown -= Self_MouseDown;
            this.MouseLeftButtonDown += Self_MouseDown;

            this.MouseLeftButtonUp -= Self_MouseUp;
            this.MouseLeftButtonUp += Self_MouseUp;

            // The shared click listener is started before this control subscribes to its RootClick
            // event.
            MouseRootClick.Instance.startListening();
            MouseRootClick.Instance.RootClick -= Root_LeftButtonDown;
            MouseRootClick.Instance.RootClick += Root_LeftButtonDown;

            _filterTextBox.GotFocus -= FilterTextBox_GotFocus;
            _filterTextBox.GotFocus += FilterTextBox_GotFocus;

            _filterTextBox.LostFocus -= FilterTextBox_LostFocus;
            _filterTextBox.LostFocus += FilterTextBox_LostFocus;

            // The key handler, and with it the password asterisks and the deferred reformat, is
            // hooked only when the control is not read-only at template time. Changing IsReadOnly
            // later does not hook or unhook it.
            if (!IsReadOnly)
            {
                _filterTextBox.InputTextBoxKeyPress -= FilterTextBox_InputTextBoxKeyPress;
                _filterTextBox.InputTextBoxKeyPress += FilterTextBox_InputTextBoxKeyPress;
            }

            this.GotFocus -= Self_GotFocus;
            this.GotFocus += Self_GotFocus;

            this.LostFocus -= Self_LostFocus;
            this.LostFocus += Self_LostFocus;

            _filterTextBox.TextChanged -= FilterTextBox_TextChanged;
            _filterTextBox.TextChanged += FilterTextBox_TextChanged;

            _filterTextBox.InputTextBoxKeyOperation += FilterTextBox_InputTextBoxKeyOperation;

            if (this.Foreground != null)
                _filterTextBox.Foreground = this.Foreground;

            if (this.Background != null)
                _filterTextBox.Background = this.Background;

            if (_filterTextBox != null)
                _filterTextBox.IsReadOnly = this.IsReadOnly;

            // Both boxes use the same fixed-width font, so each asterisk takes the width of a
            // typed character. The asterisk box gets the same filter and cannot be edited.
            if (TextMode == MaskedInputTextMode.Password)
            {
                _watermarkTextBox.FontFamily = new System.Windows.Media.FontFamily("Courier New");
                _filterTextBox.FontFamily = new System.Windows.Media.FontFamily("Courier New");
                _watermarkTextBox.Restrict = _filterTextBox.Restrict;
                _watermarkTextBox.IsReadOnly = true;
            }

            // The watermark is set before the first TransformForText, because that method reads
            // the watermark text when it picks states.
            InsertEmptyText();
            // Runs the Text stored so far (or the empty string) through the transform so the inner
            // box and Text start in the formatted form, with Restrict and MaxLength already applied.
            TransformForText(Text ?? "");

            // _initialized is set only after the Initialized handlers run, so a TextMode change
            // made inside them does not refresh states yet.
            RaiseEvent(Initialized, new RoutedEventArgs());
            _initialized = true;

            ComponentArt.Silverlight.UI.Licensing.VerifyLicense(this);
        }

        /// <summary>
        /// Flags read by ChangeVisualState: validity from the last transform check, completeness
        /// from length or focus loss, and whether the inner box has focus.
        /// </summary>
        private bool _isValid;
        private bool _isComplete;
        private bool _isFocused;
        private bool _isWatermarked;

        /// <summary>
        /// Set at the end of OnApplyTemplate; the TextMode callback waits for it before touching
        /// states.
        /// </summary>
        private bool _initialized;
        private bool _userSetIsValid;

        /// <summary>
        /// Takes precedence over Transform and ValidationRegex in GetTransform. Changing it only
        /// raises PropertyChanged, and the new transform applies from the next text refresh.
        /// </summary>
        public static readonly DependencyProperty CustomTransformProperty = DependencyProperty.Register("CustomTransform", typeof(MaskedInputTransform), typeof(MaskedInput), new PropertyMetadata(new PropertyChangedCallback(OnCustomTransformPropertyChanged)));
        public MaskedInputTransform CustomTransform
        {
            get { return (MaskedInputTransform)GetValue(CustomTransformProperty); }
            set { SetValue(CustomTransformProperty, value); }
        }

        static void OnCustomTransformPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                ctrl.OnPropertyChanged("CustomTransform");
            }
        }

        /// <summary>
        /// Defaults to empty. An empty value is replaced by the transform's visual mask the first
        /// time InsertEmptyText runs in SingleLine mode.
        /// </summary>
        public static readonly DependencyProperty EmptyTextProperty = DependencyProperty.Register("EmptyText", typeof(string), typeof(MaskedInput), new PropertyMetadata("", new PropertyChangedCallback(OnEmptyTextPropertyChanged)));
        public string EmptyText
        {
            get { return (string)GetValue(EmptyTextProperty); }
            set { SetValue(EmptyTextProperty, value); }
        }

        static void OnEmptyTextPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                if (ctrl._watermarkTextBox != null)
                    ctrl.InsertEmptyText();
                
                ctrl.OnPropertyChanged("EmptyText");
            }
        }

        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(MaskedInput), new PropertyMetadata(new PropertyChangedCallback(OnIdPropertyChanged)));
        public string Id
        {
            get { return (string)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        static void OnIdPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                ctrl.OnPropertyChanged("Id");
            }
        }
        /// <summary>
        /// This control registers its own IsEnabled property, and its callback only raises
        /// PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(MaskedInput), new PropertyMetadata(true, new PropertyChangedCallback(OnIsEnabledPropertyChanged)));
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        static void OnIsEnabledPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                ctrl.OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Read in OnApplyTemplate to set the inner box and to decide whether to hook key presses.
        /// Later changes only raise PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MaskedInput), new PropertyMetadata(false, new PropertyChangedCallback(OnIsReadOnlyPropertyChanged)));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        static void OnIsReadOnlyPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                ctrl.OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Passed to the Custom transform built from ValidationRegex. Preset transforms supply
        /// their own maxLength, which TransformForText applies to the inner box.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(MaskedInput), new PropertyMetadata(new PropertyChangedCallback(OnMaxLengthPropertyChanged)));
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        static void OnMaxLengthPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                ctrl.OnPropertyChanged("MaxLength");
            }
        }

        /// <summary>
        /// Holds the formatted text, which TransformForText writes back from the inner box.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MaskedInput), new PropertyMetadata(new PropertyChangedCallback(OnTextPropertyChanged)));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static void OnTextPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;

            if (ctrl != null)
            {
                // Before the template is applied the value is only stored. OnApplyTemplate then
                // calls TransformForText with this stored value.
                if (ctrl._filterTextBox != null)
                    ctrl.TransformForText(change.NewValue == null ? "" : change.NewValue.ToString());

                ctrl.OnPropertyChanged("Text");
            }
        }

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(MaskedInput), new PropertyMetadata(TextAlignment.Left, new PropertyChangedCallback(OnTextAlignmentPropertyChanged)));
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        static void OnTextAlignmentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextAlignment value = (TextAlignment)e.NewValue;
        }

        /// <summary>
        /// Password makes ChangeVisualState use PasswordEnabled and makes the key handler keep the
        /// asterisks. SingleLine turns on the EmptyText watermark.
        /// </summary>
        public static readonly DependencyProperty TextModeProperty = DependencyProperty.Register("TextMode", typeof(MaskedInputTextMode), typeof(MaskedInput), new PropertyMetadata(MaskedInputTextMode.SingleLine, new PropertyChangedCallback(OnTextModePropertyChanged)));
        public MaskedInputTextMode TextMode
        {
            get { return (MaskedInputTextMode)GetValue(TextModeProperty); }
            set { SetValue(TextModeProperty, value); }
        }

        static void OnTextModePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                ctrl.OnPropertyChanged("TextMode");
                // Before the template is applied the parts are null, so states are refreshed only
                // after initialization.
                if (ctrl._initialized)
                    ctrl.ChangeVisualState(false);
            }
        }

        /// <summary>
        /// Preset transform. None, or any mode not listed in GetTransform, keeps the
        /// ValidationRegex or default transform.
        /// </summary>
        public static readonly DependencyProperty TransformProperty = DependencyProperty.Register("Transform", typeof(MaskedInputTransformMode), typeof(MaskedInput), new PropertyMetadata(MaskedInputTransformMode.None, new PropertyChangedCallback(OnTransformPropertyChanged)));
        public MaskedInputTransformMode Transform
        {
            get { return (MaskedInputTransformMode)GetValue(TransformProperty); }
            set { SetValue(TransformProperty, value); }
        }

        static void OnTransformPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                ctrl.OnPropertyChanged("Transform");
            }
        }

        /// <summary>
        /// A pattern string passed with MaxLength to MaskedInputValidation.Custom. It is ignored
        /// when CustomTransform or a listed Transform mode is set.
        /// </summary>
        public static readonly DependencyProperty ValidationRegexProperty = DependencyProperty.Register("ValidationRegex", typeof(string), typeof(MaskedInput), new PropertyMetadata(new PropertyChangedCallback(OnValidationRegexPropertyChanged)));
        public string ValidationRegex
        {
            get { return (string)GetValue(ValidationRegexProperty); }
            set { SetValue(ValidationRegexProperty, value); }
        }

        static void OnValidationRegexPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            MaskedInput ctrl = dpObj as MaskedInput;
            if (ctrl != null)
            {
                ctrl.OnPropertyChanged("ValidationRegex");
            }
        }
    }
}
