/*
 * Holds one named value for a CalcEngine formula and tells the owning engine when that value
 * changes, including changes inside a collection used as the value. Value_PropertyChanged moves an
 * InputCollectionListener from the old collection to the new one and raises ValueChanged with
 * ParentCalcEngine as sender, which the engine handles by refreshing. In design mode a one-second
 * DispatcherTimer polls until the Value binding has a data item, then applies the binding again
 * and refreshes the parent. The DesignTime properties set how much sample data the engine
 * generates and how, and each change to them refreshes the parent.
 */
using ComponentArt.Win.DataVisualization.Utils;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// Use CalcEngineInput to specify the identifiers assigned to the inputs and their corresponding values in the CalcEngine
    /// and in a formula, respectively.
    /// </summary>
    public class CalcEngineInput : FrameworkElement
    {

        /// <summary>
        /// Gets or sets the Id property.
        /// </summary>
        public String Id { get; set; }

        /// <summary>
        /// Gets or sets the parent CalcEngine property.
        /// </summary>
        public CalcEngine ParentCalcEngine { get; set; }

        /// <summary>
        /// Defaults to false: a non-nullable input with a null Value blocks every refresh that does
        /// not allow nullable inputs.
        /// </summary>
        private Boolean _nullable = false;

        /// <summary>
        /// Gets or sets the Nullable property.
        /// </summary>
        public Boolean Nullable
        {
            get { return _nullable; }
            set { _nullable = value; }
        }

        /// <summary>
        /// Gets or sets the Value property.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(CalcEngineInput),
             new PropertyMetadata(null, Value_PropertyChanged));

        /// <summary>
        /// Gets or sets the DesignTimeDataRecords property.
        /// </summary>
        public Int32 DesignTimeDataRecords
        {
            // The metadata default is 0, but the constructor sets 15 on every instance.
            get { return Convert.ToInt32(this.GetValue(DesignTimeDataRecordsProperty)); }
            set { SetValue(DesignTimeDataRecordsProperty, value); }
        }

        /// <summary>
        /// Identifies the DesignTimeDataRecords dependency property.
        /// </summary>
        public static readonly DependencyProperty DesignTimeDataRecordsProperty =
            DependencyProperty.Register("DesignTimeDataRecords", typeof(Int32), typeof(CalcEngineInput),
             new PropertyMetadata(0, DesignTimeDataRecords_PropertyChanged));

        /// <summary>
        /// Gets or sets the DesignTimeDataAlgorithm property.
        /// </summary>
        public DesignTimeData.DataGenerationAlgorithm DesignTimeDataAlgorithm
        {
            // The metadata gives no default, so an unset value is the enum's zero value.
            get { return (DesignTimeData.DataGenerationAlgorithm)this.GetValue(DesignTimeDataAlgorithmProperty); }
            set { SetValue(DesignTimeDataAlgorithmProperty, value); }
        }

        /// <summary>
        /// Identifies the DesignTimeDataAlgorithm dependency property.
        /// </summary>
        public static readonly DependencyProperty DesignTimeDataAlgorithmProperty =
            DependencyProperty.Register("DesignTimeDataAlgorithm", typeof(DesignTimeData.DataGenerationAlgorithm), typeof(CalcEngineInput),
               new PropertyMetadata(DesignTimeDataAlgorithm_PropertyChanged));

        /// <summary>
        /// Gets or sets the DesignTimeDataType property.
        /// </summary>
        public string DesignTimeDataType
        {
            // The engine resolves this name with Type.GetType; when it resolves, sample data is
            // generated from that type instead of from the binding.
            get { return (String)this.GetValue(DesignTimeDataTypeProperty); }
            set { SetValue(DesignTimeDataTypeProperty, value); }
        }

        /// <summary>
        /// Identifies the DesignTimeDataType dependency property.
        /// </summary>
        public static readonly DependencyProperty DesignTimeDataTypeProperty =
            DependencyProperty.Register("DesignTimeDataType", typeof(String), typeof(CalcEngineInput),
               new PropertyMetadata(null, DesignTimeDataType_PropertyChanged));

        /// <summary>
        /// Raised when the value of this input changes.
        /// </summary>
        public event DependencyPropertyChangedEventHandler ValueChanged;

        /// <summary>
        /// Holds the listener for the current Value when that value is a notifying collection.
        /// </summary>
        private Collection<InputCollectionListener> InputCollectionListeners = new Collection<InputCollectionListener>();

        /// <summary>
        /// One timer per input, started only in design mode.
        /// </summary>
        private DispatcherTimer _designDataTimer = new DispatcherTimer();

        /// <summary>
        /// Creates an input with 15 design time data records.
        /// </summary>
        public CalcEngineInput()
        {
            // Setting this here runs its change callback, but ParentCalcEngine is still null, so
            // no refresh happens.
            DesignTimeDataRecords = 15;
            CheckValue();
        }

        /// <summary>
        /// In design mode, starts polling for a value when none is set.
        /// </summary>
        private void CheckValue()
        {
            // Stopping first and removing the handler before adding it let CheckValue run many
            // times without stacking Tick handlers.
            if (FrameworkElementExt.IsInDesignMode(this) && this.Value == null)
            {
                _designDataTimer.Stop();
                // TimeSpan(0, 0, 0, 1, 0) is one second, so polling happens once per second.
                _designDataTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
                _designDataTimer.Tick -= new EventHandler(DesignDataTimerTick);
                _designDataTimer.Tick += new EventHandler(DesignDataTimerTick);
                _designDataTimer.Start();
            }
        }

        private void DesignDataTimerTick(object o, EventArgs sender)
        {
            if (this == null)
            {
                DispatcherTimer timer = (DispatcherTimer)o;
                timer.Stop();
                return;
            }

            // Polling goes on every second until the Value binding has produced a DataItem; an
            // input without a binding keeps ticking.
            if (this.Value != null || GetBindingExpression(CalcEngineInput.ValueProperty) != null)
            {
                BindingExpression bindingExp = GetBindingExpression(CalcEngineInput.ValueProperty);
                if (bindingExp != null)
                {
                    if (bindingExp.DataItem != null)
                    {
                        Binding bindingEl = bindingExp.ParentBinding;
                        // Setting the same Binding object again makes WPF build a new
                        // BindingExpression for Value.
                        this.SetBinding(CalcEngineInput.ValueProperty, bindingEl);
                        // Refresh(true) evaluates even if other non-nullable inputs are still
                        // null; ParentCalcEngine must be set by the time the data item appears.
                        ParentCalcEngine.Refresh(true);
                        // Once the data item is found, the timer stops and its handler is removed.
                        _designDataTimer.Stop();
                        _designDataTimer.Tick -= new EventHandler(DesignDataTimerTick);
                    }
                }
            }
        }


        private static void DesignTimeDataRecords_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalcEngineInput inpt = d as CalcEngineInput;
            // A design-time setting change re-evaluates the parent with nullable inputs allowed;
            // an input not yet added to an engine is ignored.
            if (inpt != null && inpt.ParentCalcEngine != null)
                inpt.ParentCalcEngine.Refresh(true);
        }

        private static void DesignTimeDataType_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalcEngineInput inpt = d as CalcEngineInput;
            if (inpt != null && inpt.ParentCalcEngine != null)
                inpt.ParentCalcEngine.Refresh(true);
        }

        private static void DesignTimeDataAlgorithm_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalcEngineInput inpt = d as CalcEngineInput;
            if (inpt != null && inpt.ParentCalcEngine != null)
                inpt.ParentCalcEngine.Refresh(true);
        }

        private static void OnDataProxyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void Value_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalcEngineInput input = d as CalcEngineInput;

            // An old value that is not a notifying collection skips the unhooking step.
            INotifyCollectionChanged oldCollection = e.OldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                // Remove the wrapper subscribed to the old collection
                foreach (InputCollectionListener collectionListener in input.InputCollectionListeners)
                {
                    // The listener is matched by reference to the old collection.
                    if (collectionListener.Collection == oldCollection)
                    {
                        collectionListener.Unhook();
                        input.InputCollectionListeners.Remove(collectionListener);
                        // Leaving the loop right after Remove is needed, because changing the
                        // collection during foreach would invalidate the enumerator.
                        break;
                    }
                }

                // If the old value is also listening for changes, remove the subscription
                oldCollection.CollectionChanged -= notifyCollectionChanged_CollectionChanged;
            }

            INotifyCollectionChanged newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                // Create a wrapper for the new collection
                InputCollectionListener collectionListener = new InputCollectionListener(input, newCollection);
                // The listener's event, not the collection's, is what this class watches, so
                // collection changes reach ValueChanged through
                // notifyCollectionChanged_CollectionChanged.
                collectionListener.CollectionChanged += notifyCollectionChanged_CollectionChanged;
                input.InputCollectionListeners.Add(collectionListener);
            }

            if (input != null)
            {
                if (input.ValueChanged != null)
                {
                    // ParentCalcEngine is passed as sender; CalcEngine.Input_ValueChanged uses it
                    // to pick the engine to refresh.
                    input.ValueChanged(input.ParentCalcEngine, e);
                }
            }

            // A value set back to null in design mode starts the polling timer again.
            input.CheckValue();
        }

        static void notifyCollectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InputCollectionListener collectionListener = sender as InputCollectionListener;
            if (collectionListener != null)
            {
#pragma warning disable
                if (collectionListener.Input.ValueChanged != null)
                {
                    // Collection changes arrive with empty event args and ParentCalcEngine as
                    // sender, like value changes.
                    collectionListener.Input.ValueChanged(collectionListener.Input.ParentCalcEngine, new DependencyPropertyChangedEventArgs());
                }
            }
        }

