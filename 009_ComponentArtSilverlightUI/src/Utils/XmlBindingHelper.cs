using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Net;


namespace ComponentArt.Silverlight.UI.Utils {
  /// <summary>
  /// Converts XML data to .NET objects in order to enable databinding to XML data source
  /// </summary>
  public class XmlBindingHelper {
    /// <summary>
    /// Set only by ConvertXml. Node type names are resolved against this assembly, so every mapped
    /// type must live in the assembly that called ConvertXml, not in this one.
    /// </summary>
    private Assembly callingAssembly;

    /// <summary>
    /// The Node map process is used for Converting XML data schema to .NET type name
    /// </summary>
    /// <value>The node map.</value>
    public CustomNodeMappingCollection NodeMap { get; set; }

    /// <summary>
    /// The Attribute map is used for Converting XML attrbute names to .NET property names
    /// </summary>
    /// <value>The attr map.</value>
    public CustomAttributeMappingCollection AttrMap { get; set; }

    /// <summary>
    /// Property to specify the Xml data as string for process
    /// </summary>
    /// <value>The loaded XML.</value>
    public string LoadedXml { get; set; }

    /// <summary>
    /// Property to specify the property name of the .NET object where converted XML data is added
    /// </summary>
    /// <value>The items property.</value>
    public string ItemsProperty { get; set; }

    /// <summary>
    /// Property to specify the method name for add converted items
    /// </summary>
    /// <value>The add method.</value>
    public string AddMethod { get; set; }

    /// <summary>
    /// Property to specify the property name for XML data Attributes for elements
    /// </summary>
    /// <value>The attributes dictionary.</value>
    public string AttributesDictionary { get; set; }

    /// <summary>
    /// Property to specify the characters that split a node mapping into a property name and a value
    /// </summary>
    /// <value>The N t_ splitter.</value>
    public char[] NtA_Splitter { get; set; }

    /// <summary>
    /// Event to be raised when loading of Xml completed
    /// </summary>
    public event RoutedEventHandler XmlLoaded;
    /// <summary>
    /// Event to be raised when failed to load Xml
    /// </summary>
    public event RoutedEventHandler XmlLoadFailed;


    /// <summary>
    /// Initializes a new instance of the <see cref="XmlBindingHelper"/> class.
    /// </summary>
    public XmlBindingHelper() {
      // These defaults are member names looked up by reflection while building the tree. Each
      // parent type needs an "Items" property whose collection has an "Add" method. Attributes
      // with no matching property go to an "Attributes" dictionary if the type has one.
      ItemsProperty = "Items";
      AddMethod = "Add";
      AttributesDictionary = "Attributes";
      // A node mapping's second entry is split here. With "Text=Hello", kv is ["Text", "Hello"]
      // and Text is set to "Hello". A bare "Text" leaves kv with one entry.
      NtA_Splitter = new char[] {'='};
    }

    /// <summary>
    /// Loads the XML file.
    /// </summary>
    /// <param name="xmlFile">The name of XML file.</param>
    public void LoadXmlFile(string xmlFile) {
      // Only text that starts exactly with the "<?xml" declaration counts as inline XML. Anything
      // else is taken as a packaged resource or, failing that, a web address.
      if (xmlFile.StartsWith("<?xml")) {
        LoadedXml = xmlFile;
        RaiseEvent(XmlLoaded, new RoutedEventArgs());
      } else if (xmlFile.StartsWith("pack://") || xmlFile.Contains(";component")) {
        StreamResourceInfo ri = Application.GetResourceStream(new Uri(xmlFile, UriKind.RelativeOrAbsolute));
        using (StreamReader sr = new StreamReader(ri.Stream))
        using (XmlReader reader = XmlReader.Create(sr)) {
          reader.MoveToContent();
          // MoveToContent skips to the root element, so ReadOuterXml keeps only the root's markup.
          // The declaration and any leading comments are dropped.
          LoadedXml = reader.ReadOuterXml().ToString();
        }
        RaiseEvent(XmlLoaded, new RoutedEventArgs());
      } else {
        // This branch is asynchronous: the method returns before the download ends, and XmlLoaded
        // or XmlLoadFailed comes later from XmlFileLoaded. The inline and resource branches raise
        // XmlLoaded before returning. Their exceptions reach the caller and raise no
        // XmlLoadFailed.
        WebClient client = new WebClient();
        client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(XmlFileLoaded);
        Uri uri = new Uri(xmlFile, UriKind.RelativeOrAbsolute);
        client.DownloadStringAsync(uri);
      }
    }

