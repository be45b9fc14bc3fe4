/*
 * Carries the key that InputTextBox reports. The one-argument constructor, which InputTextBox
 * uses, leaves CharPress at its default '\0'.
 */
namespace ComponentArt.Silverlight.UI.Input
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  ///   Event arguments for a TextBoxKeyPress event
  /// </summary>
  public class InputTextBoxKeyPressEventArgs : EventArgs
  {
    public Key KeyPress;
    public char CharPress;

    public InputTextBoxKeyPressEventArgs(Key key)
    {
      KeyPress = key;
    }
    public InputTextBoxKeyPressEventArgs(Key key, char Char)
    {
      KeyPress = key;
      CharPress = Char;
    }
  }

}
