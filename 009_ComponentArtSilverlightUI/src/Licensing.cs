using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI
{
  /// <summary>
  /// Checks a control's licence through LicenseProvider and, when there is none, lets the control
  /// treat itself as unlicensed. The last segment of the control's namespace names its product.
  /// </summary>
  public class Licensing
  {
    /// <summary>Keys must match, case included, the last namespace segment of a checked control.</summary>
    static readonly Dictionary<string, string> _productGuids = new Dictionary<string, string>
    {
      { "Data", "17ebce33-47e5-4e1f-8676-5c26284684aa" },
      { "Input", "e5578aea-08d5-4979-a87f-5f6c9a39c15c" },
      { "Layout", "a23dc2b7-5f98-44bd-aede-ddcd6379bb50" },
      { "Navigation", "94a1d940-b725-4176-9dd0-7ff449afb53f" },
      { "Gauges", "3759db19-2532-49e5-94fd-efcc5345f92b" }
    };

    /// <summary>
    /// For a namespace "A.B.Layout" the product is "Layout". A product missing from the table
    /// throws KeyNotFoundException.
    /// </summary>
    private static string GetProduct(object control)
    {
      string ns = control.GetType().Namespace;
      return ns.Substring(ns.LastIndexOf('.') + 1);
    }

    /// <summary>
    /// Calls the control's IControl.TreatAsUnlicensed when LicenseProvider finds neither a licence
    /// nor a current trial for its product.
    /// </summary>
    public static void VerifyLicense(FrameworkElement control)
    {
      Guid guid = new Guid(_productGuids[GetProduct(control)]);
      if (LicenseProvider.GetLicense(guid) == 0)
      {
        IControl unlicensed = control as IControl;
        if (unlicensed != null)
          unlicensed.TreatAsUnlicensed();
      }
    }

    /// <summary>
    /// Shows an "unlicensed version" notice in a popup centred over the element, open while the
    /// element is loaded. Returns the popup.
    /// </summary>
    public static UIElement ShowWarning(FrameworkElement control)
    {
      Border notice = new Border
      {
        Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)),
        Child = new TextBlock
        {
          Text = GetProduct(control) + ": unlicensed version.",
          Foreground = new SolidColorBrush(Colors.White),
          FontSize = 12,
          Margin = new Thickness(10)
        }
      };

      Popup p = new Popup
      {
        AllowsTransparency = true,
        PlacementTarget = control,
        Placement = PlacementMode.Center,
        Child = notice,
        IsOpen = control.IsLoaded
      };
      control.Loaded += (sender, e) => p.IsOpen = true;
      control.Unloaded += (sender, e) => p.IsOpen = false;
      return p;
    }
  }
}
