// Part 006: an entry of the ComboBox's drop-down list.
namespace ComponentArt.Silverlight.UI.Input
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// An item of a ComboBox. Text is what the box shows and filters on; Content defaults to it.
    /// </summary>
    [TemplateVisualState(GroupName = GroupCommonStates, Name = StateNormal)]
    [TemplateVisualState(GroupName = GroupCommonStates, Name = StateHighlighted)]
    [TemplateVisualState(GroupName = GroupSelectionStates, Name = StateUnselected)]
    [TemplateVisualState(GroupName = GroupSelectionStates, Name = StateSelected)]
    public class ComboBoxItem : ContentControl
    {
        /// <summary>
        /// The two state groups are independent, so an item can be highlighted and selected at the
        /// same time; these names must match the TemplateVisualState attributes and the states in
        /// the item's template.
        /// </summary>
        const string GroupCommonStates = "CommonStates";
        const string StateNormal = "Normal";
        const string StateHighlighted = "Highlighted";
        const string GroupSelectionStates = "SelectionStates";
        const string StateUnselected = "Unselected";
        const string StateSelected = "Selected";

        /// <summary>
        /// The ComboBox whose list holds the item; set when the list is filled.
        /// </summary>
        internal ComboBox ParentComboBox;

        /// <summary>
        /// ChangeVisualState reads both flags on every call, so each setter stores its flag first
        /// and then redraws both groups.
        /// </summary>
        private bool _isSelected;
        private bool _isHighlighted;

        public ComboBoxItem()
        {
            // The item takes its template from the default style keyed by the ComboBoxItem type.
            DefaultStyleKey = typeof(ComboBoxItem);
        }

        public ComboBoxItem(string text)
            : this()
        {
            Text = text;
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ComboBoxItem), new PropertyMetadata(OnTextPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// An item without content of its own shows its text.
        /// </summary>
        static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)d;
            // Content is replaced only while it is empty or text, so an element set as Content
            // stays; after Text "a" then "b", a Content of "a" becomes "b".
            if (item.Content == null || item.Content is string)
                item.Content = e.NewValue;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // The setter is internal, so only code in this assembly changes the selection.
            internal set
            {
                _isSelected = value;
                ChangeVisualState(true);
            }
        }

        internal bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                ChangeVisualState(true);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Passing false moves to the current states without animating when the template is
            // first applied.
            ChangeVisualState(false);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // An item outside a ComboBox's list has no parent, so hovering and clicking it does
            // nothing.
            if (ParentComboBox != null)
                ParentComboBox.HighlightItem(this);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (ParentComboBox != null)
            {
                // The click is marked handled only when a ComboBox takes it.
                e.Handled = true;
                ParentComboBox.OnItemClick(this);
            }
        }

        void ChangeVisualState(bool useTransitions)
        {
            VisualStateManager.GoToState(this, _isHighlighted ? StateHighlighted : StateNormal, useTransitions);
            VisualStateManager.GoToState(this, _isSelected ? StateSelected : StateUnselected, useTransitions);
        }
    }
}
