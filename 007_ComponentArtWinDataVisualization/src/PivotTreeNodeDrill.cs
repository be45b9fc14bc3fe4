/*
 * Draws the expand and collapse glyph of a pivot tree node and toggles the node when clicked. The
 * template must supply both glyph elements. UpdateState shows at most one of them, chosen from
 * IsExpandable and IsExpanded, and runs when the template is applied or when either property is
 * set through its CLR setter. A click flips IsExpanded here and copies it to OwningNode, and the
 * node then loads or renders its children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Data.MD;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// Represents the UI component that creates the expand/collapse button on PivotTreeNode (e.g. if the node has child nodes).
    /// </summary>
    public class PivotTreeNodeDrill : Control
    {
        #region Template elements
        /// <summary>
        /// Glyph shown while the node can expand but is collapsed; null until OnApplyTemplate finds
        /// it.
        /// </summary>
        private FrameworkElement _expandElement;
		/// <summary>
		/// UI element used to collapse the node
		/// </summary>
        private FrameworkElement _collapseElement;
        #endregion

        #region Dependency properties
        /// <summary>
        /// The metadata registers no change callback, so the glyphs refresh only when the value
        /// goes through the CLR setter below.
        /// </summary>
        public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register("IsExpandable", typeof(bool), typeof(PivotTreeNodeDrill), new PropertyMetadata(false, null));
        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set
            {
                SetValue(IsExpandableProperty, value);
                UpdateState();
            }
        }

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(PivotTreeNodeDrill), new PropertyMetadata(false, null));
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set
            {
                SetValue(IsExpandedProperty, value);
                UpdateState();
            }
        }
        #endregion
        public PivotTreeNode OwningNode { get; set; }
        public PivotTreeNodeDrill()
        {
            DefaultStyleKey = typeof(PivotTreeNodeDrill);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _expandElement = GetTemplateChild("ExpandElement") as FrameworkElement;
            _collapseElement = GetTemplateChild("CollapseElement") as FrameworkElement;
            // Both glyphs are required because UpdateState switches between them; a template
            // without either one fails at once.
            if (_expandElement == null || _collapseElement == null)
                throw new MissingTemplateException("PivotTreeNodeDrill missing core template elements!");

            // The handler is attached to the whole control, so a press anywhere on the drill area
            // toggles the node.
            base.MouseLeftButtonDown += new MouseButtonEventHandler(ExpandCollapseElement_MouseLeftButtonDown);
            UpdateState();
        }

        private void ExpandCollapseElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag flips here first so the glyph updates even with no OwningNode; the node
            // then receives the same value.
            IsExpanded = !IsExpanded;
            if (OwningNode != null)
                OwningNode.IsExpanded = IsExpanded;
            // Marking the press handled keeps it from going on up the tree as an unhandled press.
            e.Handled = true;
        }
        void UpdateState()
        {
            if (_expandElement != null)
                _expandElement.Visibility = (IsExpandable && !IsExpanded) ? Visibility.Visible : Visibility.Collapsed;
            if (_collapseElement != null)
                _collapseElement.Visibility = (IsExpandable && IsExpanded) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
