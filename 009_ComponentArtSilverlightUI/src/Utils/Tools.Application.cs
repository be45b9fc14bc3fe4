using System;
using System.Linq;
using System.Windows;
namespace ComponentArt.Silverlight.UI.Utils
{
  public static partial class Tools
  {
    /// <summary>
    /// Gets a value indicating where the Silverlight plugin was served from.
    /// Potential sources include: local file(file), local network(file), internet - HTTP(http), internet - HTTPS(https).
    /// </summary>
    /// <value>
    /// The Uri of the location the plugin was served from.
    /// </value>
    public static Uri ApplicationSource
    {
      // Reads Application.Current without a null check, so this fails when no application is
      // running.
      get
      {
        return Application.Current.Host.Source;
      }
    }
  }
}
