/*
 * Stand-alone helpers: copying a DoubleCollection, reading a BitmapImage's Uri, finding the root
 * visual, rebasing an icon Uri onto a base path, reflection-based cloning of DependencyObjects,
 * reverse dictionary lookup and lazy tree walks driven by a child selector. GetEffectiveIconSource
 * relies on UriSource, and Clone recurses into nested DependencyObjects when deep is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ComponentArt.Silverlight.UI.Utils {
	public static partial class Tools {
	  /// <summary>
	  /// Copies the values in order into a new collection, so edits to one leave the other
	  /// unchanged; a null source gives null.
	  /// </summary>
	  public static DoubleCollection duplicate(this DoubleCollection source) {
		if (source == null)
		{
			return null;
		}
	  
		DoubleCollection collection = new DoubleCollection();
		foreach(double item in source)
		{
			collection.Add(item);
		}

		return collection;
	  }

	  /// <summary>
	  /// The cast requires a BitmapImage; any other ImageSource type throws InvalidCastException.
	  /// </summary>
	  public static Uri UriSource(this ImageSource img) {
		if (img == null)
		{
			return null;
		}
	  
		return ((BitmapImage)img).UriSource;
	  }

	  /// <summary>
	  /// Returns null when there is no current Application or its RootVisual is not set yet.
	  /// </summary>
	  public static UIElement GetRootVisual()
	  {
		if (System.Windows.Application.Current != null && 
		    System.Windows.Application.Current.RootVisual != null)
		{
			return System.Windows.Application.Current.RootVisual;
		}
	  
		return null;
	  }

	  /// <summary>
	  /// With no base, iconSource is returned as is; otherwise the base string and the image's Uri
	  /// string are joined, adding '/' only when neither side has one, so "Icons" and "save.png"
	  /// give "Icons/save.png". An empty image string yields null.
	  /// </summary>
	  public static ImageSource GetEffectiveIconSource(this ImageSource iconSource, Uri baseIconSource) {
		if (iconSource == null)
		{
			return null;
		}

		ImageSource icon = null;

		if (baseIconSource != null)
		{
			string resourceBase = baseIconSource.OriginalString;
			string imageSource = UriSource(iconSource).ToString();

			if (imageSource.Length > 0)
			{
				//Dash workaround
				if (resourceBase[resourceBase.Length - 1] != '/' && imageSource[0] != '/')
				{
					resourceBase += '/';
				}
			
				icon = new BitmapImage(new Uri(resourceBase + imageSource, UriKind.RelativeOrAbsolute));  	
			}
		}
		else
		{
			icon = iconSource;
		}

		return icon;
	  }

	  /// <summary>
	  /// Creates an instance of the runtime type through its parameterless constructor and copies
	  /// in two passes. First, public static DependencyProperty fields on the type and its bases,
	  /// stopping before the class that derives directly from DependencyObject: NameProperty is
	  /// skipped, DependencyObject values are cloned when deep is true, and other non-null values
	  /// are copied except the listed read-only or layout properties. Second, readable, writable,
	  /// non-indexed CLR properties with non-null values, other than Name and Parent, that are
	  /// neither arrays nor DependencyObjects.
	  /// </summary>
	  public static T Clone<T>(this T source, bool deep) where T : DependencyObject {
	   Type sourceType = source.GetType();
	   T target = (T)Activator.CreateInstance(sourceType);
	   const BindingFlags searchmode = BindingFlags.Public | BindingFlags.Static;
	   Type currentSourceType = sourceType;
	   FieldInfo[] fields;
	   DependencyProperty dp;
	   while (currentSourceType.BaseType != typeof(DependencyObject))
	   {
		fields = currentSourceType.GetFields(searchmode);
		for (int i = 0; i < fields.Length; i++)
		{
			dp = fields[i].GetValue(source) as DependencyProperty;
			if (dp != null &&
				// Exclude those properties we don't want to clone
				fields[i].Name != "NameProperty")
			{
				DependencyObject child = source.GetValue(dp) as DependencyObject;
				if (child != null && deep)
				{
					target.SetValue(dp, child.Clone(true));
				}
				else
				{
				        if (fields[i].Name != "CountProperty" &&
                                            fields[i].Name != "GeometryTransformProperty" && 
                                            fields[i].Name != "ActualWidthProperty" && 
                                            fields[i].Name != "ActualHeightProperty" && 
                                            fields[i].Name != "MaxWidthProperty" &&
                                            fields[i].Name != "MaxHeightProperty" &&
                                            fields[i].Name != "StyleProperty" &&
                                            fields[i].Name != "PixelWidthProperty" &&
                                            fields[i].Name != "PixelHeightProperty" &&
                    		        source.GetValue(dp) != null)
                                {
					target.SetValue(dp, source.GetValue(dp));
				}
				}
			}
		}
		currentSourceType = currentSourceType.BaseType;
	   }

	   PropertyInfo[] infos = sourceType.GetProperties();
	   for (int i = 0; i < infos.Length; i++)
	   {
		if(infos[i].Name != "Name" &&
		   infos[i].Name != "Parent" &&
		   infos[i].CanRead &&
		   infos[i].CanWrite &&
		   !infos[i].PropertyType.IsArray &&
		   !infos[i].PropertyType.IsSubclassOf(typeof(DependencyObject)) &&
		   infos[i].GetIndexParameters().Length == 0 &&
		   infos[i].GetValue(source, null)!=null && infos[i].GetValue(source, null) != (object)0 && infos[i].GetValue(source, null) != (object)0.0 && infos[i].GetValue(source, null) != (object)0.0f)
		{
		    	if (infos[i].GetValue(source, null) != null)
			      infos[i].SetValue(target, infos[i].GetValue(source, null), null);
		} else if (infos[i].PropertyType.GetInterface("IList", true) != null)
		{
			// A property that fails the copy test but whose type implements IList, such as a
			// read-only collection, has its items added to the target's existing collection, each
			// cloned first when deep is true.
			int count = (int)infos[i].PropertyType.InvokeMember("get_Count", BindingFlags.InvokeMethod, null, infos[i].GetValue(source, null), null);
			for (int j=0; j < count; j++)
			{
				object o = infos[i].PropertyType.InvokeMember("get_Item", BindingFlags.InvokeMethod, null, infos[i].GetValue(source, null), new object[] { j });
				DependencyObject childO = o as DependencyObject;
				if (childO != null && deep)
				{
					o = childO.Clone(true);
				}
				infos[i].PropertyType.InvokeMember("Add", BindingFlags.InvokeMethod, null, infos[i].GetValue(target, null), new object[] { o });
			}
		}
	   }
	   return target;
	  }
	  
		/// <summary>
		/// skip counts matches to pass over in enumeration order: for {a:1, b:2, c:1}, value 1 and
		/// skip 1, a is passed and c is returned; fewer matches give default(T).
		/// </summary>
		public static T KeyFromValue<T, T1>(this Dictionary<T, T1> dict, T1 value, int skip) {
			 foreach (KeyValuePair<T, T1> kvPair in dict) {
				  if (kvPair.Value.Equals(value)) {
						skip--;
						if (skip < 0) {
							 return kvPair.Key;
						}
				  }
			 }
			 return default(T);
		}
	  
	  public static T KeyFromValue<T, T1>(this Dictionary<T, T1> dict, T1 value) {
			return KeyFromValue(dict, value, 0);
		}
	
	  /// <summary>
	  /// Lazy pre-order walk; items are pushed in reverse so they pop off in their original order.
	  /// Roots [A, B] with A's children [C, D] give A, C, D, B.
	  /// </summary>
	  public static IEnumerable<T> WalkHierarchyDepthFirst<T>(this IEnumerable<T> root, Func<T, IEnumerable<T>> collection)
	  {
		if (root != null) {
			Stack<T> frontier = new Stack<T>(root.Cast<T>().Reverse());
			while(frontier.Count>0)
			{
				T current=frontier.Pop();
				yield return current;
				foreach (T child in collection(current).Cast<T>().Reverse())
					frontier.Push(child);
			}
		}
	  }
	  
	  /// <summary>
	  /// Level-order walk: the same tree gives A, B, C, D, and a null root yields nothing.
	  /// </summary>
	  public static IEnumerable<T> WalkHierarchyBreadthFirst<T>(this IEnumerable<T> root, Func<T, IEnumerable<T>> collection)
	  {
		if (root != null) {
			Queue<T> frontier = new Queue<T>(root);
			while(frontier.Count>0)
			{
				T current=frontier.Dequeue();
				yield return current;
				foreach (T child in collection(current))
					frontier.Enqueue(child );
			}
		}
	  }

	  
	  /// <summary>
	  /// Returns the delegate unchanged, which gives a lambda written at the call site the type
	  /// Action.
	  /// </summary>
	  public static Action Action(Action action)
	  {
		return action;
	  }
	  
	  public static CommonPopup CreatePopup()
	  {
		return new CommonPopup();
	  }

	}
}
