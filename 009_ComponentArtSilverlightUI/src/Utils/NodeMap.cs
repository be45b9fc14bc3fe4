/*
 * A dependency object pairing a From string with a To string; CustomNodeMappingCollection matches
 * From and splits To on commas. Each property's change callback raises PropertyChanged named
 * "ToChanged" or "FromChanged", not "To" or "From", so listeners must watch for those names.
 */
using System.Windows;
using System.ComponentModel;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class NodeMap : DependencyObject, INotifyPropertyChanged
    {
        public NodeMap() { }

        /// <summary>
        /// Arguments are To first, then From: new NodeMap("b,c", "a") maps "a" to "b,c".
        /// </summary>
        public NodeMap( string _To, string _From)
        {
            To = _To; From = _From;
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string To
        {
            // The wrapper only reads and writes the dependency property; the change notification
            // comes from the metadata callback, not from this setter.
            get { return (string)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// The metadata callback runs whenever the stored value changes, whether set through the
        /// wrapper or directly with SetValue.
        /// </summary>
        public static readonly DependencyProperty ToProperty =
                DependencyProperty.Register(
                        "To",
                        typeof(string),
                        typeof(NodeMap),
                        new PropertyMetadata(OnToPropertyChanged));

        private static void OnToPropertyChanged(
            DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            NodeMap _node = dpObj as NodeMap;

            if (_node != null)
            {
                _node.OnToChanged(new RoutedEventArgs());
            }
        }

        internal void OnToChanged(RoutedEventArgs e)
        {
            this.OnPropertyChanged("ToChanged");
        }


        public string From
        {
            get { return (string)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public static readonly DependencyProperty FromProperty =
                DependencyProperty.Register(
                        "From",
                        typeof(string),
                        typeof(NodeMap),
                        new PropertyMetadata(OnFromPropertyChanged));

        private static void OnFromPropertyChanged(
            DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            NodeMap _node = dpObj as NodeMap;

            if (_node != null)
            {
                _node.OnFromChanged(new RoutedEventArgs());
            }
        }

        internal void OnFromChanged(RoutedEventArgs e)
        {
            this.OnPropertyChanged("FromChanged");
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
