// Part 005: ToolBarRadioItem, the twin of ToolBarToggleItem.cs with a RadioButton in
// place of the ToggleButton; ToolBar.itemRadioButton_Click keeps its group exclusive.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Navigation
{
	/// <summary>
	/// A ToolBarItem that is one of a mutually exclusive group: checking it unchecks the other
	/// radio items with the same GroupName on the same toolbar.
	/// </summary>
	public class ToolBarRadioItem : ToolBarItem
	{
		/// <summary>
		/// Stays null until OnApplyTemplate runs.
		/// </summary>
		public RadioButton itemRadioButton;

		public event System.EventHandler<System.EventArgs> Click;
		public event System.EventHandler<System.EventArgs> MouseEnter;
		public event System.EventHandler<System.EventArgs> MouseLeave;
		public event System.EventHandler<System.EventArgs> Checked;
		public event System.EventHandler<System.EventArgs> Unchecked;

		/// <summary>
		/// The name of the radio button group for this item.
		/// </summary>
		public string GroupName
		{
			get { return (string)GetValue(GroupNameProperty); }
			set { SetValue(GroupNameProperty, value); }
		}
		public static readonly DependencyProperty GroupNameProperty =
			DependencyProperty.Register("GroupName", typeof(string), typeof(ToolBarRadioItem), new PropertyMetadata(new PropertyChangedCallback(OnGroupNamePropertyChanged)));

		/// <summary>
		/// Gets or sets a value indicating whether this ToolBarRadioItem is currently checked.
		/// </summary>
		public bool IsChecked
		{
			get { return (bool)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}
		public static readonly DependencyProperty IsCheckedProperty =
			DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToolBarRadioItem), new PropertyMetadata(new PropertyChangedCallback(OnIsCheckedPropertyChanged)));

		/// <summary>
		/// Gets or sets the effective icon source to use for the icon when the item is checked.
		/// </summary>
		public ImageSource EffectiveCheckedIconSource
		{
			get { return (ImageSource)GetValue(EffectiveCheckedIconSourceProperty); }
			set { SetValue(EffectiveCheckedIconSourceProperty, value); }
		}
		public static readonly DependencyProperty EffectiveCheckedIconSourceProperty =
			DependencyProperty.Register("EffectiveCheckedIconSource", typeof(ImageSource), typeof(ToolBarRadioItem), null);

		/// <summary>
		/// Gets or sets the filename of the icon to use when the item is checked.
		/// </summary>
		public string CheckedIconSource
		{
			get { return (string)GetValue(CheckedIconProperty); }
			set { SetValue(CheckedIconProperty, value); }
		}
		public static readonly DependencyProperty CheckedIconProperty =
			DependencyProperty.Register("CheckedIconSource", typeof(string), typeof(ToolBarRadioItem), new PropertyMetadata(new PropertyChangedCallback(OnIconPropertyChanged)));

		/// <summary>
		/// The radio button carries the group name, which ToolBar.itemRadioButton_Click compares.
		/// </summary>
		private static void OnGroupNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToolBarRadioItem item = d as ToolBarRadioItem;
			if (item != null && item.itemRadioButton != null)
			{
				item.itemRadioButton.GroupName = item.GroupName;
			}
		}

		private static void OnIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToolBarRadioItem item = d as ToolBarRadioItem;
			if (item != null && item.Parent != null && item.CheckedIconSource != null)
			{
				item.EffectiveCheckedIconSource = item.AddImagesSources(((ToolBar)item.Parent).BaseImageSource, item.CheckedIconSource);
			}
		}

		private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToolBarRadioItem item = d as ToolBarRadioItem;
			if (item != null && item.itemRadioButton != null)
			{
				item.itemRadioButton.IsChecked = item.IsChecked;
			}
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public ToolBarRadioItem()
			: base()
		{
			DefaultStyleKey = typeof(ToolBarRadioItem);
		}

		/// <summary>
		/// Overrides the base implementation to add the radio item wiring. The template must
		/// contain a RadioButton named "ItemRadioButton".
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			itemRadioButton = (RadioButton)GetTemplateChild("ItemRadioButton");
			// Copied even when null: the button's own default is an empty string, and
			// ToolBar.itemRadioButton_Click compares the two.
			itemRadioButton.GroupName = this.GroupName;
			itemRadioButton.IsChecked = this.IsChecked;

			itemRadioButton.Click += new RoutedEventHandler(itemRadioButton_Click);
			itemRadioButton.MouseEnter += new MouseEventHandler(itemRadioButton_MouseEnter);
			itemRadioButton.MouseLeave += new MouseEventHandler(itemRadioButton_MouseLeave);
			itemRadioButton.Checked += new RoutedEventHandler(itemRadioButton_Checked);
			itemRadioButton.Unchecked += new RoutedEventHandler(itemRadioButton_Unchecked);

			OnIconPropertyChanged(this, new DependencyPropertyChangedEventArgs());
		}

		void itemRadioButton_Click(object sender, RoutedEventArgs e)
		{
			if (Click != null) Click(this, new EventArgs());
			((ToolBar)Parent).item_Click(this, e);
		}

		/// <summary>
		/// The toolbar unchecks the rest of the group and shows this item's checked icon.
		/// </summary>
		void itemRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			((ToolBar)Parent).itemRadioButton_Click(sender, e);

			if (Checked != null) Checked(this, new EventArgs());
		}

		void itemRadioButton_Unchecked(object sender, RoutedEventArgs e)
		{
			IsChecked = false;

			if (EffectiveIconSource != null)
			{
				this.icon.Source = EffectiveIconSource;
			}

			if (Unchecked != null) Unchecked(this, new EventArgs());
		}

		void itemRadioButton_MouseLeave(object sender, MouseEventArgs e)
		{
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

		void itemRadioButton_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!IsChecked && EffectiveHoverIconSource != null)
			{
				this.icon.Source = EffectiveHoverIconSource;
			}

			if (MouseEnter != null) MouseEnter(this, new EventArgs());
		}
	}
}
