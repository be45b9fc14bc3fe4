/*
 * Keeps an ordered list of theme resources. Slot 0 holds the base resource and slot 1 the main
 * source. Lookups by type or key go to Theming together with this theme.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

namespace ComponentArt.Silverlight.UI
{
  [ContentProperty("Resources")]
	public class Theme
	{
	  /// <summary>
	  /// Created on first read of Resources, so callers never see a null list.
	  /// </summary>
	  private ObservableCollection<ThemeResource> _resources;

    public Uri BaseSource
    {
      get
      {
        if(Resources.Count <= 0 || Resources[0] == null)
        {
          return null;
        }
        return Resources[0].Uri;
      }
      set
      {
        // Replaces slot 0 instead of inserting, so entries after it keep their indexes.
        if (Resources.Count > 0)
        {
          Resources[0] = new ThemeResource()
          {
            Uri = value
          };
        }
        else
        {
          Resources.Add(new ThemeResource()
          {
            Uri = value
          });
        }
      }
    }

    public Uri Source
    {
      get
      {
        if (Resources.Count <= 1)
        {
          return null;
        }
        return Resources[1].Uri;
      }
      set
      {
        if(Resources.Count == 0)
        {
          // A null placeholder keeps slot 0 free for BaseSource, so the new entry lands at index
          // 1, and BaseSource then reads null.
          Resources.Add(null);
        }
        if(Resources.Count == 1)
        {
          Resources.Add(new ThemeResource() { Uri = value});
          return;
        }
        // With two or more entries this inserts rather than replaces: the old slot 1 moves to
        // index 2 and stays in the list.
        Resources.Insert(1, new ThemeResource() { Uri = value });
      }
    }

    public ObservableCollection<ThemeResource> Resources
    {
      get
      {
        if (_resources == null)
        {
          _resources = new ObservableCollection<ThemeResource>();
        }
        return _resources;
      }    
    }

    public Theme()
    {
    }

    public Theme(string sSource)
    {
      Source = new Uri(sSource);
    }

    public object GetResource(Type oType)
    {
      return Theming.GetResource(this, oType);
    }

    public object GetResource(string sKey)
    {
      return Theming.GetResource(this, sKey);
    }
	}
}
