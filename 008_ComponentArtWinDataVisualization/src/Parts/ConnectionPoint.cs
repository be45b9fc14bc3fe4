/*
 * Holds a value at a part's input or output. Setting the value calls CallBack with the old and new
 * values and then forwards the value to every output connection. At most one incoming connection
 * is accepted, and default connections give way to explicit ones. A connection added after any
 * value was set receives that value immediately.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Parts
{
    public class ConnectionPoint
    {
        private object propertyValue;

        private Collection<Connection> connectors = new Collection<Connection>();
        private Connection inputConnector;

        /// <summary>
        /// Separates "never set" from "set to null", so late connections also receive a null that
        /// was set explicitly.
        /// </summary>
        bool valueHasBeenSet;

        public ConnectionPoint()
        {
            // When false, SetValue skips CallBack but still feeds the connections.
            this.InvokeCallbackImmediately = true;
        }

        public string Id { get; set; }

        public ConnectionPointValueChangeHandler CallBack { get; set; }

        public ConnectionPointKind Kind { get; set; }

        public IPart Owner { get; set; }

        /// <summary>
        /// Get the type of objects contained in the value holder.
        /// </summary>
        public Type ValueType { get; internal set; }

        /// <summary>
        /// Gets the value contained in the connection point.
        /// </summary>
        public object Value
        {
            get { return this.propertyValue; }
        }

        public object InitialValue
        {
            get { return Value; } 
            set { SetValue(value); }
        }

        internal bool InvokeCallbackImmediately { get; set; }

        /// <summary>
        /// A late connection receives the current value right away, so values are not lost whatever
        /// the wiring order.
        /// </summary>
        public void AddOutputConnection(Connection connection)
        {
            this.connectors.Add(connection);
            if (valueHasBeenSet)
                connection.SetValue(this.propertyValue);
        }

        public void Remove(Connection connector)
        {
            this.connectors.Remove(connector);
        }

        /// <summary>
        /// The callback runs before forwarding. Connections are fed in the order they were added,
        /// synchronously, which can cascade through further points.
        /// </summary>
        public void SetValue(object value)
        {
            valueHasBeenSet = true;
            object old = this.propertyValue;
            this.propertyValue = value;
            if (CallBack != null && InvokeCallbackImmediately)
            {
                CallBack(Owner, this, old, this.propertyValue);
            }
            foreach (Connection connection in this.connectors)
            {
                connection.SetValue(value);
            }
        }

        public object GetValue()
        {
            return this.propertyValue;
        }

        /// <summary>
        /// Null clears the slot, and reassigning the current connection does nothing. A default
        /// connection arriving at a point held by a non-default one is disabled. A default arriving
        /// over another default is ignored. A non-default connection arriving while another
        /// connection holds the slot throws.
        /// </summary>
        public Connection IputConnection 
        {
            get { return inputConnector; }
            set
            {
                if (inputConnector != null && value != null && value.IsDefaultConnection && !inputConnector.IsDefaultConnection)
                {
                    value.IsEnabled = false;
                    return;
                }
                if (inputConnector == null || value == null)
                    inputConnector = value;
                else if (value != inputConnector && !value.IsDefaultConnection)
                    throw new Exception("Ithe incoming connection '" + inputConnector.ToString() + "'  has already been set for point '" + this.ToString() + "'.");
            }
        }

        /// <summary>
        /// Gets the output connections.
        /// </summary>
        public Collection<Connection> OutputConnections
        {
            get { return connectors; }
        }

        public override string ToString()
        {
            return "{ConnectionPoint" + (string.IsNullOrEmpty(Id) ? "" : " Id='" + Id + "'") + "}";
        }
   }
}
