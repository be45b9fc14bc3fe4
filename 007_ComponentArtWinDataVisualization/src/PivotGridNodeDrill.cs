/*
 * Toggle glyph inside a pivot node that shows either an expand element or a collapse element. A
 * click flips its own expanded flag and pushes the new value to its owning node. UpdateState turns
 * both flags into visibilities, and it runs from the property setters and again once the template
 * has supplied the two elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class PivotGridNodeDrill : Control
    {

        #region Fields (4)

        public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register(
            "IsExpandable", typeof(bool), typeof(PivotGridNodeDrill), new PropertyMetadata(false));

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded", typeof(bool), typeof(PivotGridNodeDrill), new PropertyMetadata(false));

        private FrameworkElement _expandElement;
        private FrameworkElement _collapseElement;
        #endregion Fields

        #region Constructors (1)

        public PivotGridNodeDrill()
        {
            this.DefaultStyleKey = typeof(PivotGridNodeDrill);
        }

        #endregion Constructors

        #region Properties (3)

        /// <summary>
        /// Only assignments through this CLR property refresh the glyph; a value set on the
        /// dependency property directly, as a binding does, does not call UpdateState.
        /// </summary>
        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set 
            { 
                SetValue(IsExpandableProperty, value);

                UpdateState();
            }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set 
            { 
                SetValue(IsExpandedProperty, value);

                UpdateState();
            }
        }

        public PivotGridNode OwningNode { get; set; }

        #endregion Properties

        #region Methods (3)

        // Public Methods (1) 

        public override void OnApplyTemplate()
        {
            // Both named elements are required, and a template lacking either throws
            // MissingTemplateException.
            base.OnApplyTemplate();

            this._expandElement = GetTemplateChild("ExpandElement") as FrameworkElement;
            this._collapseElement = GetTemplateChild("CollapseElement") as FrameworkElement;

            if (this._expandElement == null || this._collapseElement == null)
                throw new MissingTemplateException("PivotGridNodeDrill missing core template elements!");

            // The handler listens on the whole control, not just the two elements, so a press
            // anywhere on it toggles.
            this.MouseLeftButtonDown += ExpandCollapseElement_MouseLeftButtonDown;

            UpdateState();
        }

        // Private Methods (2) 

        void ExpandCollapseElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With a null OwningNode the glyph still toggles, but nothing is drilled.
            IsExpanded = !IsExpanded;

            if (OwningNode != null)
            {
                OwningNode.IsExpanded = IsExpanded;
            }

            // Marked handled so containing elements that skip handled events do not also react to
            // this press.
            e.Handled = true;
        }

        /// <summary>
        /// When IsExpandable is false both elements are hidden. Otherwise exactly one shows: expand
        /// while collapsed, collapse while expanded. Before the template is applied both fields are
        /// null and nothing changes.
        /// </summary>
        private void UpdateState()
        {
            if (_expandElement != null)
                _expandElement.Visibility = (IsExpandable && !IsExpanded) ? Visibility.Visible : Visibility.Collapsed;

            if (_collapseElement != null)
                _collapseElement.Visibility = (IsExpandable && IsExpanded) ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion Methods
    }
}