    /// <summary>
    /// Handles the DownloadStringCompleted event of the client.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Net.DownloadStringCompletedEventArgs"/> instance containing the event data.</param>
    public void XmlFileLoaded(object sender, DownloadStringCompletedEventArgs e) {
      // Result is read only when Error is null, because reading it after a failed download throws.
      if (e.Error == null) {
        LoadedXml = e.Result;
        RaiseEvent(XmlLoaded, new RoutedEventArgs());
      } else
        RaiseEvent(XmlLoadFailed, new RoutedEventArgs());
    }

    /// <summary>
    /// Raises the event.
    /// </summary>
    /// <param name="handler">The handler.</param>
    /// <param name="args">The args.</param>
    private void RaiseEvent(RoutedEventHandler handler, RoutedEventArgs args) {
      // With no subscribers the delegate is null, and invoking it would throw.
      if (handler != null) {
        handler(this, args);
      }
    }

    /// <summary>
    /// This method converts a an XML to an object using node and attribute mapping classes defined as NodeMap and AttributeMap
    /// properties of this instance.
    /// </summary>
    /// <param name="xml">The XML.</param>
    /// <returns></returns>
    public object ConvertXml(string xml) {
      // Must run in this public entry point so it names the caller's assembly. ConvertUsingNodeMap
      // depends on the field being set first.
      callingAssembly = Assembly.GetCallingAssembly();
      // A null argument reuses LoadedXml, e.g. after LoadXmlFile has raised XmlLoaded.
      if (xml != null) {
        LoadedXml = xml;
      }
      return ConvertUsingNodeMap(LoadedXml);
    }


    /// <summary>
    /// This method maps an XML to a map using a NodeMap and AttributeMap.
    /// </summary>
    /// <param name="xml">The XML.</param>
    /// <returns></returns>
    internal object ConvertUsingNodeMap(string xml) {
      // With nothing loaded, callers get a bare Object rather than null.
      if (xml == null) {
        return new Object();
      }

      // create an XML reader
      XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml));

      // declare some variables
      string[] arr;
      string attrName;
      string[] kv;
      Object topObj = new Object();

      // The top of the stack is always the parent of the next element read. The root goes in
      // first.
      Stack<Object> objStack = new Stack<object>();
      Object obj = new Object();
      Type type, colType;
      MethodInfo miPropGet, miColAdd;
      PropertyInfo pi;
      object colInst;
      // Property and object waiting for the inner text of the current element.
      PropertyInfo textPi = null;
      object textObj = null;

      // for counting elements iterated over so far (for debugging)
      Int32 j = 0;

