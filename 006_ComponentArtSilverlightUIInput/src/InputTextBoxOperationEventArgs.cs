namespace ComponentArt.Silverlight.UI.Input
{
  using System;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  ///   Event arguments for a TextBoxOperation event
  /// </summary>
  public class InputTextBoxOperationEventArgs : EventArgs
  {
    /// <summary>
    /// InputTextBox raises this only for Copy, Cut and Paste, on Control plus C, X or V.
    /// </summary>
    public InputTextBoxOperation Operation;
    public InputTextBoxOperationEventArgs(InputTextBoxOperation otbo) {  Operation = otbo; }
  }

}
