/*
 * Holds the connection state behind a part. It builds input and output connection points from the
 * InputProperty and OutputProperty declarations registered for the part's type and its part
 * ancestors, and gives typed access to them by declaration. Each declaration carries an Index that
 * places its point in inputPoints or outputPoints, so getters and setters go straight to a slot. A
 * part can be rebuilt for a new owner while keeping existing point objects, so connections that
 * hold them stay valid. A static helper converts values toward a target type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Parts
{
    public class PartImplementation : PartBase
    {
        // Assignable IPart ========================================================================================

        public event PropertyChangedEventHandler PropertyChanged;

        #region Construction
        /// <summary>
        /// All declared points are built immediately, with owningPart as both acting part and
        /// owner.
        /// </summary>
        public PartImplementation(IPart owningPart)
        {
            ImplementInputAndOutputPropertiesOf(owningPart);
        }

        /// <summary>
        /// Rebuilds the points for owningPart, then merges in the previous ones so point objects
        /// already held by connections survive. Ownership of every point and connection moves to
        /// the new acting part last, after the merge has settled which objects remain.
        /// </summary>
        public void UpgradeToImplement(IPart owningPart)
        {
            Collection<ConnectionPoint> oldInputPoints = inputPoints;
            Collection<ConnectionPoint> oldOutputPoints = outputPoints;
            ImplementInputAndOutputPropertiesOf(owningPart);
            inputPoints = ReconcileWithPreviousConnectionPoints(oldInputPoints, inputPoints);
            outputPoints = ReconcileWithPreviousConnectionPoints(oldOutputPoints, outputPoints);
            UpgradePartOwnership();
        }

        private void ImplementInputAndOutputPropertiesOf(IPart owningPart)
        {
            ActingPart = owningPart;

            Dictionary<string, InputProperty> inputDeclarations = new Dictionary<string, InputProperty>();
            Dictionary<string, OutputProperty> outputDeclarations = new Dictionary<string, OutputProperty>();

            CollectInputAndOutputPropertiesIncludingBaseClasses(ActingPart.GetType(), ref inputDeclarations, ref outputDeclarations);

            if (inputDeclarations.Count > 0)
            {
                // The collection is filled with nulls first so each point can be stored at its
                // declaration's Index. The indices run from zero up to the count, so every slot
                // gets filled.
                inputPoints = new Collection<ConnectionPoint>();
                for (int i = 0; i < inputDeclarations.Count; i++)
                    inputPoints.Add(null);

                foreach (KeyValuePair<string, InputProperty> inputPair in inputDeclarations)
                {
                    inputPoints[inputPair.Value.Index] = new ConnectionPoint()
                    {
                        Owner = owningPart,
                        Kind = ConnectionPointKind.Input,
                        Id = inputPair.Key,
                        ValueType = inputPair.Value.Property.PropertyType,
                        CallBack = inputPair.Value.CallBack
                    };
                    // Only input points receive the declaration's default value; output points
                    // start unset.
                    inputPoints[inputPair.Value.Index].SetValue(inputPair.Value.DefaultValue);
                }
            }

            if (outputDeclarations.Count > 0)
            {
                outputPoints = new Collection<ConnectionPoint>();
                for (int i = 0; i < outputDeclarations.Count; i++)
                    outputPoints.Add(null);

                foreach (KeyValuePair<string, OutputProperty> outputPair in outputDeclarations)
                {
                    outputPoints[outputPair.Value.Index] = new ConnectionPoint()
                    {
                        Owner = owningPart,
                        Kind = ConnectionPointKind.Output,
                        Id = outputPair.Key,
                        ValueType = outputPair.Value.Property.PropertyType,
                        CallBack = outputPair.Value.CallBack
                    };
                }
            }
        }

        /// <summary>
        /// Recurses up to the top ancestor that still implements IPart before handling this type,
        /// so ancestor declarations get the low indices. For example, if the base declares two
        /// inputs and the derived type one, they get indices 0, 1 and 2. Indices are written into
        /// the shared declaration objects. They depend only on a type's ancestors, so building any
        /// subclass writes the same numbers again.
        /// </summary>
        private void CollectInputAndOutputPropertiesIncludingBaseClasses(
            Type owningPartType,
            ref Dictionary<string, InputProperty> inputDeclarations,
            ref Dictionary<string, OutputProperty> outputDeclarations)
        {
            Type baseType = owningPartType.BaseType();
            if (baseType.GetInterface(typeof(IPart).Name, false) != null)
                CollectInputAndOutputPropertiesIncludingBaseClasses(baseType, ref inputDeclarations, ref outputDeclarations);

            Dictionary<string, InputProperty> decs;
            if (InputProperty.Declarations.TryGetValue(owningPartType, out decs))
            {
                int inputCount = inputDeclarations.Count;
                foreach (KeyValuePair<string, InputProperty> inputEntry in decs)
                {
                    inputEntry.Value.Index = inputCount;
                    inputCount++;
                    inputDeclarations[inputEntry.Key] = inputEntry.Value;
                }
            }

            Dictionary<string, OutputProperty> outs;
            if (OutputProperty.Declarations.TryGetValue(owningPartType, out outs))
            {
                int outputCount = outputDeclarations.Count;
                foreach (KeyValuePair<string, OutputProperty> outputEntry in outs)
                {
                    outputEntry.Value.Index = outputCount;
                    outputCount++;
                    outputDeclarations[outputEntry.Key] = outputEntry.Value;
                }
            }
        }

        /// <summary>
        /// Merges old points into the new list by Id. A matched old point takes the new point's
        /// value type, callback and value, and replaces the new point in its slot. An unmatched old
        /// point, such as one made by GetOrCreateInputPoint, is appended. For example, old [A, X]
        /// and new [A2, B] give [A, B, X], where A now holds A2's value. The count is taken before
        /// appending, so appended points are never matched.
        /// </summary>
        private Collection<ConnectionPoint> ReconcileWithPreviousConnectionPoints(Collection<ConnectionPoint> oldPoints, Collection<ConnectionPoint> newPoints)
        {
            // Identical references mean nothing was rebuilt, as when the type declares no points
            // of that kind and the field was left unchanged.
            if (oldPoints == newPoints) return newPoints;
            if (oldPoints != null && oldPoints.Count > 0)
            {
                if (newPoints == null)
                    newPoints = new Collection<ConnectionPoint>();
                int newPointsCount = newPoints.Count;
                bool connected;
                foreach (ConnectionPoint current in oldPoints)
                {
                    connected = false;
                    current.Owner = ActingPart;
                    string currentId = current.Id;
                    if (!String.IsNullOrEmpty(currentId))
                    {
                        for (int j = 0; j < newPointsCount; j++)
                        {
                            ConnectionPoint newPoint = newPoints[j];
                            if (newPoint.Id == currentId)
                            {
                                current.ValueType = newPoint.ValueType;
                                current.CallBack = newPoint.CallBack;
                                current.SetValue(newPoint.Value);
                                newPoints[j] = current;
                                connected = true;
                                break;
                            }
                        }
                    }
                    if (!connected)
                        newPoints.Add(current);
                }
            }
            return newPoints;
        }

        private void UpgradePartOwnership()
        {
            if (inputPoints != null)
                foreach (ConnectionPoint connectionPoint in inputPoints)
                    connectionPoint.Owner = ActingPart;
            if (outputPoints != null)
                foreach (ConnectionPoint connectionPoint in outputPoints)
                    connectionPoint.Owner = ActingPart;
            if (Connections != null)
                foreach (Connection connection in Connections)
                    connection.OwningPart = ActingPart;
        }
        #endregion

        #region Connection points

        /// <summary>
        /// Returns the named input point, or creates an untyped one without a callback. The new
        /// point is appended after the declared points, so it never shifts their indices.
        /// </summary>
        public ConnectionPoint GetOrCreateInputPoint(string pointName)
        {
            ConnectionPoint point = GetInputPoint(pointName);
            if (point == null)
                point = CreateInputPoint(pointName, typeof(Object), null);
            return point;
        }

        internal ConnectionPoint CreateInputPoint(string pointName, Type valueType, ConnectionPointValueChangeHandler callBack)
        {
            ConnectionPoint point = new ConnectionPoint()
            {
                Owner = ActingPart,
                Kind = ConnectionPointKind.Input,
                Id = pointName,
                ValueType = valueType,
                CallBack = callBack
            };
            this.InputPoints.Add(point);
            return point;
        }

        public ConnectionPoint GetOrCreateOutputPoint(string pointName)
        {
            ConnectionPoint point = GetOutputPoint(pointName);
            if (point == null)
                point = CreateOutputPoint(pointName, typeof(Object), null);
            return point;
        }

        internal ConnectionPoint CreateOutputPoint(string pointName, Type valueType, ConnectionPointValueChangeHandler callBack)
        {
            ConnectionPoint point = new ConnectionPoint()
            {
                Owner = ActingPart,
                Kind = ConnectionPointKind.Output,
                Id = pointName,
                ValueType = valueType,
                CallBack = callBack
            };
            this.OutputPoints.Add(point);
            return point;
        }
        #endregion

        #region Value manipulation        
        
        /// <summary>
        /// The type check guards the Index, which is only meaningful in the point layout of the
        /// declaring type and its subclasses.
        /// </summary>
        public object GetValue(InputProperty inputProperty)
        {
            if (inputProperty.TargetType == ActingPart.GetType() || ActingPart.GetType().IsSubclassOf(inputProperty.TargetType))
            {
                return InputPoints[inputProperty.Index].GetValue();
            }
            throw new Exception("Cannot get value of input property '" + inputProperty.PropertyName + "' of a type '" + ActingPart.GetType().Name + "' object.");
        }

        public void SetValue(InputProperty inputProperty, object value)
        {
            // A string starting with "*" declares a connection instead of a value. For example,
            // "*Grid1.Selected" creates a connection from "Grid1.Selected" into this input point
            // and leaves the point's value unchanged; the enclosing part adopts it later through
            // AddInputConnectionsOfSubparts. This test runs before the type check.
            if (value is String)
            {
                String sValue = ((String)value).Trim();
                if (sValue.StartsWith("*"))
                {
                    sValue = sValue.Substring(1);
                    Connection connection = new Connection();
                    connection.Destination = InputPoints[inputProperty.Index];
                    connection.From = sValue;
                    InputConnections().Add(connection);
                    return;
                }
            }


            if (inputProperty.TargetType == ActingPart.GetType() || ActingPart.GetType().IsSubclassOf(inputProperty.TargetType))
            {
                InputPoints[inputProperty.Index].SetValue(value);
            }
            else
                throw new Exception("Cannot set value of input property '" + inputProperty.ToString() + "' of a type '" + ActingPart.GetType().Name + "' object.");

        }

        public object GetValue(OutputProperty outputProperty)
        {
            if (outputProperty.TargetType == ActingPart.GetType() || ActingPart.GetType().IsSubclassOf(outputProperty.TargetType))
            {
                return OutputPoints[outputProperty.Index].GetValue();
            }
            throw new Exception("Cannot get value of output property '" + outputProperty.ToString() + "' of a type '" + ActingPart.GetType().Name + "' object.");
        }


        /// <summary>
        /// After storing the value, PropertyChanged is raised with the acting part as sender and
        /// the declaration's property name.
        /// </summary>
        public void SetValue(OutputProperty outputProperty, object value)
        {
            if (outputProperty.TargetType == ActingPart.GetType() || ActingPart.GetType().IsSubclassOf(outputProperty.TargetType))
            {
                OutputPoints[outputProperty.Index].SetValue(value);
                if (PropertyChanged != null)
                    PropertyChanged(ActingPart, new PropertyChangedEventArgs(outputProperty.PropertyName));
            }
            else
                throw new Exception("Cannot set value of output property '" + outputProperty.ToString() + "' of a type '" + ActingPart.GetType().Name + "' object.");
        }

        #endregion
        #region ConvertValue
        /// <summary>
        /// Returns false when no conversion applies, leaving convertedValue untouched. Null
        /// converts only to class or interface types, so null to int fails. A value of the target
        /// type or a subclass passes as is. Anything else goes through Convert.ChangeType with the
        /// invariant culture, so the string "1.5" becomes the double 1.5 whatever the current
        /// culture. A failed conversion returns false instead of throwing.
        /// </summary>
        internal static bool ConvertValue(object value, Type targetType, ref object convertedValue)
        {
            if (value == null)
            {
                if (!targetType.IsClass() && !targetType.IsInterface())
                {
                    return false;
                }
                convertedValue = null;
            }
            else
            {
                Type type = value.GetType();
                if ((type == targetType) || type.IsSubclassOf(targetType) || targetType.IsAssignableFrom(type))
                {
                    convertedValue = value;
                }
                else
                {
                    try
                    {
                        convertedValue = Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
