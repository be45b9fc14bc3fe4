/*
 * Keeps a registry, per target type and property name, of output properties, each tied to a
 * public property found by reflection: the output counterpart of InputProperty. Each declaration
 * records the property's type and a change callback, and gets an index equal to the number
 * already declared for that type. Output points start unset, so the default value is not kept.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
namespace ComponentArt.Win.DataVisualization.Parts {
  /// <summary>
  /// Maps output points to objects and properties
  /// </summary>
  public class OutputProperty {
    /// <summary>
    /// The outer key is the target type and the inner key is the property name.
    /// </summary>
    public static Dictionary<Type, Dictionary<string, OutputProperty>> Declarations = new Dictionary<Type, Dictionary<string, OutputProperty>>();
    /// <summary>
    /// Declares an output property of the target type and registers it in the declarations
    /// </summary>
    public static OutputProperty DeclareOutputProperty(string propertyName, Type targetType, ConnectionPointValueChangeHandler callBack, object defaultValue) {
      OutputProperty result = new OutputProperty() { TargetType = targetType, PropertyName = propertyName, CallBack = callBack };
      PropertyInfo pi = targetType.GetProperty(propertyName);
      if (pi == null) {
        throw new Exception("Property '" + propertyName + "' does not exist in Type '" + targetType.Name + "'.");
      }
      result.ValueType = pi.PropertyType;
      if (Declarations.Keys.Contains(targetType) && Declarations[targetType].Keys.Contains(propertyName)) {
        throw new Exception("Output point for property '" + propertyName + "' already declared Type '" + targetType.Name + "'.");
      } else {
        result.Property = pi;
        if (!Declarations.Keys.Contains(targetType)) {
          Declarations[targetType] = new Dictionary<string, OutputProperty>();
        }
        result.Index = Declarations[targetType].Count;
        Declarations[targetType][propertyName] = result;
      }
      return result;
    }
    private OutputProperty() {
    }
    public Type ValueType { get; private set; }
    public Type TargetType{ get; private set; }
    public PropertyInfo Property{ get; private set; }
    public ConnectionPointValueChangeHandler CallBack { get; private set; }
    public string PropertyName { get; private set; }
    internal int Index { get; set; }
  }
}
