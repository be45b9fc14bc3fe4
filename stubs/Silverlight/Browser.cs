// Stand-in for Silverlight's System.Windows.Browser (the HTML bridge), not part of the product.
// There is no browser here: HtmlPage.IsEnabled is false and, as in a plug-in whose HTML bridge is
// off, reaching the page (Document, Window, Plugin, BrowserInformation) throws
// InvalidOperationException. Elements made by code hold their properties, attributes, styles and
// children in memory; there is no script engine.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
  public static class HtmlPage
  {
    public static bool IsEnabled { get { return false; } }

    public static HtmlDocument Document { get { throw Disabled(); } }
    public static HtmlWindow Window { get { throw Disabled(); } }
    public static HtmlElement Plugin { get { throw Disabled(); } }
    public static BrowserInformation BrowserInformation { get { throw Disabled(); } }

    public static void RegisterScriptableObject(string scriptKey, object instance)
    {
      throw Disabled();
    }

    static InvalidOperationException Disabled()
    {
      return new InvalidOperationException("The HTML bridge is not available: the application runs outside a browser.");
    }
  }

  public class ScriptObject
  {
    readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

    /// <summary>
    /// This returns only values stored earlier through SetProperty. Silverlight instead reads the
    /// property from the live script object, so a value that the page itself set is never seen
    /// here.
    /// </summary>
    public virtual object GetProperty(string name)
    {
      object value;
      return _properties.TryGetValue(name, out value) ? value : null;
    }

    public virtual void SetProperty(string name, object value)
    {
      _properties[name] = value;
    }

    public virtual object Invoke(string name, params object[] args)
    {
      throw new NotSupportedException("No script engine: cannot invoke " + name + ".");
    }
  }

  public class HtmlObject : ScriptObject
  {
    readonly Dictionary<string, List<EventHandler<HtmlEventArgs>>> _events = new Dictionary<string, List<EventHandler<HtmlEventArgs>>>();

    /// <summary>
    /// Handlers are only stored. Nothing in this stub ever raises them, whereas Silverlight calls
    /// them when the browser fires the named DOM event.
    /// </summary>
    public bool AttachEvent(string eventName, EventHandler<HtmlEventArgs> handler)
    {
      List<EventHandler<HtmlEventArgs>> list;
      if (!_events.TryGetValue(eventName, out list))
        _events[eventName] = list = new List<EventHandler<HtmlEventArgs>>();
      list.Add(handler);
      return true;
    }

    public void DetachEvent(string eventName, EventHandler<HtmlEventArgs> handler)
    {
      List<EventHandler<HtmlEventArgs>> list;
      if (_events.TryGetValue(eventName, out list))
        list.Remove(handler);
    }
  }

  public class HtmlElement : HtmlObject
  {
    readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();
    readonly Dictionary<string, string> _styles = new Dictionary<string, string>();
    readonly List<HtmlElement> _children = new List<HtmlElement>();

    public HtmlElement(string tagName)
    {
      TagName = tagName;
    }

    public string TagName { get; private set; }
    public HtmlElement Parent { get; private set; }
    public IList<HtmlElement> Children { get { return _children.AsReadOnly(); } }

    public string Id
    {
      get { return GetAttribute("id") ?? GetProperty("id") as string; }
      set { SetAttribute("id", value); }
    }

    public void AppendChild(HtmlElement element)
    {
      if (element.Parent != null)
        element.Parent.RemoveChild(element);
      _children.Add(element);
      element.Parent = this;
    }

    public void RemoveChild(HtmlElement element)
    {
      if (_children.Remove(element))
        element.Parent = null;
    }

    public string GetAttribute(string name)
    {
      string value;
      return _attributes.TryGetValue(name, out value) ? value : null;
    }

    public void SetAttribute(string name, string value)
    {
      _attributes[name] = value;
    }

    public string GetStyleAttribute(string name)
    {
      string value;
      return _styles.TryGetValue(name, out value) ? value : null;
    }

    public void SetStyleAttribute(string name, string value)
    {
      _styles[name] = value;
    }
  }

  public class HtmlDocument : HtmlObject
  {
    public HtmlDocument(Uri documentUri)
    {
      DocumentUri = documentUri;
      DocumentElement = new HtmlElement("html");
      Body = new HtmlElement("body");
      DocumentElement.AppendChild(Body);
    }

    public Uri DocumentUri { get; private set; }
    public HtmlElement DocumentElement { get; private set; }
    public HtmlElement Body { get; private set; }

    public HtmlElement CreateElement(string tagName)
    {
      return new HtmlElement(tagName);
    }

    public HtmlElement GetElementById(string id)
    {
      var pending = new Stack<HtmlElement>();
      pending.Push(DocumentElement);
      while (pending.Count > 0)
      {
        var element = pending.Pop();
        if (element.Id == id)
          return element;
        foreach (var child in element.Children)
          pending.Push(child);
      }
      return null;
    }
  }

  public class HtmlWindow : HtmlObject
  {
    public object Eval(string code)
    {
      throw new NotSupportedException("No script engine: cannot evaluate script.");
    }

    public void Navigate(Uri navigateToUri)
    {
      throw new NotSupportedException("No browser window to navigate.");
    }
  }

  public class HtmlEventArgs : EventArgs
  {
    public HtmlEventArgs(ScriptObject eventObject)
    {
      EventObject = eventObject;
    }

    public ScriptObject EventObject { get; private set; }
    public bool DefaultPrevented { get; private set; }

    public void PreventDefault()
    {
      DefaultPrevented = true;
    }
  }

  public sealed class BrowserInformation
  {
    public BrowserInformation(string userAgent)
    {
      UserAgent = userAgent;
    }

    public string UserAgent { get; private set; }
  }

  public static class HttpUtility
  {
    public static string UrlDecode(string url)
    {
      return System.Net.WebUtility.UrlDecode(url);
    }
  }

  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
  public sealed class ScriptableMemberAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ScriptableTypeAttribute : Attribute
  {
  }
}
