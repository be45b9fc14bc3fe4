/*
 * Lets an arbitrary named object take part in the wiring as if it were a part. ProxyPart is a Grid
 * that implements IPart by forwarding to a lazily created PartImplementation. When asked for a
 * point it does not declare, it builds one on the fly from a property of its target object. Two
 * proxy classes join points and properties: one binds a property so its changes feed a point, the
 * other writes values arriving at a point into a property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.Parts
{
    // This class represents a part defined externally in XAML. The XAML definition determines
    // the part's implementation and structure
    public class ProxyPart : Grid, IPart, INotifyPropertyChanged
    {
        private String targetObjectName = null;
        private object targetObject = null;
        private PartImplementation _partImplementation = null;
        private Dictionary<string, PropertyInfo> inputPointsPropertyInfos = new Dictionary<string, PropertyInfo>();

        #region Function begins when a attached UI element is loaded on a container
            public ProxyPart()
        {
            Loaded += new RoutedEventHandler(ProxyPart_Loaded);
        }

        /// <summary>
        /// Once loaded, the implementation is rebuilt with this element as owner, and the target is
        /// looked up again by name from the element's place in the tree.
        /// </summary>
        void ProxyPart_Loaded(object sender, RoutedEventArgs e)
        {
            this.PartImplementation.UpgradeToImplement(this);
            FindTargetObject();
        }
        #endregion

        public void SetTargetObject(object target)
        {
            targetObject = target;
        }
        /// <summary>
        /// Setting the name immediately looks the target up with FindName from this element. A
        /// target set directly through SetTargetObject is overwritten if this setter runs after it.
        /// </summary>
        public string TargetObject
        {
            get { return targetObjectName; }
            set { targetObjectName = value; FindTargetObject(); }
        }
        internal object Target
        {
            get { return targetObject; }
        }
        #region After clone
        public void EnsureConsistency()
        {
        }

        private void FindTargetObject()
        {
            if (!String.IsNullOrEmpty(TargetObject))
                targetObject = this.FindName(TargetObject);
        }
        #endregion
        
        // Assignable IPart ========================================================================================

        #region IPart implementation

        public PartImplementation PartImplementation
        {
            // Created on first access, so every IPart member below shares one implementation.
            get
            {
                if (_partImplementation == null)
                    _partImplementation = new PartImplementation(this);
                return _partImplementation;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        void SetValue(InputProperty inputProperty, object value)
        {
            PartImplementation.SetValue(inputProperty, value);
        }

        object GetValue(InputProperty inputProperty)
        {
            return PartImplementation.GetValue(inputProperty);
        }

        void SetValue(OutputProperty outputProperty, object value)
        {
            PartImplementation.SetValue(outputProperty, value);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(outputProperty.PropertyName));
        }

        object GetValue(OutputProperty outputProperty)
        {
            return PartImplementation.GetValue(outputProperty);
        }

        public System.Collections.ObjectModel.Collection<ConnectionPoint> InputPoints
        {
            get { return PartImplementation.InputPoints; }
        }

        public System.Collections.ObjectModel.Collection<ConnectionPoint> OutputPoints
        {
            get { return PartImplementation.OutputPoints; }
        }
        
        public System.Collections.ObjectModel.Collection<IPart> Subparts
        {
            get
            {
                return PartImplementation.Subparts;
            }
        }
        
        public System.Collections.ObjectModel.Collection<Connection> Connections
        {
            get
            {
                return PartImplementation.Connections;
            }
        }

        /// <summary>
        /// When the point is not declared and a target exists, a proxy that writes into the
        /// target's property of that name is made, owned by this part and appended to InputPoints.
        /// Without a target the result is null, and the proxy constructor throws if the target has
        /// no such property.
        /// </summary>
        public ConnectionPoint GetInputPoint(string pointName)
        {
            ConnectionPoint point = PartImplementation.GetInputPoint(pointName);
            if (point == null)
                if (targetObject != null)
                {
                    ConnectionPointToPropertyProxy p = new ConnectionPointToPropertyProxy(targetObject,pointName);
                    point = p.ConnectionPoint;
                    point.Owner = this;
                    InputPoints.Add(point);
                }
            return point;
        }

        public ConnectionPoint GetOutputPoint(string pointName)
        {
            ConnectionPoint point = PartImplementation.GetOutputPoint(pointName);
            if (point == null)
                if (targetObject != null)
                {
                    // The binding proxy is a FrameworkElement, so it is added to this Grid's
                    // children, placing it in the visual tree under this part.
                    PropertyToConnectionPointProxy p = new PropertyToConnectionPointProxy(targetObject, pointName);
                    point = p.ConnectionPoint;
                    point.Owner = this;
                    OutputPoints.Add(point);
                    Children.Add(p);
                }
            return point;
        }


        public string Id
        {
            get { return PartImplementation.Id; }
            set { PartImplementation.Id = value; }
        }
        
        public IPart GetSubpart(string subpartId)
        {
            return PartImplementation.GetSubpart(subpartId);
        }

        public void NotifyValuePassingThroughConnection(Connection connection)
        {
            PartImplementation.NotifyValuePassingThroughConnection(connection);
        }

        public System.Collections.ObjectModel.Collection<Connection> InputConnections()
        {
            return PartImplementation.InputConnections();
        }

        #endregion IPart implementation
    }

    #region PropertyToConnectionPointProxy
    /// <summary>
    /// Reads a property of an object through a Binding on its Value dependency property (two-way when
    /// the property has a public setter, one-way otherwise) and
    /// copies each change into its ConnectionPoint. The point is created without an Owner; callers
    /// set one when needed.
    /// </summary>
    internal class PropertyToConnectionPointProxy : FrameworkElement
    {
        Binding binding = null;

        internal PropertyToConnectionPointProxy(object element, string elementPropertyPath)
        {
            PropertyPath proxyProperty = new PropertyPath(elementPropertyPath);
            binding = new Binding() { Path = proxyProperty };
            // The path is also used as a plain property name for reflection, so only a single
            // property name works; a dotted path finds no property and throws.
            PropertyInfo propertyInfo = element.GetType().GetProperty(elementPropertyPath);
            if (propertyInfo == null)
                throw new Exception("Type '" + element.GetType().Name + "' doesn't have property '" + elementPropertyPath + "'.");
            ConnectionPoint = new ConnectionPoint() { Id = elementPropertyPath, ValueType = propertyInfo.PropertyType };
            binding.Source = element;
            binding.Mode = propertyInfo.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay;
            BindingOperations.SetBinding(this, PropertyToConnectionPointProxy.ValueProperty, binding);
        }

        public object Value
        {
            get { return this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Each change of Value, whether it comes from the source property or from a direct set, is
        /// pushed into the connection point.
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PropertyToConnectionPointProxy proxy = (PropertyToConnectionPointProxy)o;
            proxy.ConnectionPoint.SetValue(e.NewValue);
        }
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(Object), typeof(PropertyToConnectionPointProxy),
            new PropertyMetadata(null, new PropertyChangedCallback(OnValueChanged)));
        internal ConnectionPoint ConnectionPoint { get; private set; }
    }
    #endregion PropertyToConnectionPointProxy

    #region ConnectionPointToPropertyProxy
    /// <summary>
    /// Writes values arriving at its ConnectionPoint into an object's property by reflection,
    /// through the point's callback. The property is resolved once in the constructor, and
    /// reflection rejects a value the property type cannot accept.
    /// </summary>
    internal class ConnectionPointToPropertyProxy
    {
        PropertyInfo propertyInfo = null;
        object element = null;

        internal ConnectionPointToPropertyProxy(object element, string elementPropertyPath)
        {
            this.element = element;
            propertyInfo = element.GetType().GetProperty(elementPropertyPath);
            if (propertyInfo == null)
                throw new Exception("Type '" + element.GetType().Name + "' doesn't have property '" + elementPropertyPath + "'.");
            ConnectionPoint = new ConnectionPoint() { Id = elementPropertyPath, ValueType = propertyInfo.PropertyType };
            ConnectionPoint.CallBack = ValueChangeHandler;
        }

        internal ConnectionPoint ConnectionPoint { get; private set; }

        private void ValueChangeHandler(object target, ConnectionPoint connectionPoint, Object oldValue, Object newValue)
        {
            propertyInfo.SetValue(element,newValue,null);
        }
    }
    #endregion ConnectionPointToPropertyProxy

}