#pragma warning restore
        #region Supporting Class

        /// <summary>
        /// Forwards change notifications of a collection used as an input value.
        /// </summary>
        private class InputCollectionListener : INotifyCollectionChanged
        {
            /// <summary>
            /// The input whose value is the collection.
            /// </summary>
            public CalcEngineInput Input;

            /// <summary>
            /// The collection being listened to.
            /// </summary>
            public INotifyCollectionChanged Collection;

            /// <summary>
            /// Subscribes to the changes of the given collection.
            /// </summary>
            /// <param name="input">The input whose value is the collection.</param>
            /// <param name="collection">The collection to listen to.</param>
            public InputCollectionListener(CalcEngineInput input, INotifyCollectionChanged collection)
            {
                // The handler is attached at construction and stays attached until Unhook is
                // called.
                this.Input = input;
                this.Collection = collection;
                collection.CollectionChanged += new NotifyCollectionChangedEventHandler(Collection_CollectionChanged);
            }

            private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // In design mode a collection change replaces Value with 50 generated records from
                // the bound data item; setting Value runs Value_PropertyChanged again, and any
                // failure here is ignored.
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this.Input))
                {
                    try
                    {
                        Input.Value = DesignTimeData.GenerateDesignTimeData(this.Input.GetBindingExpression(CalcEngineInput.ValueProperty).DataItem, 50, Input.DesignTimeDataAlgorithm);
                    }
                    catch
                    {
                    }
                }

                if (CollectionChanged != null)
                {
                    // The original event args are passed on with the listener as sender, which is
                    // how the static handler finds the input.
                    CollectionChanged(this, e);
                }
            }

            /// <summary>
            /// Unsubscribes from the collection.
            /// </summary>
            public void Unhook()
            {
                // Only this listener's own handler is removed; handlers attached to its
                // CollectionChanged event stay as they are.
                if (this.Collection != null)
                {
                    Collection.CollectionChanged -= Collection_CollectionChanged;
                }
            }

            #region INotifyCollectionChanged Members

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            #endregion
        }
        #endregion
    }
}
