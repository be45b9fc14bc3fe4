/*
 * Request parameter whose Name is a WPF dependency property, so it can be set from XAML or through
 * binding. Its value comes from the MethodParameter base. XmlaDiscoverMethod and XmlaExecuteMethod
 * write each parameter as an element named by Name and holding that value's text.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Data.Soap
{
	public class SoapMethodParameter : MethodParameter
	{
		#region Fields (1)

		/// <summary>
		/// Registered with a null default, so a parameter whose Name is never set has a null Name.
		/// </summary>
		public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(SoapMethodParameter), new PropertyMetadata(null, OnNameChanged));

		#endregion Fields

		#region Constructors (1)

		public SoapMethodParameter()
		{
		}

		#endregion Constructors 


		#region Properties (1)

		public string Name
		{
			get { return (string)GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}

		#endregion Properties 


		#region Methods (3)

		// Private Methods (3) 

		static void OnNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// The registration callback is static, so it casts the owner back and forwards the old
			// and new values to the instance overload.
			SoapMethodParameter parameter = (SoapMethodParameter)o;
			parameter.OnNameChanged((string)e.OldValue, (string)e.NewValue);
		}

		void OnNameChanged(string oldValue, string newValue)
		{
		}

		#endregion Methods
	}
}
