/*
 * A toggle button for navigation headers: each completed left click flips IsChecked, which raises
 * Checked or Unchecked, then Toggled, then a PropertyChanged notification, and finally Click.
 * Mouse enter, leave and press, and changes to IsEnabled, update two private flags and call
 * GotoState. GotoState picks one visual state from those flags and IsChecked, falling back to
 * plainer state names when the template lacks the checked variants.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public class HeaderButton : ContentControl, INotifyPropertyChanged
    {
        public HeaderButton()
        {
            // The default style is looked up under NavBarItemHeader's type, not under this
            // class's.
            DefaultStyleKey = typeof(NavBarItemHeader);
            // Disabling shows Disabled, and re-enabling restores the state that matches the
            // current flags.
            IsEnabledChanged += (s, e) => GotoState(true);
        }

        /// <summary>
        /// Defaults to false, and the callback runs only when the stored value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(Boolean), typeof(HeaderButton),
                new PropertyMetadata(new Boolean(), OnIsCheckedPropertyChanged)
            );

        public Boolean IsChecked
        {
            get
            {
                return (Boolean)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HeaderButton b = d as HeaderButton;
            if(b != null)
            {
                b.OnIsCheckedChanged();
                b.OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Checked or Unchecked fires before Toggled, and both fire before the visual state is
        /// refreshed.
        /// </summary>
        private void OnIsCheckedChanged()
        {
            if (IsChecked)
            {
                if (Checked != null)
                {
                    Checked(this, new RoutedEventArgs());
                }
            }
            else
            {
                if (Unchecked != null)
                {
                    Unchecked(this, new RoutedEventArgs());
                }
            }

            if(Toggled != null)
            {
                Toggled(this, new RoutedEventArgs());
            }

            GotoState(true);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            isMouseOver = true;
            GotoState(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            isMouseOver = false;
            // Leaving cancels a pending press, so releasing the button after the pointer has left
            // and come back does not count as a click.
            isPressed = false;
            GotoState(true);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            isPressed = true;
            GotoState(true);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Mouse up never calls GotoState directly; the visual state is refreshed only when
            // OnClick changes IsChecked.
            if (isPressed)
            {
                isPressed = false;
                OnClick();
            }
        }



        public event RoutedEventHandler Click;
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Toggled;


        /// <summary>
        /// IsChecked is flipped before Click is raised, so Click handlers already see the new value
        /// and the Checked or Unchecked events have already fired.
        /// </summary>
        protected virtual void OnClick()
        {
            IsChecked = !IsChecked;
            if(Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }

        private Boolean isMouseOver;
        private Boolean isPressed;

        /// <summary>
        /// Priority is disabled, then pressed, then hover, then checked, then normal. For example,
        /// a pressed and checked button tries PressedChecked and falls back to Pressed if the
        /// template has no such state.
        /// </summary>
        private void GotoState(Boolean useTransitions)
        {
            if (IsEnabled)
            {
                if (isPressed)
                {
                    if (IsChecked)
                    {
                        if (!VisualStateManager.GoToState(this, "PressedChecked", useTransitions))
                        {
                            VisualStateManager.GoToState(this, "Pressed", useTransitions);
                        }
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "Pressed", useTransitions);
                    }
                }
                else if (isMouseOver)
                {
                    if (IsChecked)
                    {
                        if (!VisualStateManager.GoToState(this, "MouseOverChecked", useTransitions))
                        {
                            VisualStateManager.GoToState(this, "MouseOver", useTransitions);
                        }
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "MouseOver", useTransitions);
                    }
                }
                else if (IsChecked)
                {
                    if (!VisualStateManager.GoToState(this, "Checked", useTransitions))
                    {
                        VisualStateManager.GoToState(this, "Selected", useTransitions);
                    }
                }
                else if (!VisualStateManager.GoToState(this, "Normal", useTransitions))
                {
                    VisualStateManager.GoToState(this, "UnChecked", useTransitions);
                }
            }
            else
            {
                VisualStateManager.GoToState(this, "Disabled", useTransitions);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Only called here for IsChecked, after the toggle events have run.
        /// </summary>
        public void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Visual states requested before the template existed had nothing to act on, so the
            // current state is applied again.
            GotoState(true);
        }
    }
}
