/*
 * A TextBox that watches each key-down, reports keys through two events and decides which keys to
 * mark handled. OnKeyDown first raises InputTextBoxKeyOperation for Ctrl+V, Ctrl+C and Ctrl+X,
 * then sends the same key through a second switch. In that switch, edit and navigation keys are
 * always reported and handled, and other keys pass through FilterOutNonKeys before the Restrict
 * mode, AllowDecimal and AllowMinusSign decide whether each is reported or marked handled.
 * Assigning a Theme that has a Source replaces the control's Style with the resource looked up for
 * InputTextBox.
 */
namespace ComponentArt.Silverlight.UI.Input
{
  using ComponentArt.Silverlight.UI;
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  ///     A TextBox control derived from System.Windows.Controls.TextBox with additional features supporting
  ///     enhanced input formatting and validation.
  /// </summary>
  public class InputTextBox : TextBox, INotifyPropertyChanged, IControl, IDisposable
  {
    #region Public Properties.
    #region Theme

    public Theme Theme
    {
      get { return (Theme)GetValue(ThemeProperty); }
      set { SetValue(ThemeProperty, value); }
    }

    /// <summary>
    /// Registered with no default value, so Theme starts null and the style chosen through
    /// DefaultStyleKey applies until a theme with a Source is assigned.
    /// </summary>
    public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(Theme), typeof(InputTextBox), new PropertyMetadata(OnThemePropertyChanged));

    private static void OnThemePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
    {
      InputTextBox obj = dpObj as InputTextBox;
      if (obj != null)
      {
        Theme theme = (Theme)change.NewValue;
        // A null theme, or one whose Source is null, leaves the current Style in place; it is not
        // reset to the default style.
        if (theme != null && theme.Source != null)
        {
          obj.Style = (Style)Theming.GetResource(theme, typeof(InputTextBox));
        }
      }
    }

    #endregion
    #endregion

    #region Implementation Of IControl 

    void IControl.TreatAsUnlicensed()
    {
    }

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Of the change callbacks in this class, only AllowDecimal and AllowMinusSign call this; Theme
    /// and Restrict changes raise no PropertyChanged.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion

    #region Internal Properties.

    #endregion

    #region Private Properties.

    private const string Part_LayoutRoot = "LayoutRoot";
    internal Grid _layoutRoot;

    #endregion

    #region events

    public delegate void InputTextBoxKeyPressEventHandler(object sender, InputTextBoxKeyPressEventArgs mtbkea);
    public event InputTextBoxKeyPressEventHandler InputTextBoxKeyPress;

    public delegate void InputTextBoxKeyOperationEventHandler(object sender, InputTextBoxOperationEventArgs itboea);
    public event InputTextBoxKeyOperationEventHandler InputTextBoxKeyOperation;

    //
    // Trigger an event signaling that a key has been pressed that modifies when the content of the TextBox has changed.
    //
    internal virtual void OnInputTextBoxKeyPress(Key key)
    {
      // The handler is copied to a local first, so a subscriber that leaves between the null check
      // and the call cannot make the call hit null.
      InputTextBoxKeyPressEventHandler handler = InputTextBoxKeyPress;
      InputTextBoxKeyPressEventArgs args = new InputTextBoxKeyPressEventArgs(key);

      if (handler != null)
        handler(this, args);
    }

    //
    // Trigger an event signaling that a key has been pressed that modifies when the content of the TextBox has changed.
    //
    internal virtual void OnInputTextBoxKeyOperation(InputTextBoxOperation itbo)
    {
      // Same local-copy pattern as OnInputTextBoxKeyPress, so the null check and the call see the
      // same delegate.
      InputTextBoxKeyOperationEventHandler handler = InputTextBoxKeyOperation;
      InputTextBoxOperationEventArgs args = new InputTextBoxOperationEventArgs(itbo);

      if (handler != null)
        handler(this, args);
    }

    #endregion

    #region constructors

    public InputTextBox()
    {
      // Restrict is set here rather than in the metadata, so every new instance starts in All mode
      // and reports each key that FilterOutNonKeys lets through.
      DefaultStyleKey = typeof(InputTextBox);
      Restrict = InputTextBoxRestrictions.All;
    }

    #endregion

    #region Methods

		/// <summary>
		///   Provides IDisposable Pattern.
		/// </summary>
		public void Dispose()
		{
		}

