/*
 * Registers To and From as string dependency properties and passes each change on through
 * INotifyPropertyChanged. Setting either property runs a static callback, which calls the
 * instance's OnToChanged or OnFromChanged, which then calls OnPropertyChanged with a fixed name.
 */
using System.Windows;

namespace ComponentArt.Silverlight.UI.Utils {
	public partial class AttributeMap : DependencyObject, System.ComponentModel.INotifyPropertyChanged {
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The metadata gives no default value, so To starts as null.
		/// </summary>
		public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(string), typeof(AttributeMap), new PropertyMetadata(new PropertyChangedCallback(OnToPropertyChanged)));

		private static void OnToPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
			AttributeMap attributeMap = dpObj as AttributeMap;
			if (attributeMap != null) {
				attributeMap.OnToChanged(new RoutedEventArgs());
			}
		}

		internal void OnToChanged(RoutedEventArgs e) {
			// Listeners receive "ToChanged" here, not the property name "To".
			OnPropertyChanged("ToChanged");
		}

		public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(string), typeof(AttributeMap), new PropertyMetadata(new PropertyChangedCallback(OnFromPropertyChanged)));

		private static void OnFromPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
			AttributeMap attributeMap = dpObj as AttributeMap;
			if (attributeMap != null) {
				attributeMap.OnFromChanged(new RoutedEventArgs());
			}
		}

		internal void OnFromChanged(RoutedEventArgs e) {
			OnPropertyChanged("FromChanged");
		}

		public virtual void OnPropertyChanged(string propertyName) {
			// Copying the delegate first means the null check and the call use the same subscriber
			// list, even if a handler unsubscribes in between.
			System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public AttributeMap() {
		}
		
		public AttributeMap(string _To, string _From) {
			// No handler can be attached yet, so these assignments raise no event that anyone
			// sees.
			this.To = _To;
			this.From = _From;
		}
	}
}