      using (reader) {
        // Read first Node
        do {
          // Skips the declaration, whitespace and comments up to the root element.
          reader.Read();
        } while (reader.NodeType != XmlNodeType.Element);

        // instantiate an object for the topmost Node in the Xml, push it to the object stack.
        arr = NodeMap.lookupNode(reader.Name);
        // lookupNode gives [0] a type name and an optional [1] property mapping. Passing true for
        // throwOnError makes an unknown name throw TypeLoadException.
        if (callingAssembly.GetType(arr[0], true) != null) {
          type = callingAssembly.GetType(arr[0], true);
        } else {
          type = null;
          return null;
        }
        // Each mapped type needs a public parameterless constructor.
        obj = Activator.CreateInstance(type);
        // the object we return is passed to the caller
        topObj = obj;
        // The root is pushed but added to no collection; it is the return value.
        objStack.Push(obj);

        // create an attribute add delegate to hook up with dictionary<> inside
        AttributeAddDelegate AttrDelegate;


        // descend the tree starting with the first item
        while (reader.Read()) {
          // Only elements and end tags drive the tree. Text may fill a mapped property; comments
          // and other nodes are passed over.
          switch (reader.NodeType) {
            case XmlNodeType.Element:
              textPi = null;
              // map the node name to a .NET type
              arr = NodeMap.lookupNode(reader.Name);
              if (callingAssembly.GetType(arr[0], true) != null) {
                type = callingAssembly.GetType(arr[0], true);
              } else {
                type = null;
                return null;
              }
              // create an object using Activator class - for later addition to Collection.Add method
              obj = Activator.CreateInstance(type);

              // This loop assigns values from Node to property of the object using Activator class.
              // if the XML we are processing has items in node like:
              // <KeyValuePair value="wml.widgets.box">Test Hello</KeyValuePair>
              // this will correctly assign Test Hello to the property defined with attribute Items="Text" in NodeMap dictionary
              if (arr.Length > 1) {
                kv = arr[1].Split(NtA_Splitter);  // split the string value.
                attrName = AttrMap.lookupAttr(kv[0]);  // also parse it via attributean map
                if (type.GetProperty(attrName) != null) {
                  if (kv.Length > 1) {
                    pi = type.GetProperty(attrName);
                    // The mapped value is set before the attributes are read, so an attribute
                    // naming the same property overrides it.
                    pi.SetValue(obj, ConvertValue(kv[1], pi), null);
                  } else {
                    // The element's inner text follows as its own node and is assigned there.
                    textPi = reader.IsEmptyElement ? null : type.GetProperty(attrName);
                    textObj = obj;
                  }
                }
              }
              // the following handles attributes on the Nodes of the XmlSource and assigns values to the properties accordingly
              if (reader.HasAttributes) {
                // Each attribute is renamed through AttrMap, then set on a real property if one
                // exists, else added to the Attributes dictionary as a string pair. If neither
                // exists, it is dropped.
                for (int jj = 0; jj < reader.AttributeCount; jj++) {
                  reader.MoveToAttribute(jj);
                  attrName = AttrMap.lookupAttr(reader.Name);
                  // we are using Dictionary flag, and call add method of dictionary property to add attributes right away, dynamically !
                  // grab the property - pi.PropertyType will most likely be System.Collections.Dict<String,String>
                  PropertyInfo pi2 = type.GetProperty(AttributesDictionary);

                  if (type.GetProperty(attrName) != null) {
                    // the control has an actual property for the name of Node.Attribute: Width="100", Height="200",
                    pi = type.GetProperty(attrName);
                    pi.SetValue(obj, ConvertValue(reader.Value, pi), null);
                  } else if (type.GetProperty(AttributesDictionary) != null) {
                    // the control has a "Attributes" dictionary with Strings for key and value.
                    //pi2.PropertyType will most likely be System.Collections.Dict<String,String>
                    pi = type.GetProperty(AttributesDictionary);
                    // The Add method must take (string, string) to match AttributeAddDelegate, as
                    // Dictionary<string,string>.Add does. CreateDelegate with throwOnBindFailure
                    // true throws otherwise.
                    miColAdd = pi.PropertyType.GetMethod(AddMethod);
                    // call getter
                    miPropGet = pi.GetGetMethod();
                    colInst = miPropGet.Invoke(obj, null);
                    AttrDelegate = (AttributeAddDelegate)Delegate.CreateDelegate(typeof(AttributeAddDelegate), colInst, miColAdd, true);

                    AttrDelegate(attrName, reader.Value.ToString());
                  }

                }
                // Returns the reader from the last attribute to the element, so IsEmptyElement and
                // the next Read see the element itself.
                reader.MoveToElement();
              }

              // after common and specific stuff has been done, add the object
              // to the items collection of the parent object
              pi = objStack.Peek().GetType().GetProperty(ItemsProperty);
              miPropGet = pi.GetGetMethod();
              colInst = miPropGet.Invoke(objStack.Peek(), null);

              // and call "Add" method on that ...
              colInst.GetType().InvokeMember(AddMethod, BindingFlags.InvokeMethod, null, colInst, new object[] { obj }); // add it to the collection instance !)

              j++;

              // if the node is not empty, push
              // the current object onto the stack.
              if (!reader.IsEmptyElement) {
              // A self-closing element like <X/> produces no EndElement, so pushing it would leave
              // the stack unbalanced on the next Pop.
              objStack.Push(obj);
              }
              break;
            case XmlNodeType.Text:
              if (textPi != null) {
                textPi.SetValue(textObj, ConvertValue(reader.Value, textPi), null);
                textPi = null;
              }
              break;
            case XmlNodeType.EndElement:
              textPi = null;
              // if a closing tag is found, pop its object off the stack because
              // parsing has transitioned back to that parent element.  Any elements
              // found when the current one is top of the stack, should get added
              // to the topmost object on the stack.
              objStack.Pop();
              break;
          }
        }
      }

