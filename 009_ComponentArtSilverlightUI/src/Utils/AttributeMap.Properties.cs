/*
 * Exposes To and From as string wrappers over the dependency properties that AttributeMap
 * registers.
 */
namespace ComponentArt.Silverlight.UI.Utils {
	public partial class AttributeMap : System.Windows.DependencyObject, System.ComponentModel.INotifyPropertyChanged {
		public string To {
			get {
				return (string)GetValue(ToProperty);
			}
			set {
				// SetValue runs the change callback only when the stored value actually changes.
				SetValue(ToProperty, value);
			}
		}
		public string From {
			get {
				return (string)GetValue(FromProperty);
			}
			set {
				SetValue(FromProperty, value);
			}
		}
	}
}
