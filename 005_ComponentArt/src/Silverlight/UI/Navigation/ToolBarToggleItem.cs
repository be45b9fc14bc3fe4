using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Navigation
{
	/// <summary>
	/// A toggleable ToolBarItem. If you specify a GroupName for the item, it will become part
	/// of a radio button style mutually exclusive group with others of the same group name on the same toolbar.
	/// If a GroupName is not specified, it is restricted to toggling on and off only with no exclusive grouping.
	/// </summary>
	public class ToolBarToggleItem : ToolBarItem
	{
		/// <summary>
		/// Stays null until OnApplyTemplate runs, so code that can run before the template is
		/// applied has to check it first.
		/// </summary>
		public ToggleButton itemToggleButton;

		public event System.EventHandler<System.EventArgs> Click;
		public event System.EventHandler<System.EventArgs> MouseEnter;
		public event System.EventHandler<System.EventArgs> MouseLeave;
		public event System.EventHandler<System.EventArgs> Checked;
		public event System.EventHandler<System.EventArgs> Unchecked;

		/// <summary>
		/// The name of the radio button group for this item.  If no group is specified
		/// the item will become a normal, checkbox style toggle item which can independently
		/// be checked and unchecked.  Generally, you specify a group name to establish radio button functionality.
		/// </summary>
		public string GroupName
		{
			get { return (string)GetValue(GroupNameProperty); }
			set { SetValue(GroupNameProperty, value); }
		}
		public static readonly DependencyProperty GroupNameProperty =
			DependencyProperty.RegisterAttached("GroupName", typeof(string), typeof(ToolBarToggleItem), new PropertyMetadata(new PropertyChangedCallback(OnGroupNamePropertyChanged)));

		/// <summary>
		/// Gets or sets a value indicating whether this ToolBarToggleItem is currently checked.
		/// </summary>
		public bool IsChecked
		{
			get { return (bool)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}
		public static readonly DependencyProperty IsCheckedProperty =
			DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(ToolBarToggleItem), new PropertyMetadata(new PropertyChangedCallback(OnIsCheckedPropertyChanged)));

		/// <summary>
		/// Gets or sets the effective icon source to use for the icon when a button is in checked state.
		/// </summary>
		new public ImageSource EffectiveCheckedIconSource
		{
			get { return (ImageSource)GetValue(EffectiveCheckedIconSourceProperty); }
			set { SetValue(EffectiveCheckedIconSourceProperty, value); }
		}
		public static readonly DependencyProperty EffectiveCheckedIconSourceProperty =
			DependencyProperty.Register("EffectiveCheckedIconSource", typeof(ImageSource), typeof(ToolBarToggleItem), new PropertyMetadata(new PropertyChangedCallback(OnEffectiveCheckedIconSourcePropertyChanged)));

		/// <summary>
		/// Gets or sets the filename of the icon to use when the button is in checked state.
		/// </summary>
		new public string CheckedIconSource
		{
			get { return (string)GetValue(CheckedIconProperty); }
			set { SetValue(CheckedIconProperty, value); }
		}
		public static readonly DependencyProperty CheckedIconProperty =
			DependencyProperty.RegisterAttached("CheckedIconSource", typeof(string), typeof(ToolBarToggleItem), new PropertyMetadata(new PropertyChangedCallback(OnIconPropertyChanged)));

		/// <summary>
		/// Gets or sets the effective icon source to use for the icon when a button is in checked state and hovered.
		/// </summary>
		new public ImageSource EffectiveCheckedHoverIconSource
		{
			get { return (ImageSource)GetValue(EffectiveCheckedHoverIconSourceProperty); }
			set { SetValue(EffectiveCheckedHoverIconSourceProperty, value); }
		}
		public static readonly DependencyProperty EffectiveCheckedHoverIconSourceProperty =
			DependencyProperty.Register("EffectiveCheckedHoverIconSource", typeof(ImageSource), typeof(ToolBarToggleItem), new PropertyMetadata(new PropertyChangedCallback(OnEffectiveCheckedHoverIconSourcePropertyChanged)));

		/// <summary>
		/// Gets or sets the filename of the icon to use when the button is in checked state and hovered.
		/// </summary>
		new public string CheckedHoverIconSource
		{
			get { return (string)GetValue(CheckedHoverIconProperty); }
			set { SetValue(CheckedHoverIconProperty, value); }
		}
		public static readonly DependencyProperty CheckedHoverIconProperty =
			DependencyProperty.RegisterAttached("CheckedHoverIconSource", typeof(string), typeof(ToolBarToggleItem), new PropertyMetadata(new PropertyChangedCallback(OnIconPropertyChanged)));


		private static void OnEffectiveCheckedHoverIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{ }
		private static void OnEffectiveCheckedIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{ }
		private static void OnGroupNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{ }
		/// <summary>
		/// Does nothing while the item has no Parent, so icon names set before the item is placed
		/// take effect only when OnApplyTemplate calls this again. Parent must be a ToolBar, or the
		/// cast throws.
		/// </summary>
		private static void OnIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToolBarToggleItem item = d as ToolBarToggleItem;
			if (item != null && item.Parent != null)
			{
				if (item.CheckedIconSource != null)
				{
					item.EffectiveCheckedIconSource = item.AddImagesSources(((ToolBar)item.Parent).BaseImageSource, item.CheckedIconSource);
				}
				if (item.CheckedHoverIconSource != null)
				{
					item.EffectiveCheckedHoverIconSource = item.AddImagesSources(((ToolBar)item.Parent).BaseImageSource, item.CheckedHoverIconSource);
				}
			}
		}
		/// <summary>
		/// Pushes the value to the toggle button. Its Checked/Unchecked handler then writes the
		/// same value back to IsChecked, and because the value has not changed this callback does
		/// not run again, which ends the loop.
		/// </summary>
		private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToolBarToggleItem item = d as ToolBarToggleItem;
			if (item != null)
			{
				if (item.itemToggleButton != null)
				{
					item.itemToggleButton.IsChecked = item.IsChecked;
				}
			}
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public ToolBarToggleItem()
			: base()
		{
			DefaultStyleKey = typeof(ToolBarToggleItem);
		}

		/// <summary>
		/// Overrides the base implementation to add the toggle item wiring
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template must contain a ToggleButton named "ItemToggleButton". If it doesn't,
			// this is null and the handler wiring below throws.
			itemToggleButton = (ToggleButton)GetTemplateChild("ItemToggleButton");
			if (this.GroupName != null)
			{
				// Copied only here. OnGroupNamePropertyChanged does nothing, so the Tag keeps the
				// GroupName that was set when the template was applied.
				itemToggleButton.Tag = this.GroupName;
			}
			itemToggleButton.IsChecked = this.IsChecked;

			itemToggleButton.Click += new RoutedEventHandler(itemToggleButton_Click);
			itemToggleButton.MouseEnter += new MouseEventHandler(itemToggleButton_MouseEnter);
			itemToggleButton.MouseLeave += new MouseEventHandler(itemToggleButton_MouseLeave);
			itemToggleButton.Checked += new RoutedEventHandler(itemToggleButton_Checked);
			itemToggleButton.Unchecked += new RoutedEventHandler(itemToggleButton_Unchecked);

			// Computes the effective checked icons now that Parent is set, covering icon names
			// assigned earlier while Parent was still null.
			OnIconPropertyChanged(this, new DependencyPropertyChangedEventArgs());

			if (IsChecked && EffectiveCheckedIconSource != null)
			{
				this.icon.Source = EffectiveCheckedIconSource;
			}
		}

		/// <summary>
		/// Toggle button click event, raised locally and forwarded to the parent toolbar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void itemToggleButton_Click(object sender, RoutedEventArgs e)
		{
			// Subscribers see Click before the parent toolbar handles it. Parent must be a
			// ToolBar.
			if (Click != null) Click(this, new EventArgs());
			((ToolBar)Parent).item_Click(this, e);
		}

		/// <summary>
		/// Toggle button checked state, driven by the toggle button level event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void itemToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			// Keeps the dependency property in step when the user clicks the button.
			IsChecked = true;

			// Prefers the checked hover icon while the pointer is over the button, then the plain
			// checked icon. If neither is set, the current icon stays.
			if (itemToggleButton.IsMouseOver && EffectiveCheckedHoverIconSource != null)
			{
				this.icon.Source = EffectiveCheckedHoverIconSource;
			}
			else if (EffectiveCheckedIconSource != null)
			{
				this.icon.Source = EffectiveCheckedIconSource;
			}

			((ToolBar)Parent).itemToggleRadioButton_Click(sender, e);

			// Raised only after the parent toolbar has been told about the check.
			if (Checked != null) Checked(this, new EventArgs());
		}

		/// <summary>
		/// Toggle button unchecked state, driven by the toggle button level event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void itemToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			IsChecked = false;

			// Unchecked falls back to the ToolBarItem hover and normal icons.
			if (itemToggleButton.IsMouseOver && EffectiveHoverIconSource != null)
			{
				this.icon.Source = EffectiveHoverIconSource;
			}
			else if (EffectiveIconSource != null)
			{
				this.icon.Source = EffectiveIconSource;
			}

			if (Unchecked != null) Unchecked(this, new EventArgs());
		}

		/// <summary>
		/// Local MouseLeave, driven by the toggle button level, state is different than ToolBarItem only
		/// in that only the checked state icon transitions are allowed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void itemToggleButton_MouseLeave(object sender, MouseEventArgs e)
		{
			// A checked item with no checked icon keeps whatever icon it shows now, rather than
			// switching to the normal icon.
			if (IsChecked)
			{
				if (EffectiveCheckedIconSource != null)
				{
					this.icon.Source = EffectiveCheckedIconSource;
				}
			}
			else if (EffectiveIconSource != null)
			{
				this.icon.Source = EffectiveIconSource;
			}

			if (MouseLeave != null) MouseLeave(this, new EventArgs());
		}

		/// <summary>
		/// Local MouseEnter, driven by the toggle button level, state is different than ToolBarItem only
		/// in that only the checked state icon transitions are allowed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void itemToggleButton_MouseEnter(object sender, MouseEventArgs e)
		{
			// A checked item with no checked hover icon keeps its current icon on hover.
			if (IsChecked)
			{
				if (EffectiveCheckedHoverIconSource != null)
				{
					this.icon.Source = EffectiveCheckedHoverIconSource;
				}
			}
			else if (EffectiveHoverIconSource != null)
			{
				this.icon.Source = EffectiveHoverIconSource;
			}

			if (MouseEnter != null) MouseEnter(this, new EventArgs());
		}
	}
}
