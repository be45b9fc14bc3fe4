/*
 * Keeps a registry, per target type and property name, of input properties, each tied to a public
 * property found by reflection. Each declaration records the property's type, a change callback
 * and a default value converted to that type. It also gets an index equal to the number already
 * declared for that type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
namespace ComponentArt.Win.DataVisualization.Parts {
  /// <summary>
  /// Maps input points to objects and properties
  /// </summary>
  public class InputProperty {
    /// <summary>
    /// The outer key is the target type and the inner key is the property name.
    /// </summary>
    public static Dictionary<Type, Dictionary<string, InputProperty>> Declarations = new Dictionary<Type, Dictionary<string, InputProperty>>();
    /// <summary>
    /// Declares an input property of the target type and registers it in the declarations
    /// </summary>
    public static InputProperty DeclareInputProperty(string propertyName, Type targetType, ConnectionPointValueChangeHandler callBack, object defaultValue) {
      InputProperty result = new InputProperty() { TargetType = targetType, PropertyName = propertyName, CallBack = callBack };
      // GetProperty without binding flags finds only public properties; a missing one throws
      // before anything is registered.
      PropertyInfo pi = targetType.GetProperty(propertyName);
      if (pi == null) {
        throw new Exception("Property '" + propertyName + "' does not exist in Type '" + targetType.Name + "'.");
      }
      // ValueType must be set before DefaultValue, because that setter converts the value to it.
      result.ValueType = pi.PropertyType;
      result.DefaultValue = defaultValue;
      if (Declarations.Keys.Contains(targetType) && Declarations[targetType].Keys.Contains(propertyName)) {
        throw new Exception("Input point for property '" + propertyName + "' already declared Type '" + targetType.Name + "'.");
      } else {
        result.Property = pi;
        if (!Declarations.Keys.Contains(targetType)) {
          Declarations[targetType] = new Dictionary<string, InputProperty>();
        }
        // Index is the count before insertion, so the third declaration on a type gets index 2.
        result.Index = Declarations[targetType].Count;
        Declarations[targetType][propertyName] = result;
      }
      return result;
    }
    private object defaultValue;
    private InputProperty() {
      ImmediatelyInvokeCallBack = true;
    }
    public Type ValueType { get; private set; }
    public Type TargetType{ get; private set; }
    public PropertyInfo Property{ get; private set; }
    public ConnectionPointValueChangeHandler CallBack { get; private set; }
    public string PropertyName { get; private set; }
    public bool ImmediatelyInvokeCallBack { get; set; }
    public object DefaultValue { get {return defaultValue; } private set {
      // A failed conversion throws during declaration, before registration, so a bad default is
      // never added to Declarations.
      if (!PartImplementation.ConvertValue(value, ValueType, ref defaultValue)) {
        throw new Exception("'" + (value == null ? "null": value.ToString()) +"' is not valid default value for property '"+PropertyName +"' of type '" + TargetType.Name+"'.");
      }
    } }
    internal int Index { get; set; }
  }
}
