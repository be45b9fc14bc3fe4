/*
 * Hosts one FrameworkElement in an adorner above an adorned element and marks the mouse input that
 * reaches the adorner as handled. The content sits in a single ContentPresenter kept in a
 * VisualCollection. GetVisualChild and VisualChildrenCount expose that collection to WPF, so the
 * presenter is measured, arranged and rendered as the adorner's only child. Dispose releases the
 * content and detaches the presenter, after which the adorner reports no visual children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using ComponentArt.Win.DataVisualization;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Adorner for popup windows.
    /// </summary>
    internal class PopupAdorner : Adorner, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Owns the adorner's visual children; it is created with the adorner as parent, so visuals
        /// added to it join the adorner's visual tree.
        /// </summary>
        private VisualCollection _visuals;
        private ContentPresenter _contentPresenter;

        #endregion

        #region Public Methods

        /// <summary>
        /// Releases the resources and removes from the adorner layer.
        /// </summary>
        public void Dispose()
        {
            // Only content that implements IDisposable is disposed; any other element is just
            // released from the presenter.
            if (Content is IDisposable)
                ((IDisposable)Content).Dispose();

            Content = null;
            _visuals.Remove(_contentPresenter);
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates a new instance of a <see cref="PopupAdorner"/>.
        /// </summary>
        public PopupAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            _visuals = new VisualCollection(this);
            _contentPresenter = new ContentPresenter();
            _visuals.Add(_contentPresenter);
        }

        #endregion

        #region Overrides

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling past the adorner, so ancestors do
            // not react to clicks aimed at the popup area; the other mouse overrides below follow
            // the same rule.
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            e.Handled = true;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The adorner asks for exactly what the presenter wants within the constraint.
            _contentPresenter.Measure(constraint);
            return _contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The presenter is stretched over the whole final rectangle rather than only its
            // desired size.
            _contentPresenter.Arrange(new Rect(0, 0, finalSize.Width,
                finalSize.Height));
            return _contentPresenter.RenderSize;
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        #endregion

        public FrameworkElement Content
        {
            // The cast holds because the only writer is this setter, which takes a
            // FrameworkElement, so the value is always a FrameworkElement or null.
            get { return (FrameworkElement)_contentPresenter.Content; }
            set { _contentPresenter.Content = value; }
        }
    }
}
