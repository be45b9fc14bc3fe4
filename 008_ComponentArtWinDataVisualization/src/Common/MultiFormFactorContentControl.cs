/*
 * Hosts one of several alternative layouts, FormFactor objects, inside the ContentControl named
 * LayoutRoot in its template, choosing one by the control's current size. On each size change it
 * looks for a factor whose strict minimum and maximum width and height bounds contain the size and
 * whose optional height-to-width ratio limits fit, preferring narrower ranges, and falls back to a
 * factor with all four bounds zero. Loading a factor sizes its content to the control, passes on
 * the DataContext and updates CurrentFormFactor, which raises FormFactorChanged. With AutoSwitch
 * off, the current layout is only resized.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel.Design;
using System.Security.Permissions;


namespace ComponentArt.Win.DataVisualization.Common
{
    public sealed class MultiFormFactorContentControl : Control
    {
        #region Fields

        private bool _autoSwitch = true;
        public ContentControl LayoutRoot { get; set; }

        /// <summary>
        /// Raised with a FormFactorChangedEventArgs that carries the old and new factors, even
        /// though the declared handler type is plain EventHandler.
        /// </summary>
        public event EventHandler FormFactorChanged;

        public static readonly DependencyProperty CurrentFormFactorProperty =
            DependencyProperty.Register("CurrentFormFactor", typeof(FormFactor), typeof(MultiFormFactorContentControl), new PropertyMetadata(null, OnCurrentFormFactorPropertyChanged));

        public FormFactor CurrentFormFactor
        {
            get { return (FormFactor)GetValue(CurrentFormFactorProperty); }
            private set { SetValue(CurrentFormFactorProperty, value); }
        }

        /// <summary>
        /// Dependency property semantics mean this runs only when CurrentFormFactor changes to a
        /// different object, so reloading the same factor raises no event.
        /// </summary>
        private static void OnCurrentFormFactorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiFormFactorContentControl me = d as MultiFormFactorContentControl;
            FormFactor newValue = (FormFactor)e.NewValue;

            EventHandler de = me.FormFactorChanged;
            if (de != null)
            {
                de(me, new FormFactorChangedEventArgs(e.OldValue as FormFactor, e.NewValue as FormFactor));
            }
        }

        public bool AutoSwitch
        {
            get { return _autoSwitch; }
            set
            { _autoSwitch = System.Convert.ToBoolean(value); }
        }

        public static readonly DependencyProperty FormFactorsProperty =
            DependencyProperty.Register("FormFactors", typeof(FormFactorCollection), typeof(MultiFormFactorContentControl), new PropertyMetadata(null, OnFormFactorsPropertyChanged));

        public FormFactorCollection FormFactors
        {
            get { return (FormFactorCollection)GetValue(FormFactorsProperty); }
            set { SetValue(FormFactorsProperty, value); }
        }

        private static void OnFormFactorsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiFormFactorContentControl me = d as MultiFormFactorContentControl;
            FormFactorCollection newValue = (FormFactorCollection)e.NewValue;

        }

        #endregion

        #region Ctor

        static MultiFormFactorContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiFormFactorContentControl), new FrameworkPropertyMetadata(typeof(MultiFormFactorContentControl)));
        }

        public MultiFormFactorContentControl()
        {
            this.DefaultStyleKey = typeof(MultiFormFactorContentControl);

            // components
            FormFactors = new FormFactorCollection();

            this.SizeChanged += new SizeChangedEventHandler(MultiFormFactorContentControl_SizeChanged);
        }

        /// <summary>
        /// Loads the first factor whose Name matches and returns false when none does.
        /// </summary>
        public bool LoadFormFactor(string FormFactorName)
        {
            bool bSuccess = false;
            foreach (FormFactor ff in FormFactors)
            {
                if (ff.Name == FormFactorName)
                {
                    return LoadFormFactor(ff);
                }
            }


            return bSuccess;
        }

        /// <summary>
        /// The factor's Content must be a FrameworkElement, and LayoutRoot must already have been
        /// found by OnApplyTemplate. The content is sized to the control's current actual size
        /// before display.
        /// </summary>
        public bool LoadFormFactor(FormFactor FormFactorObj)
        {
            bool bSuccess = false;


            ((FrameworkElement)FormFactorObj.Content).Width = this.ActualWidth;
            ((FrameworkElement)FormFactorObj.Content).Height = this.ActualHeight;



            FormFactorObj.DataContext = this.DataContext;

            // Unload current form factor.. 
            LayoutRoot.Content = null;

            // Load
            LayoutRoot.Content = FormFactorObj;

            // Set after the factor is placed in LayoutRoot, so FormFactorChanged handlers see the
            // new layout already in place.
            CurrentFormFactor = FormFactorObj;
            bSuccess = true;
            return bSuccess;
        }
        #endregion

        private bool templateApplied = false;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // LayoutRoot is null when the template has no part with that name or the part is not a
            // ContentControl; size handling then does nothing.
            LayoutRoot = this.GetTemplateChild("LayoutRoot") as ContentControl;

            templateApplied = true;
        }


        private void MultiFormFactorContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A size change can arrive before the template is applied, so the template part is
            // looked up here on demand.
            if (!templateApplied)
            {
                OnApplyTemplate();
            }


            if (FormFactors == null || FormFactors.Count == 0 || LayoutRoot == null)
            {
                return;
            }
            // With AutoSwitch off, a layout loaded earlier through LoadFormFactor keeps being
            // stretched to the control's size.
            if (AutoSwitch == false)
            {
                if (LayoutRoot.Content != null)
                {
                    ((FrameworkElement)((FormFactor)LayoutRoot.Content).Content).Width = this.ActualWidth;
                    ((FrameworkElement)((FormFactor)LayoutRoot.Content).Content).Height = this.ActualHeight;
                }
                return;
            }
            FormFactor _TargetFormFactor = null;
            FormFactor _TargetFormFactor_NoCriteria = null;


            foreach (FormFactor ff in FormFactors)
            {
                // A factor with all four bounds zero is the fallback; if there are several, the
                // last one in the collection wins.
                if (ff.MaxHeight == 0 && ff.MaxWidth == 0 && ff.MinHeight == 0 && ff.MinWidth == 0)
                {
                    _TargetFormFactor_NoCriteria = ff;
                }
                else
                {
                    // All bounds are exclusive, so a factor with any bound nonzero also needs
                    // positive maxima to ever match. The loop only replaces the current pick with
                    // a factor whose maxima are both smaller and whose minima are both at least as
                    // large. For example, at 300×200, a factor with maxima 350×250 and minima
                    // 150×150 replaces one with maxima 400×300 and minima 100×100, but not the
                    // other way round.
                    if (this.ActualHeight < ff.MaxHeight && this.ActualWidth < ff.MaxWidth && this.ActualWidth > ff.MinWidth && this.ActualHeight > ff.MinHeight)
                    {
                        if (_TargetFormFactor == null || ff.MaxHeight < _TargetFormFactor.MaxHeight)
                        {
                            if (_TargetFormFactor == null || ff.MaxWidth < _TargetFormFactor.MaxWidth)
                            {
                                if (_TargetFormFactor == null || ff.MinHeight >= _TargetFormFactor.MinHeight)
                                {
                                    if (_TargetFormFactor == null || ff.MinWidth >= _TargetFormFactor.MinWidth)
                                    {
                                        // The ratio is height over width, so a 300 wide, 200 high
                                        // control gives about 0.667. A limit of zero disables that
                                        // check, and the check also applies to the first
                                        // candidate.
                                        if (ff.MinAspectRatio == 0 || this.ActualHeight / this.ActualWidth >= ff.MinAspectRatio)
                                        {
                                            if (ff.MaxAspectRatio == 0 || this.ActualHeight / this.ActualWidth <= ff.MaxAspectRatio)
                                            {
                                                _TargetFormFactor = ff;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (_TargetFormFactor == null && _TargetFormFactor_NoCriteria != null)
            {
                _TargetFormFactor = _TargetFormFactor_NoCriteria;
            }

            // Only a different factor is reloaded, and reloading resets its size and DataContext.
            // When the pick is unchanged, its content is just resized to the control.
            if (_TargetFormFactor != null && LayoutRoot.Content != _TargetFormFactor)
            {
                LoadFormFactor(_TargetFormFactor);
            }
            else if (_TargetFormFactor != null && LayoutRoot.Content == _TargetFormFactor)
            {
                ((FrameworkElement)((FormFactor)LayoutRoot.Content).Content).Width = this.ActualWidth;
                ((FrameworkElement)((FormFactor)LayoutRoot.Content).Content).Height = this.ActualHeight;
            }
            else if(_TargetFormFactor == null)// Nothing suitable
            {
                // With no match and no fallback, the area is cleared, but CurrentFormFactor keeps
                // its last value.
                LayoutRoot.Content = null;
            }

        }
    }


}
