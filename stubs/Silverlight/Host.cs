// Stand-in for the Silverlight plug-in host (System.Windows.Deployment, SilverlightHost and
// Application.Host/RootVisual), not part of the product. The WPF application plays the plug-in:
// the root visual is what the application sets (else its main window), the plug-in's content
// area is that root visual, and the source is the folder the application runs from.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace System.Windows
{
  /// <summary>Silverlight's deployment object; only Current (and its dispatcher) is used.</summary>
  public sealed class Deployment : DependencyObject
  {
    static Deployment _current;

    public static Deployment Current
    {
      get { return _current ?? (_current = new Deployment()); }
    }

    /// <summary>The application's UI dispatcher, whichever thread first asked for Current.</summary>
    public new Dispatcher Dispatcher
    {
      get { return Application.Current != null ? Application.Current.Dispatcher : base.Dispatcher; }
    }
  }

  public sealed class SilverlightHost
  {
    internal SilverlightHost(Application application)
    {
      Content = new Content(application);
      Settings = new Settings();
    }

    /// <summary>Where the application was served from: here, the folder it runs from.</summary>
    public Uri Source
    {
      get { return new Uri(AppDomain.CurrentDomain.BaseDirectory); }
    }

    public Content Content { get; private set; }
    public Settings Settings { get; private set; }
  }

  /// <summary>The plug-in's content area: the size of the application's root visual.</summary>
  public sealed class Content
  {
    readonly Application _application;

    internal Content(Application application)
    {
      _application = application;
    }

    public double ActualWidth
    {
      get { var root = _application.RootVisual as FrameworkElement; return root != null ? root.ActualWidth : 0; }
    }

    public double ActualHeight
    {
      get { var root = _application.RootVisual as FrameworkElement; return root != null ? root.ActualHeight : 0; }
    }
  }

  /// <summary>Plug-in settings; a WPF window is never a windowless plug-in.</summary>
  public sealed class Settings
  {
    public bool Windowless { get { return false; } }
  }

  public static partial class SilverlightExtensions
  {
    static readonly ConditionalWeakTable<Application, UIElement> _rootVisuals = new ConditionalWeakTable<Application, UIElement>();
    static readonly ConditionalWeakTable<Application, SilverlightHost> _hosts = new ConditionalWeakTable<Application, SilverlightHost>();

    extension(Application application)
    {
      /// <summary>The application's root element: the one it set, else its main window.</summary>
      public UIElement RootVisual
      {
        get
        {
          UIElement root;
          return _rootVisuals.TryGetValue(application, out root) ? root : application.MainWindow;
        }
        set
        {
          _rootVisuals.Remove(application);
          _rootVisuals.Add(application, value);
        }
      }

      public SilverlightHost Host
      {
        get { return _hosts.GetValue(application, a => new SilverlightHost(a)); }
      }
    }
  }
}