    void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      char[] txtchar = Text.ToCharArray();
      if (txtchar.Length > 0)
      {
        txtchar[txtchar.Length - 1].ToString();
      }
    }

    internal char GetKeyChar(Key k)
    {
      char s = '\0';

      bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

      return s;
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // The handler is removed before it is added, so applying the template more than once still
      // leaves exactly one subscription.
      TextChanged -= new TextChangedEventHandler(InputTextBox_TextChanged);
      TextChanged += new TextChangedEventHandler(InputTextBox_TextChanged);
    }

    private bool _inputDisabled;

    private const int CharOffset = 32;

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // The base TextBox handles the key before any of the filtering below; the local handled flag
      // is written to e.Handled only at the end.
      base.OnKeyDown(e);
      bool handled = false;

      if (e.Key == Key.V || e.Key == Key.C || e.Key == Key.X)
      {
        // Ctrl must be the only modifier held, so Ctrl+Shift+V fails this equality and raises no
        // operation.
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
          Key k = e.Key;
          switch (k)
          {
            case Key.V:
              OnInputTextBoxKeyOperation(InputTextBoxOperation.Paste);
              break;

            case Key.C:
              OnInputTextBoxKeyOperation(InputTextBoxOperation.Copy);
              break;

            case Key.X:
              OnInputTextBoxKeyOperation(InputTextBoxOperation.Cut);
              break;
          }

        }
      }

      Key key;

      // A Ctrl+V, Ctrl+C or Ctrl+X key also enters this switch after its operation event. Under
      // All, V is then reported as a key press as well. Under Numeric, V is marked handled.
      switch (e.Key)
      {
        // Edit and navigation keys are handled the same way in every Restrict mode: each one is
        // reported as a key press and then marked handled.
        case Key.Back:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.Delete:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.Down:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.Enter:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.Escape:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.Left:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.PageDown:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.PageUp:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.Right:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        case Key.Up:
          _inputDisabled = true;
          OnInputTextBoxKeyPress(e.Key);
          handled = true;
          break;

        default:
          // The keys already matched above never reach this point, so here FilterOutNonKeys only
          // turns Shift, Tab, Ctrl, CapsLock, Alt, End, Home, Insert and None into None.
          key = FilterOutNonKeys(e.Key);
          if (key == Key.None)
          {
            handled = true;
            // The return skips the final assignment to e.Handled, so a key such as Tab or Home is
            // neither reported nor marked handled by this method.
            return;
          }

          switch (Restrict)
          {
            case InputTextBoxRestrictions.All:
              // key already holds FilterOutNonKeys(e.Key), so this call reports that same value.
              OnInputTextBoxKeyPress(FilterOutNonKeys(e.Key));
              break;

            case InputTextBoxRestrictions.Alpha:
              // Only the letter keys A to Z are reported. Space and everything else are marked
              // handled and not reported.
              if (key < Key.A || key > Key.Z || key == Key.Space)
              {
                handled = true;
              }
              else
              {
                OnInputTextBoxKeyPress(key);
              }
              break;

            // Reported here are the letters A to Z, Space, the digits D0 to D9 and NumPad0 to
            // NumPad9, plus Decimal and Subtract when their flags allow. Everything else is marked
            // handled.
            case InputTextBoxRestrictions.AlphaNumeric:
              // Filter out everything but keys that are alphabet, numeric, decimal, subtraction, spacebar.
              if (key < Key.A || key > Key.Z)
              {
                if (key != Key.Space)
                {
                  // 0 through 9
                  if (key < Key.D0 || key > Key.D9)
                  {
                    // Allow decimals if flag is set...
                    if (key < Key.NumPad0 || key > Key.NumPad9)
                    {
                      // Worked case: with AllowDecimal false, Key.Decimal fails this test and
                      // falls to the minus check. It is not Subtract, so it is marked handled and
                      // not reported.
                      if (AllowDecimal && (key == Key.Decimal))
                        OnInputTextBoxKeyPress(key);
                      else
                      {
                        if (AllowMinusSign && (key == Key.Subtract))
                          OnInputTextBoxKeyPress(key);
                        else
                          handled = true;
                      }
                    }
                    else
                      OnInputTextBoxKeyPress(key);
                  }
                  else
                    OnInputTextBoxKeyPress(key);
                }
                else
                  OnInputTextBoxKeyPress(key);
              }
              else
                OnInputTextBoxKeyPress(key);
              break;

            // In None mode, every key that reaches this switch is marked handled and none is
            // reported.
            case InputTextBoxRestrictions.None:
              handled = true;
              break;

            // Accepts the digits D0 to D9 and NumPad0 to NumPad9. Decimal and Subtract are
            // accepted only when their flags are set.
            case InputTextBoxRestrictions.Numeric:
              // Filter out everything but keys that are numeric.
              // 0 through 9
              if (key < Key.D0 || key > Key.D9)
              {
                // Allow decimal if flag is set
                if (key < Key.NumPad0 || key > Key.NumPad9)
                {
                  // Worked case: Key.A lies outside both digit ranges and is neither Decimal nor
                  // Subtract, so in Numeric mode it ends up marked handled.
                  if (AllowDecimal && (key == Key.Decimal))
                    OnInputTextBoxKeyPress(key);
                  else
                  {
                    if (AllowMinusSign && (key == Key.Subtract))
                      OnInputTextBoxKeyPress(key);
                    else
                      handled = true;
                  }
                }
                else
                  OnInputTextBoxKeyPress(key);
              }
              else
                OnInputTextBoxKeyPress(key);
              break;
          }
          break;
      }
      // This is the only place e.Handled is set, so the early return for filtered keys bypasses
      // it.
      e.Handled = handled;
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
    }

    /// <summary>
    /// Returns None for modifier, editing and navigation keys so that callers treat them as
    /// non-input. Any other key is returned unchanged.
    /// </summary>
    private Key FilterOutNonKeys(Key k)
    {
      // Filter out control keys, characters that are handled elsewhere.
      if (
      k == Key.Shift ||
      k == Key.Tab ||
      k == Key.Ctrl ||
      k == Key.CapsLock ||
      k == Key.Back ||
      k == Key.Alt ||
      k == Key.Left ||
      k == Key.Up ||
      k == Key.Right ||
      k == Key.Down ||
      k == Key.Delete ||
      k == Key.End ||
      k == Key.Enter ||
      k == Key.Escape ||
      k == Key.Home ||
      k == Key.PageDown ||
      k == Key.PageUp ||
      k == Key.Insert ||
      k == Key.None)
      {
        return Key.None;
      }
      else
        return k;
    }

    #endregion

    #region restrict

    public InputTextBoxRestrictions Restrict
    {
      get { return (InputTextBoxRestrictions)GetValue(RestrictProperty); }
      set { SetValue(RestrictProperty, value); }
    }

    /// <summary>
    /// The metadata gives no default value; the constructor assigns All to every instance.
    /// </summary>
    public static readonly DependencyProperty RestrictProperty = DependencyProperty.Register("Restrict", typeof(InputTextBoxRestrictions), typeof(InputTextBox), new PropertyMetadata(OnRestrictPropertyChanged));

    private static void OnRestrictPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
    {
      InputTextBox obj = dpObj as InputTextBox;
    }

    #endregion
    #region allowdecimal

    public bool AllowDecimal
    {
      get { return (bool)GetValue(AllowDecimalProperty); }
      set { SetValue(AllowDecimalProperty, value); }
    }

    /// <summary>
    /// The default is true, so Key.Decimal is reported in Numeric and AlphaNumeric modes until
    /// AllowDecimal is set to false.
    /// </summary>
    public static readonly DependencyProperty AllowDecimalProperty = DependencyProperty.Register("AllowDecimal", typeof(bool), typeof(InputTextBox), new PropertyMetadata(true, OnAllowDecimalPropertyChanged));

    private static void OnAllowDecimalPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
    {
      InputTextBox obj = dpObj as InputTextBox;
      if (obj != null)
      {
        // PropertyChanged is raised in addition to the dependency-property notification, so
        // listeners using INotifyPropertyChanged also see the change.
        obj.OnPropertyChanged("AllowDecimal");
      }
    }

    #endregion
    #region allowminussign

    public bool AllowMinusSign
    {
      get { return (bool)GetValue(AllowMinusSignProperty); }
      set { SetValue(AllowMinusSignProperty, value); }
    }

    /// <summary>
    /// The default is true, so Key.Subtract is reported in Numeric and AlphaNumeric modes until
    /// AllowMinusSign is set to false.
    /// </summary>
    public static readonly DependencyProperty AllowMinusSignProperty = DependencyProperty.Register("AllowMinusSign", typeof(bool), typeof(InputTextBox), new PropertyMetadata(true, OnAllowMinusSignPropertyChanged));

    private static void OnAllowMinusSignPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
    {
      InputTextBox obj = dpObj as InputTextBox;
      if (obj != null)
      {
        obj.OnPropertyChanged("AllowMinusSign");
      }
    }

    #endregion

  }
}
