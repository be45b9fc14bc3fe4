using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI
{
  /// <summary>
  /// One dragged data item and the element that shows it in the drag popup.
  /// </summary>
  public class DragDropItem
  {
    /// <summary>The item is shown through the given template.</summary>
    public DragDropItem(object item, DataTemplate dataTemplate)
    {
      VisualControl = new ContentControl { Content = item, ContentTemplate = dataTemplate };
    }

    /// <summary>
    /// The item is shown through the template its host control picks for it (its ContentTemplate
    /// or ContentTemplateSelector).
    /// </summary>
    public DragDropItem(object item, FrameworkElement visualControl)
    {
      var preview = new ContentControl { Content = item };
      var host = visualControl as ContentControl;
      if (host != null)
      {
        preview.ContentTemplate = host.ContentTemplate;
        preview.ContentTemplateSelector = host.ContentTemplateSelector;
      }
      var presenter = visualControl as ContentPresenter;
      if (presenter != null)
      {
        preview.ContentTemplate = presenter.ContentTemplate;
        preview.ContentTemplateSelector = presenter.ContentTemplateSelector;
      }
      VisualControl = preview;
    }

    public FrameworkElement VisualControl { get; private set; }
  }
}