      // Children reach the root only through the Items collections filled above.
      return topObj;
    }

    /// <summary>
    /// Convert an XML attribute value to a valid type that can be set as an attribute to a .NET object instance
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="pi">The pi.</param>
    /// <returns></returns>
    internal static object ConvertValue(object value, PropertyInfo pi) {
      // A null pi, or a type not listed below, returns value unchanged, so SetValue must accept it
      // as is. Numbers and dates use the current culture, so how "1.5" parses depends on the
      // decimal separator.
      if (pi != null) {
        if (pi.PropertyType == typeof(string)) {
          return value.ToString();
        }
        if (pi.PropertyType == typeof(Boolean)) {
          return Convert.ToBoolean(value);
        }
        if (pi.PropertyType == typeof(Int32)) {
          return Convert.ToInt32(value);
        }
        if (pi.PropertyType == typeof(Decimal)) {
          return Convert.ToDecimal(value);
        }
        if (pi.PropertyType == typeof(Double)) {
          return Convert.ToDouble(value);
        }
        if (pi.PropertyType == typeof(DateTime)) {
          return Convert.ToDateTime(value);
        }
        if (pi.PropertyType == typeof(Visibility)) {
          ConvertToVisibility c2v = new ConvertToVisibility();
          Visibility v = Visibility.Visible;
          v = (Visibility)c2v.Convert(value, v.GetType(), null, System.Globalization.CultureInfo.CurrentCulture);
          return v;
        }
        if (pi.PropertyType == typeof(Thickness)) {
          ConvertToThickness c2t = new ConvertToThickness();
          Thickness t = new Thickness();
          t = (Thickness)c2t.Convert(value, t.GetType(), null, System.Globalization.CultureInfo.CurrentCulture);
          return t;
        }
        if (pi.PropertyType == typeof(CornerRadius)) {
          ConvertToCornerRadius c2cr = new ConvertToCornerRadius();
          CornerRadius cr = new CornerRadius();
          cr = (CornerRadius)c2cr.Convert(value, cr.GetType(), null, System.Globalization.CultureInfo.CurrentCulture);
          return cr;
        }
        if (pi.PropertyType == typeof(ComponentArt.Silverlight.UI.Theme)) {
          // themes cannot be stored in XML, nor do they inherit from freezable
          // therefore, lookup resource in applicaiton resource directory by name
          ComponentArt.Silverlight.UI.Theme thm = (Theme)FindResource(value.ToString());
          if (thm == null) {
            throw new Exception("Cannot find Theme resource " + value.ToString() + ".  Ensure the Theme is declared in App.xaml.");
          } else {
            return thm;
          }
        }
        if (pi.PropertyType == typeof(Brush)) {
          // Only a solid brush comes from the text: the colour is parsed first, then wrapped in a
          // SolidColorBrush.
          StringToColor s2c = new StringToColor();
          System.Windows.Media.Color c = new System.Windows.Media.Color();

          c = (System.Windows.Media.Color)s2c.Convert(value, c.GetType(), null, System.Globalization.CultureInfo.CurrentCulture);

          // if our target property value is expecting a Brush, convert the Color to a SolidColorBrush and proceed
          ColorToSolidColorBrush colToBrush = new ColorToSolidColorBrush();
          SolidColorBrush b = new SolidColorBrush();
          b = (SolidColorBrush)colToBrush.Convert(c, b.GetType(), null, System.Globalization.CultureInfo.CurrentCulture);

          return b;
        }


        if (pi.PropertyType == typeof(System.Windows.Media.ImageSource)) {
          // The URI may be relative or absolute and is passed to BitmapImage as given.
          return new System.Windows.Media.Imaging.BitmapImage(new Uri(value.ToString(), UriKind.RelativeOrAbsolute));
        }

        if (pi.PropertyType == typeof(FontWeight)) {
          // Lower-cased first, so "Bold" and "BOLD" both match. Unknown names give Normal.
          string s = value.ToString().ToLower();
          FontWeight fw = FontWeights.Normal;
          switch (s) {
            case "thin":
              fw = FontWeights.Thin;
              break;
            case "extralight":
              fw = FontWeights.ExtraLight;
              break;
            case "light":
              fw = FontWeights.Light;
              break;
            case "normal":
              fw = FontWeights.Normal;
              break;
            case "medium":
              fw = FontWeights.Medium;
              break;
            case "semibold":
              fw = FontWeights.SemiBold;
              break;
            case "bold":
              fw = FontWeights.Bold;
              break;
            case "extrabold":
              fw = FontWeights.ExtraBold;
              break;
            case "black":
              fw = FontWeights.Black;
              break;
            case "extrablack":
              fw = FontWeights.ExtraBlack;
              break;
          }
          return fw;
        }
        if (pi.PropertyType == typeof(HorizontalAlignment)) {
          string s = value.ToString().ToLower();

          // "center" and unknown names both fall through to Center.
          HorizontalAlignment ha = HorizontalAlignment.Center;
          switch (s) {
            case "left":
              ha = HorizontalAlignment.Left;
              break;
            case "right":
              ha = HorizontalAlignment.Right;
              break;
            case "stretch":
              ha = HorizontalAlignment.Stretch;
              break;
          }
          return ha;
        }
        if (pi.PropertyType == typeof(VerticalAlignment)) {
          string s = value.ToString().ToLower();
          // "bottom" has no case of its own and reaches Bottom through this default, as do unknown
          // names.
          VerticalAlignment va = VerticalAlignment.Bottom;
          switch (s) {
            case "center":
              va = VerticalAlignment.Center;
              break;
            case "stretch":
              va = VerticalAlignment.Stretch;
              break;
            case "top":
              va = VerticalAlignment.Top;
              break;
          }
          return va;
        }
        if (pi.PropertyType == typeof(FontStretch)) {
          string s = value.ToString().ToLower();
          // Unknown names give Normal.
          FontStretch fs = FontStretches.Normal;
          switch (s) {
            case "ultracondensed":
              fs = FontStretches.UltraCondensed;
              break;
            case "extracondensed":
              fs = FontStretches.ExtraCondensed;
              break;
            case "condensed":
              fs = FontStretches.Condensed;
              break;
            case "semicondensed":
              fs = FontStretches.SemiCondensed;
              break;
            case "normal":
              fs = FontStretches.Normal;
              break;
            case "semiexpanded":
              fs = FontStretches.SemiExpanded;
              break;
            case "expanded":
              fs = FontStretches.Expanded;
              break;
            case "extraexpanded":
              fs = FontStretches.ExtraExpanded;
              break;
            case "ultraexpanded":
              fs = FontStretches.UltraExpanded;
              break;
          }
          return fs;
        }
      }
      return value;
    }


    /// <summary>
    /// Finds a defined resource within the application
    /// </summary>
    /// <param name="name">resource name</param>
    /// <returns></returns>
    internal static object FindResource(string name) {
      // Application resources are searched before named elements under the root visual. FindName
      // returns null when nothing matches.
      if ( Application.Current.Resources.Contains(name) )
      {
        return Application.Current.Resources[name];
      }
      FrameworkElement rootVisual = Tools.GetRootVisual() as FrameworkElement;
      return rootVisual.FindName(name); 
    }

    /// <summary>
    /// The shape an attributes dictionary's Add must match; see its binding in ConvertUsingNodeMap.
    /// </summary>
    private delegate void AttributeAddDelegate(string k, string v);

    private delegate void ItemAddDelegate(object fe);

  }

}
