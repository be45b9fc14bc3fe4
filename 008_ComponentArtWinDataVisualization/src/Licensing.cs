/*
 * Checks a control's license and, when it is unlicensed, opens a half-transparent popup over it
 * with a notice and an activation hyperlink. The last segment of the control's namespace selects
 * both the GUID passed to LicenseProvider and the watermark image name. Popups are kept in a
 * static list, each tagged with its control. Unloading a control closes its popup and re-arms it
 * for the next Loaded event, and a control with no size yet defers the popup to its first
 * SizeChanged. Design mode, matching demo applications and a loadable specific assembly each skip
 * the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using ComponentArt.Win.DataVisualization.Utils;
using System.ComponentModel;

namespace ComponentArt.Win.DataVisualization
{
  public class Licensing
  {
    static Licensing()
    {
      // Keys must exactly match, case included, the last namespace segment of a checked control.
      _productGuids = new Dictionary<string, String>
      {
        { "Charting", "51c9b42a-b7d6-4ee5-a0e2-e2ddb2f0be33" },
        { "Gauges", "a314a98b-9c94-41a7-a0e8-63271b655e9d" },
        { "DataGrids", "43238b2d-ca7e-4d8f-b8b1-a1501dd3e79d" },
        { "Mapping", "d63e214d-40dd-4a4c-88c8-da77efcac6cd" },
        { "TimeNavigator", "10fd7834-fe6b-4368-ab10-8e27599049e2" },
        { "CalcEngine", "1e7d110e-e56a-409c-bfac-3510196506d6" }
    };
    }

    static Dictionary<string, String> _productGuids;
    /// <summary>
    /// Open warning popups, each tagged with its control, shared by every checked control.
    /// </summary>
    static List<Popup> _popups = new List<Popup>();

    /// <summary>
    /// For a namespace "A.B.Gauges" the product is "Gauges". Without a dot, LastIndexOf returns -1,
    /// so the whole namespace is used. A product missing from the table makes the dictionary
    /// indexer throw KeyNotFoundException.
    /// </summary>
    private static Guid GetGuidForControl(object control)
    {
      string ns = control.GetType().Namespace;
      string product = ns.Substring(ns.LastIndexOf('.') + 1);
      return new Guid(_productGuids[product]);
    }


    /// <summary>
    /// When both width and height are zero the control hasn't been laid out, so its position and
    /// center can't be computed yet. It then subscribes to SizeChanged and returns null instead of
    /// a popup.
    /// </summary>
    private static UIElement ShowWarning(FrameworkElement control)
    {
      if (control.ActualHeight == 0 && control.ActualWidth == 0)
      {
        control.SizeChanged += new SizeChangedEventHandler(control_SizeChanged);
        return null;
      }

      string ns = control.GetType().Namespace;
      string product = ns.Substring(ns.LastIndexOf('.')+1);
      // For product "Gauges" this gives "watermark-icon-gauges.png".
      string imageuri = "watermark-icon-" + product.ToLowerInvariant() + ".png";

      ImageSourceConverter c = new ImageSourceConverter();

      Image image = new Image
      {
        Margin = new Thickness(12),
        Width = 30, 
        Height = 30,
        Stretch = Stretch.None, 
        VerticalAlignment = System.Windows.VerticalAlignment.Center, 
        HorizontalAlignment = System.Windows.HorizontalAlignment.Center
      };

      // If the image resource can't be resolved, the exception is swallowed and the image stays
      // empty; the notice still shows.
      try
      {
        image.Source = c.ConvertFromString("pack://application:,,,/ComponentArt.Win.DataVisualization.Common;component/Assets/images/" + imageuri) as ImageSource;
      }
      catch 
      {
      }

      // Alpha 128 makes the black background half transparent; the two Auto columns put the icon
      // to the left of the text.
      Grid g = new Grid() {Background = new SolidColorBrush(Color.FromArgb(128, 0,0,0))};
      g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
      g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

      g.Children.Add(image);

      StackPanel right = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(5, 10, 10, 10) };
      right.Children.Add(new TextBlock() { Text = "ComponentArt " + product + ": unlicensed version.", Foreground = new SolidColorBrush(Colors.White), FontSize = 12 });
      Hyperlink hl = new Hyperlink(new Run("Activate product.")) { NavigateUri = new Uri("http://www.vendor.example/store/productactivation.aspx"), Foreground = new SolidColorBrush(Colors.White), FontSize = 12 };
      hl.Click += new RoutedEventHandler(hl_Click);
      right.Children.Add(new ContentControl() { Content = hl});

      Grid.SetColumn(right, 1);

      g.Children.Add(right);

      // Gets the control's position within its root visual; if no root is found, the origin is
      // used instead.
      var r = ComponentArt.Win.DataVisualization.Utils.Visual.RootVisual(control);
      var offset = (r != null ? control.TransformToVisual(r).Transform(new Point(0, 0)) : new Point(0, 0));

      // Subtracts 120 and 25 from the control's center. A control at (100,50) sized 400x300 gives
      // offsets 100+200-120 = 180 and 50+150-25 = 175. Tag links the popup to its control so
      // control_Unloaded can find it.
      Popup p = new Popup() { AllowsTransparency = true, 
        HorizontalOffset = offset.X + control.ActualWidth / 2 - 120, 
        VerticalOffset = offset.Y + control.ActualHeight / 2 - 25, Child = g, Tag = control, IsOpen = true };

      // Each shown popup adds one Unloaded handler, and the handler removes itself when it runs.
      control.Unloaded += new RoutedEventHandler(control_Unloaded);

      _popups.Add(p);

      return p;
    }

    static void hl_Click(object sender, RoutedEventArgs e)
    {
      Hyperlink hl = (Hyperlink)sender;
      // Process.Start passes the URI to the system's default handler.
      Process.Start(hl.NavigateUri.ToString());
    }

    /// <summary>
    /// Unsubscribes first so each deferral tries only once; if the size is still zero, ShowWarning
    /// subscribes again.
    /// </summary>
    static void control_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      FrameworkElement c = sender as FrameworkElement;
      c.SizeChanged -= new SizeChangedEventHandler(control_SizeChanged);
      ShowWarning(c);
    }

    /// <summary>
    /// Only the first popup tagged with this control is removed and closed. A Loaded handler is
    /// added only when a popup was found, and it rebuilds the warning when the control is loaded
    /// again.
    /// </summary>
    private static void control_Unloaded(object sender, RoutedEventArgs e)
    {
      FrameworkElement c = sender as FrameworkElement;
      c.Unloaded -= new RoutedEventHandler(control_Unloaded);

      for (int i = 0; i < _popups.Count; i++)
      {
        if (_popups[i].Tag == sender)
        {
          Popup p = _popups[i];
          _popups.RemoveAt(i);
          p.IsOpen = false;
          c.Loaded += new RoutedEventHandler(control_Loaded);
          return;
        }
      }
    }

    /// <summary>
    /// Unsubscribes, then rebuilds the popup at the control's current position.
    /// </summary>
    private static void control_Loaded(object sender, RoutedEventArgs e)
    {
      FrameworkElement c = sender as FrameworkElement;
      c.Loaded -= new RoutedEventHandler(control_Loaded);
      ShowWarning(sender as FrameworkElement);
    }


    /// <summary>
    /// Verifies the license for a component.
    /// </summary>
    /// <param name="control">The component instance to check.</param>
    public static void VerifyLicense(FrameworkElement control)
    {
      VerifyLicense(control, LicenseLevel.InTrial);
    }

    /// <summary>
    /// Verifies the license for a component.
    /// </summary>
    /// <param name="control">The component instance to check.</param>
    /// <param name="level">The level to check for.</param>
    public static void VerifyLicense(FrameworkElement control, LicenseLevel level)
    {
      // These early returns all come before any license lookup, so the skipped cases never reach
      // GetGuidForControl.
      if (DesignerProperties.GetIsInDesignMode(control))
        return;

      if (Application.Current != null)
      {
        string nm = Application.Current.GetType().FullName;

        if (nm.StartsWith("ComponentArt.") && nm.Contains(".Demos"))
          return;
      }

      try
      {
        // Assembly.Load throws when the assembly can't be found, and the catch lets the check
        // continue; a successful load skips the check.
        if (System.Reflection.Assembly.Load("ComponentArt.DashboardServer.InterDomainData") != null)
          return;
      }
      catch
      {
      }

      // An unlisted namespace makes GetGuidForControl throw here, and the exception reaches the
      // caller.
      bool licensed = LicenseProvider.IsLicensed(GetGuidForControl(control), level);
      if (!licensed)
        ShowWarning(control);
    }
  }
}
