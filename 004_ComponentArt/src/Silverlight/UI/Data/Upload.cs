using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Browser;
using System.IO;
using System.Windows.Threading;
using ComponentArt.Silverlight.UI.Utils;
using WrapPanel = ComponentArt.Silverlight.UI.Utils.WrapPanel;

namespace ComponentArt.Silverlight.UI.Data {
    /// <summary>
    /// Represents a Upload control for uploading files to the server from the browser.
    /// </summary>
    [TemplatePart(Name = "WarningPopup", Type = typeof(Popup))]
    [TemplateVisualState(Name = "Normal", GroupName = "UploadControlStates")]
    [TemplateVisualState(Name = "Uploading", GroupName = "UploadControlStates")]
    [TemplateVisualState(Name = "FileSelection", GroupName = "UploadControlStates")]
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Grid))]
    [TemplateVisualState(Name = "Error", GroupName = "UploadControlStates")]
    [TemplatePart(Name = "RootBorder", Type = typeof(Border))]
    [TemplatePart(Name = "RootGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "ItemsBorder", Type = typeof(Border))]
    [TemplatePart(Name = "ItemsGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "ItemsScrollViewer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "ItemsWrapPanel", Type = typeof(WrapPanel))]
    [TemplatePart(Name = "HeaderText", Type = typeof(TextBlock))]
    [TemplatePart(Name = "SelectFilesButton", Type = typeof(Button))]
    [TemplatePart(Name = "UploadFilesButton", Type = typeof(Button))]
    [TemplatePart(Name = "GroupProgressBar", Type = typeof(ProgressBar))]
    [TemplatePart(Name = "GroupCancelButton", Type = typeof(Button))]
    [TemplatePart(Name = "GroupPercentText", Type = typeof(TextBlock))]
    public class Upload : ContentControl, INotifyPropertyChanged, IControl, IDisposable {
        /// <summary>
        /// Holds 10,000, the number of 100-nanosecond ticks in one millisecond.
        /// </summary>
        internal const long NSPerMS = TimeSpan.TicksPerMillisecond;

        internal const string GroupName = "UploadControlStates";
        internal const string NormalState = "Normal";
        internal const string UploadingState = "Uploading";
        internal const string FileSelectionState = "FileSelection";
        internal const string ErrorState = "Error";

        internal const string Part_LayoutRoot = "LayoutRoot";
        internal const string Part_RootBorder = "RootBorder";
        internal const string Part_RootGrid = "RootGrid";
        internal const string Part_ItemsBorder = "ItemsBorder";
        internal const string Part_ItemsGrid = "ItemsGrid";
        internal const string Part_ItemsScrollViewer = "ItemsScrollViewer";
        internal const string Part_ItemsWrapPanel = "ItemsWrapPanel";
        internal const string Part_HeaderText = "HeaderText";
        internal const string Part_SelectFilesButton = "SelectFilesButton";
        internal const string Part_UploadFilesButton = "UploadFilesButton";
        internal const string Part_GroupProgressBar = "GroupProgressBar";
        internal const string Part_GroupCancelButton = "GroupCancelButton";
        internal const string Part_GroupPercentText = "GroupPercentText";
        internal const string Part_WarningPopup = "WarningPopup";
        #region properties internal

        #region Template Parts

        internal Grid _layoutRoot;
        internal Border _rootBorder;
        internal Grid _rootGrid;
        internal Border _itemsBorder;
        internal Grid _itemsGrid;
        internal ScrollViewer _itemsScrollViewer;
        internal WrapPanel _itemsWrapPanel;
        internal TextBlock _headerText;
        internal Button _selectFilesButton;
        internal Button _uploadFilesButton;
        internal ProgressBar _groupProgressBar;
        internal Button _groupCancelButton;
        internal TextBlock _groupPercentText;
        internal Popup _warningPopup;

        #endregion

        #region internals
        internal ObservableCollection<UploadItem> _items;
        internal Queue<UploadItem> _queue;
        /// <summary>
        /// Only ever increases in this class.
        /// </summary>
        private uint _numberOfFailures = 0;

        /// <summary>
        /// The underscored fields hold totals for finished items only; the plain ones add the
        /// partial progress of the item in flight. Example: 3 queued items, 2 finished, the third
        /// at 40%: _overallProgress 200, OverallProgress 240, _totalProgress 300.
        /// </summary>
        internal double OverallProgress = 0d;
        internal double _overallProgress = 0d;
        internal double _totalProgress = 0d;

        /// <summary>
        /// Byte counterparts of the progress fields; _totalBytes is the sum of the queued file
        /// lengths when BeginUpload ran, minus any removed items.
        /// </summary>
        internal long OverallBytes = 0;
        internal long _overallBytes = 0;
        internal long _totalBytes = 0;

        internal Dictionary<string, string> _urlParameters;
        /// <summary>
        /// Set by CancelUpload and cleared by BeginUpload; the success handler checks it before
        /// starting the next item.
        /// </summary>
        internal bool _uploadCancelled = false;
        /// <summary>
        /// Compared with MaximumFileCount both before opening the dialog and before each upload.
        /// </summary>
        internal int _totalUploads = 0;

        internal OpenFileDialog ofd;

        internal Storyboard _progressStoryboard;
        internal DoubleAnimation _progressAnimation;
        internal DispatcherTimer _scrollTimer;
        #endregion

        #endregion

        #region public properties

        /// <summary>
        /// The collection of upload items.
        /// </summary>
        public ObservableCollection<UploadItem> Items {
            get { return _items; }
        }
        #endregion


        #region modifications for IControl
        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Called before the PropertyChanged event occurs.</summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        internal virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Event definitions

        #region item success
        /// <summary>Delegate for the event handler that is called when the UploadItemSuccess event is raised.</summary>
        public delegate void UploadItemSuccessEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload is successful.</summary>
        public event UploadItemSuccessEventHandler UploadItemSuccess;

        /// <summary>
        /// Raises the UploadItemSuccess event.
        /// </summary>
        /// <param name="ui"></param>
        internal virtual void OnUploadItemSuccess(UploadItem ui) {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            UploadItemSuccessEventHandler uploadItemSuccess = UploadItemSuccess;
            UploadEventArgs args = new UploadEventArgs(ui, UploadStates.Succeeded, 100);
            if (uploadItemSuccess != null) uploadItemSuccess(this, args);
        }
        #endregion

        #region item progress
        /// <summary>Delegate for the event handler that is called when the UploadItemProgressChanged event is raised.</summary>
        public delegate void UploadItemProgressChangedEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload changes progress.</summary>
        public event UploadItemProgressChangedEventHandler UploadItemProgressChanged;

        /// <summary>
        /// Raises the UploadItemProgressChanged event.
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="uea"></param>
        internal virtual void OnUploadItemProgressChanged(UploadItem ui, Uploader.UploaderEventArgs uea) {
            UploadItemProgressChangedEventHandler uploadItemProgressChanged = UploadItemProgressChanged;
            // The uploader reports progress in percent.
            UploadEventArgs args = new UploadEventArgs(ui, UploadStates.InProgress, uea.uploadProgress);
            if (uploadItemProgressChanged != null) uploadItemProgressChanged(this, args);
        }
        #endregion

        #region item fail
        /// <summary>Delegate for the event handler that is called when the UploadItemFailed event is raised.</summary>
        public delegate void UploadItemFailedEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload fails.</summary>
        public event UploadItemFailedEventHandler UploadItemFailed;

        /// <summary>
        /// Raises the UploadItemFailed event.
        /// </summary>
        /// <param name="ui"></param>
        internal virtual void OnUploadItemFail(UploadItem ui) {
            UploadItemFailedEventHandler failed = UploadItemFailed;
            UploadEventArgs args = new UploadEventArgs(ui, UploadStates.Failed, 0);
            if (failed != null) failed(this, args);
        }
        #endregion

        #region item added
        /// <summary>Delegate for the event handler that is called when the UploadItemAdded event is raised.</summary>
        public delegate void UploadItemAddedEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload item is added.</summary>
        public event UploadItemAddedEventHandler UploadItemAdded;

        /// <summary>
        /// Raises the UploadItemAdded event.
        /// </summary>
        /// <param name="ui"></param>
        internal virtual void OnUploadItemAdded(UploadItem ui) {
            UploadItemAddedEventHandler added = UploadItemAdded;
            UploadEventArgs args = new UploadEventArgs(ui, UploadStates.Failed, 0);
            if (added != null) added(this, args);
        }
        #endregion

        #region item removed
        /// <summary>Delegate for the event handler that is called when the UploadItemRemoved event is raised.</summary>
        public delegate void UploadItemRemovedEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload is removed.</summary>
        public event UploadItemRemovedEventHandler UploadItemRemoved;

        /// <summary>
        /// Raises the UploadItemRemoved event.
        /// </summary>
        /// <param name="ui"></param>
        internal virtual void OnUploadItemRemoved(UploadItem ui) {
            UploadItemRemovedEventHandler removed = UploadItemRemoved;
            UploadEventArgs args = new UploadEventArgs(ui, UploadStates.Failed, 0);
            if (removed != null) removed(this, args);
        }
        #endregion

        #region group progress
        /// <summary>Delegate for the event handler that is called when the uploadgroupprogresschanged event is raised.</summary>
        public delegate void UploadGroupProgressChangedEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload changes progress.</summary>
        public event UploadGroupProgressChangedEventHandler UploadGroupProgressChanged;

        /// <summary>
        /// Raises the UploadGroupProgressChanged event.
        /// </summary>
        /// <param name="pct"></param>
        internal virtual void OnUploadGroupProgressChanged(double pct) {
            UploadGroupProgressChangedEventHandler uploadGroupProgressChanged = UploadGroupProgressChanged;
            // Group events carry no item, only the overall percentage.
            UploadEventArgs args = new UploadEventArgs(null, UploadStates.InProgress, pct);
            if (uploadGroupProgressChanged != null) uploadGroupProgressChanged(this, args);
        }
        #endregion

        #region group success
        /// <summary>Delegate for the event handler that is called when the UploadGroupSuccess event is raised.</summary>
        public delegate void UploadGroupSuccessEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload group is successful.</summary>
        public event UploadGroupSuccessEventHandler UploadGroupSuccess;

        /// <summary>
        /// Raises the UploadGroupSuccess event.
        /// </summary>
        internal virtual void OnUploadGroupSuccess() {
            UploadGroupSuccessEventHandler uploadGroupSuccess = UploadGroupSuccess;
            UploadEventArgs args = new UploadEventArgs(UploadStates.Succeeded);
            if (uploadGroupSuccess != null) uploadGroupSuccess(this, args);
        }
        #endregion

        #region group failed
        /// <summary>Delegate for the event handler that is called when the UploadGroupFailed event is raised.</summary>
        public delegate void UploadGroupFailedEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload group fails.</summary>
        public event UploadGroupFailedEventHandler UploadGroupFailed;

        /// <summary>
        /// Raises the UploadGroupFailed event.
        /// </summary>
        internal virtual void OnUploadGroupFailed() {
            UploadGroupFailedEventHandler uploadGroupFailed = UploadGroupFailed;
            UploadEventArgs args = new UploadEventArgs(UploadStates.Failed);
            if (uploadGroupFailed != null) uploadGroupFailed(this, args);
        }
        #endregion

        #region group cancelled
        /// <summary>Delegate for the event handler that is called when the UploadGroupCancelled event is raised.</summary>
        public delegate void UploadGroupCancelledEventHandler(object sender, UploadEventArgs uce);

        /// <summary>Occurs when an upload group is cancelled.</summary>
        public event UploadGroupCancelledEventHandler UploadGroupCancelled;

        /// <summary>
        /// Raises the UploadGroupCancelled event.
        /// </summary>
        internal virtual void OnUploadGroupCancelled() {
            UploadGroupCancelledEventHandler uploadGroupCancelled = UploadGroupCancelled;
            UploadEventArgs args = new UploadEventArgs(UploadStates.Failed);
            if (uploadGroupCancelled != null) uploadGroupCancelled(this, args);
        }
        #endregion

        #endregion

        #region constructors and loading
        static Upload() {
            #region dependency properties
            // Registered without default values, so each property holds the type default until the
            // instance constructor assigns one.
            Upload.ThemeProperty = DependencyProperty.Register("Theme", typeof(Theme), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnThemePropertyChanged)));
            Upload.AllowedFileExtensionsProperty = DependencyProperty.Register("AllowedFileExtensions", typeof(string), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnAllowedFileExtensionsPropertyChanged)));
            Upload.BaseIconSourceProperty = DependencyProperty.Register("BaseIconSource", typeof(Uri), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnBaseIconSourcePropertyChanged)));
            Upload.IconPathProperty = DependencyProperty.Register("IconPath", typeof(string), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnIconPathPropertyChanged)));
            Upload.ItemStyleProperty = DependencyProperty.Register("ItemStyle", typeof(Style), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnItemStylePropertyChanged)));
            Upload.ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnItemTemplatePropertyChanged)));
            Upload.MaximumFailuresForGroupProperty = DependencyProperty.Register("MaximumFailuresForGroup", typeof(int), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnMaximumFailuresForGroupPropertyChanged)));
            Upload.MaximumFileCountProperty = DependencyProperty.Register("MaximumFileCount", typeof(int), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnMaximumFileCountPropertyChanged)));
            Upload.MaximumRetriesPerItemProperty = DependencyProperty.Register("MaximumRetriesPerItem", typeof(int), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnMaximumRetriesPerItemPropertyChanged)));
            Upload.MaximumSimultaneousUploadsProperty = DependencyProperty.Register("MaximumSimultaneousUploads", typeof(int), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnMaximumSimultaneousUploadsPropertyChanged)));
            Upload.MaximumUploadSizeProperty = DependencyProperty.Register("MaximumUploadSize", typeof(int), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnMaximumUploadSizePropertyChanged)));
            Upload.SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionModeMode), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnSelectionModePropertyChanged)));
            Upload.UploadStateProperty = DependencyProperty.Register("UploadState", typeof(UploadStates), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnUploadStatePropertyChanged)));
            Upload.UploadTypeProperty = DependencyProperty.Register("UploadType", typeof(UploadTypeMode), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnUploadTypePropertyChanged)));
            Upload.UploadUrlProperty = DependencyProperty.Register("UploadUrl", typeof(string), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnUploadUrlPropertyChanged)));
            Upload.UseImagePreviewProperty = DependencyProperty.Register("UseImagePreview", typeof(bool), typeof(Upload), new PropertyMetadata(new PropertyChangedCallback(OnUseImagePreviewPropertyChanged)));
            #endregion

            #region instancelock
            // One instance list is shared by every Upload control in the application; constructors
            // add to it and Dispose removes from it.
            if (uploadInstances == null) {
                uploadLock = null;
                uploadInstances = new List<Upload>();
            }
            #endregion
        }

        internal static List<Upload> uploadInstances;
        internal static Upload uploadLock;

        static void addInstance(Upload u) {
            uploadInstances.Add(u);
        }

        static void removeInstance(Upload u) {
            uploadInstances.Remove(u);
        }

        /// <summary>
        /// 6 pixels every 5 milliseconds gives a nominal 1200 pixels per second, though the timer
        /// may tick slower.
        /// </summary>
        private double _scrollTimerDelta = 6;
        private int _scrollTimerIntervalMS = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="Upload"/> class.
        /// </summary>
        public Upload() {
            addInstance(this);
            DefaultStyleKey = typeof(Upload);
            UseLayoutRounding = true;
            Loaded += new RoutedEventHandler(Upload_Loaded);

            // Assigned through the property, so the name-to-mask mapping in its setter applies.
            AllowedFileExtensions = FileExtensionMask.AllFiles;
            MaximumFailuresForGroup = 0;
            MaximumFileCount = 15;
            MaximumRetriesPerItem = 0;
            MaximumSimultaneousUploads = 1;
            // 0 means no size limit in every size check.
            MaximumUploadSize = 0;
            SelectionMode = SelectionModeMode.Multiple;
            UploadType = UploadTypeMode.Module;
            UseImagePreview = true;

            _items = new ObservableCollection<UploadItem>();
            _queue = new Queue<UploadItem>();
        }

        private void Upload_Loaded(object sender, RoutedEventArgs e) {
            // The designer has no browser page, so init params and the document URL are read only
            // at run time.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // _urlParameters is assigned only here, so items added before Loaded are created with
            // null parameters.
            _urlParameters = InitParamUtils.GetInitParams();
            // Add throws if the init params already contain a "Tag" key.
            if (Tag != null) _urlParameters.Add("Tag", Tag.ToString());
            if (UploadType == UploadTypeMode.Self) {
                // In Self mode an empty or null UploadUrl falls back to the address of the hosting
                // page.
                if ((UploadUrl == "") || (UploadUrl == null)) {
                    UploadUrl = HtmlPage.Document.DocumentUri.ToString();
                }
            }

            ComponentArt.Silverlight.UI.Utils.MouseWheel.Enable(this);
        }


        /// <summary>
        /// Free up the resources of this instance.
        /// </summary>
        public void Dispose() {
            // Requires OnApplyTemplate to have run, because _scrollTimer is created there.
            _scrollTimer.Stop();
            _scrollTimer.Tick -= new EventHandler(_scrollTimer_Tick);
            // The static list keeps a reference to the control until this runs.
            removeInstance(this);
        }
        #endregion

        #region applytemplate
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Missing parts come back as null from the as-casts; the buttons, border, progress bar
            // and scroll viewer used below and later must all exist in the template.
            _layoutRoot = GetTemplateChild(Part_LayoutRoot) as Grid;
            _rootBorder = GetTemplateChild(Part_RootBorder) as Border;
            _rootGrid = GetTemplateChild(Part_RootGrid) as Grid;
            _itemsBorder = GetTemplateChild(Part_ItemsBorder) as Border;
            _itemsGrid = GetTemplateChild(Part_ItemsGrid) as Grid;
            _itemsScrollViewer = GetTemplateChild(Part_ItemsScrollViewer) as ScrollViewer;
            _itemsWrapPanel = GetTemplateChild(Part_ItemsWrapPanel) as WrapPanel;
            _headerText = GetTemplateChild(Part_HeaderText) as TextBlock;
            _selectFilesButton = GetTemplateChild(Part_SelectFilesButton) as Button;
            _uploadFilesButton = GetTemplateChild(Part_UploadFilesButton) as Button;
            _groupProgressBar = GetTemplateChild(Part_GroupProgressBar) as ProgressBar;
            _groupCancelButton = GetTemplateChild(Part_GroupCancelButton) as Button;
            _groupPercentText = GetTemplateChild(Part_GroupPercentText) as TextBlock;
            _warningPopup = GetTemplateChild(Part_WarningPopup) as Popup;


            _selectFilesButton.Click += new RoutedEventHandler(_selectFilesButton_Click);
            _uploadFilesButton.IsEnabled = false;
            _groupCancelButton.Click += new RoutedEventHandler(_groupCancelButton_Click);
            _groupCancelButton.IsEnabled = false;

            _rootBorder.DataContext = this.OverallProgress;

            _progressStoryboard = new Storyboard();
            _progressAnimation = new DoubleAnimation();
            // Each progress change animates over one second from the bar's current value.
            _progressAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 1000));
            Storyboard.SetTarget(_progressAnimation, _groupProgressBar);
            Storyboard.SetTargetProperty(_progressAnimation, new PropertyPath("Value"));
            _progressStoryboard.Children.Add(_progressAnimation);

            // The timer is created here, so scrolling and Dispose both depend on the template
            // having been applied.
            _scrollTimer = new DispatcherTimer();
            _scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, _scrollTimerIntervalMS);
            _scrollTimer.Tick -= new EventHandler(_scrollTimer_Tick);
            _scrollTimer.Tick += new EventHandler(_scrollTimer_Tick);

            // _layoutRoot, which TreatAsUnlicensed uses, is already assigned by this point.
            Licensing.VerifyLicense(this);
        }
        #endregion

        #region up front properties and machinery
        #region themes
        /// <summary>
        /// Identifies the <see cref="P:Theme"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty;
        /// <summary>
        /// Gets or sets the <see cref="Theme"/> object that represents the resource dictionary to use when applying the theme styles. Default is the Default theme.
        /// The <see cref="P:Upload.Theme"/> identifies the <see cref="P:Upload.Theme"/> dependency property. 
        /// </summary>
        public Theme Theme {
            get { return (Theme)GetValue(ThemeProperty); } set { SetValue(ThemeProperty, value); }
        }
        /// <summary>
        /// A null Theme, or a theme without Source, leaves both styles unchanged.
        /// </summary>
        private static void OnThemePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload c = dpObj as Upload;
            if (c != null) {
                Theme thm = (Theme)change.NewValue;
                if (thm != null && thm.Source != null) {
                    c.Style = (Style)Theming.GetResource(thm, typeof(Upload));
                    // Item styles only reach items added later, because AddFileToUpload copies
                    // ItemStyle when it creates each item.
                    c.ItemStyle = (Style)Theming.GetResource(thm, typeof(UploadItem));
                }
            }
        }
        #endregion

        void IControl.TreatAsUnlicensed() {
            Licensing.ShowWarning(_layoutRoot);
        }



        private void UpdateUploadButtonStatus() {
            // Removing before adding keeps the Click handler attached at most once however often
            // this runs; removing a handler that is not attached does nothing.
            _uploadFilesButton.Click -= new RoutedEventHandler(_uploadFilesButton_Click);
            if (_queue.Count > 0) {
                _uploadFilesButton.Click += new RoutedEventHandler(_uploadFilesButton_Click);
                _uploadFilesButton.IsEnabled = true;
            } else { _uploadFilesButton.IsEnabled = false; }

            // The progress area shows whenever any items are listed, even if none are waiting in
            // the queue.
            UpdateProgressGroupVisibility();
        }

        private void UpdateProgressGroupVisibility() {
            if (_items.Count > 0) {
                ShowUploadProgress();
            } else {
                HideUploadProgress();
            }
        }

        void _uploadFilesButton_Click(object sender, RoutedEventArgs e) {
            BeginUpload();
        }

        void _selectFilesButton_Click(object sender, RoutedEventArgs e) {
            // Checks successful uploads, not listed items; the dialog caps the list size
            // separately.
            if (_totalUploads < MaximumFileCount) {
                ShowFileSelectionDialog();

            } else ShowWarningPopup("Upload count limit ("
                                            + MaximumFileCount
                                            + ") reached.");

        }


        void _groupCancelButton_Click(object sender, RoutedEventArgs e) {
            CancelUpload();
        }

        /// <summary>
        /// Measures the item's vertical offset inside the wrap panel. The panel origin expressed in
        /// item coordinates is negative, so Math.Abs turns, for example, -120 into a target of 120
        /// pixels.
        /// </summary>
        internal void ScrollToCurrentUpload(UploadItem ui) {
            Point relativePoint = _itemsWrapPanel.TransformToVisual(ui).Transform(new Point(0, 0));
            _scrollTo = Math.Abs(relativePoint.Y);

            _scrollTimer.Start();
        }

        /// <summary>
        /// Scrolls in steps of _scrollTimerDelta pixels per tick until the next step would pass
        /// _scrollTo or the bottom is reached. Example: from offset 0 toward 20 it stops at 18,
        /// because the next step to 24 passes the target.
        /// </summary>
        private void _scrollTimer_Tick(object sender, EventArgs e) {
            if (_doNotAutoScroll) {
                _scrollTimer.Stop();
                return;
            }
            double newOffset = _itemsScrollViewer.VerticalOffset + _scrollTimerDelta;
            if (newOffset <= _scrollTo &&
                newOffset < _itemsScrollViewer.ScrollableHeight) {
                _itemsScrollViewer.ScrollToVerticalOffset(newOffset);
            } else if (newOffset >= _itemsScrollViewer.ScrollableHeight) {
                _itemsScrollViewer.ScrollToVerticalOffset(_itemsScrollViewer.ScrollableHeight);
                _scrollTimer.Stop();
            } else {
                _scrollTimer.Stop();
            }
        }

        private void ShowWarningPopup(string message) {
            MessageBox.Show(message);
        }

        private void ShowUploadProgress() {
            VisualStateManager.GoToState(this, UploadingState, true);
        }

        private void HideUploadProgress() {
            VisualStateManager.GoToState(this, NormalState, true);

            //reset progress visualization
            SetProgressAnimation(0, true);
            // The text is reset together with the bar so both read 0.
            _groupPercentText.Text = "0";
        }

        /// <summary>
        /// The animated path starts from the bar's current value so the bar never jumps back before
        /// moving.
        /// </summary>
        private void SetProgressAnimation(double to, bool animate) {
            if (animate) {
                _progressAnimation.From = _groupProgressBar.Value;
                _progressAnimation.To = to;
                _progressStoryboard.Begin();
            } else {
                // The storyboard is stopped first because a running animation keeps overriding the
                // Value set on the next line.
                _progressStoryboard.Stop();
                _groupProgressBar.Value = to;
            }
        }

        private void ui_UploadItemFail(object sender, Uploader.UploaderEventArgs uce) {
            // Detaches first so later events from the failed item are ignored.
            RemoveEventListeners((UploadItem)sender);
            OnUploadItemFail((UploadItem)sender);
            // Shows the error text reported by the uploader for this item.
            MessageBox.Show(uce.uploadError);
            // Refreshes the button because the failed item is no longer in the queue.
            UpdateUploadButtonStatus();

            if (++_numberOfFailures > MaximumFailuresForGroup) {
                OnUploadGroupFailed();
            }
        }

        private void ui_UploadItemSuccess(object sender, Uploader.UploaderEventArgs uce) {
            // Detaching first means a repeated event from this item cannot reach these handlers
            // again.
            RemoveEventListeners((UploadItem)sender);
            _totalUploads++;
            // The parameters returned by the uploader must contain a "Tag" key; the dictionary
            // indexer throws KeyNotFoundException otherwise.
            Tag = uce.updatedUrlParameters["Tag"];
            OnUploadItemSuccess((UploadItem)sender);

            //recopy local parameters
            UpdateUrlParameters(uce.updatedUrlParameters);

            // An empty queue is treated as the end of the group once no other item is still
            // uploading.
            if (_queue.Count <= 0 && !_items.Any(u => u.UploadState == UploadStates.InProgress)) {
                //end of queue success
                _groupCancelButton.IsEnabled = false;
                OnUploadGroupProgressChanged(100);
                OnUploadGroupSuccess();

                // Set directly rather than animated, so the bar reads 100 as soon as the group
                // ends.
                SetProgressAnimation(100, false);
                _groupPercentText.Text = "100";

                _overallProgress = _overallProgress + 100;
                _overallBytes += ((UploadItem)sender).File.Length;
                UpdateUploadButtonStatus();
                _scrollTimer.Stop();
            } else {
                // After CancelUpload no further item is started; the cancelled items wait in the
                // queue for the next BeginUpload.
                if (!_uploadCancelled) {
                    _overallProgress = _overallProgress + 100;
                    double groupPercent = Math.Ceiling(_overallProgress / _totalProgress * 100);
                    _overallBytes += ((UploadItem)sender).File.Length;
                    // Percent 0 is passed because this item's full length was already added to
                    // _overallBytes on the line above; passing 100 would count it twice. Example:
                    // 1000 of 3000 bytes done gives 33.
                    double newPerc = calculateBytesGroupPercent((UploadItem)sender, 0);
                    groupPercent = newPerc;
                    SetProgressAnimation(groupPercent, true);
                    _groupPercentText.Text = groupPercent.ToString();
                    // Starts the next queued item in the slot this one freed.
                    doBeginUpload();
                } else {
                    _groupCancelButton.IsEnabled = false;
                    _scrollTimer.Stop();
                }
            }

            //if the upload item is eventually removed
            ((UploadItem)sender).UploadItemCancel += new UploadItem.UploadItemCancelEventHandler(ui_UploadItemRemove);
        }

        /// <summary>
        /// Returns the byte-weighted group percentage, counting finished items in full and the
        /// given item by its percent. Example: file 2048 bytes at 50% adds 1024; with 1000 finished
        /// bytes and _totalBytes 5096, (1000 + 1024) / 5096 × 100 ≈ 39.7, shown as 40. If
        /// _totalBytes is 0 the double division yields NaN or infinity rather than throwing.
        /// </summary>
        private double calculateBytesGroupPercent(UploadItem ui, double percent) {
            // Rounded to whole bytes so it can be added to the long byte totals.
            long bytesTransferred = (long)Math.Round(ui.File.Length * (percent / 100d));
            OverallBytes = _overallBytes + bytesTransferred;
            double newPerc = Math.Round((double)OverallBytes / (double)_totalBytes * 100);

            return newPerc;
        }

        private void ui_UploadItemProgress(object sender, Uploader.UploaderEventArgs uce) {
            // Progress of the item in flight in percent, added to the 100 units counted for each
            // finished item.
            OverallProgress = _overallProgress + uce.uploadProgress;
            double groupPercent = Math.Round(OverallProgress / _totalProgress * 100);

            // The value displayed and reported is the byte-weighted percentage, so large files
            // move the bar more than small ones.
            double newPerc = calculateBytesGroupPercent((UploadItem)sender, uce.uploadProgress);
            groupPercent = newPerc;

            SetProgressAnimation(groupPercent, true);
            _groupPercentText.Text = groupPercent.ToString();

            OnUploadItemProgressChanged((UploadItem)sender, uce);
            // Hosts receive the same percentage that the bar and text show.
            OnUploadGroupProgressChanged(groupPercent);
        }

        /// <summary>
        /// Raises the group event first, then removes the item from the list and queue.
        /// </summary>
        private void ui_UploadItemCancel(object sender, EventArgs evargs) {
            OnUploadGroupCancelled();
            RemoveEventListeners((UploadItem)sender);
            RemoveFileFromUpload((UploadItem)sender);
        }

        /// <summary>
        /// Used for items that already finished, so it raises no group event.
        /// </summary>
        private void ui_UploadItemRemove(object sender, EventArgs evargs) {
            OnUploadItemRemoved((UploadItem)sender);
            RemoveFileFromUpload((UploadItem)sender);
        }

        private void UpdateUrlParameters(Dictionary<string, string> dictionary) {
            foreach (var v in dictionary) {
                // The indexer adds missing keys and overwrites existing ones, unlike Add.
                _urlParameters[v.Key] = v.Value;
            }
        }

        /// <summary>
        /// Fresh delegates are enough to detach because delegates compare equal by target and
        /// method.
        /// </summary>
        private void RemoveEventListeners(UploadItem ui) {
            ui.UploadItemSuccess -= new UploadItem.UploadItemSuccessEventHandler(ui_UploadItemSuccess);
            ui.UploadItemFail -= new UploadItem.UploadItemFailEventHandler(ui_UploadItemFail);
            ui.UploadItemProgress -= new UploadItem.UploadItemProgressEventHandler(ui_UploadItemProgress);
            ui.UploadItemCancel -= new UploadItem.UploadItemCancelEventHandler(ui_UploadItemCancel);
        }

        /// <summary>
        /// Uploads the files.
        /// </summary>
        public void BeginUpload() {
            // Resets every progress and byte total so a new group starts from 0.
            _uploadCancelled = false;

            OverallProgress = 0;
            _overallProgress = 0;
            // Each queued item counts as 100 progress units, so 4 items give 400.
            _totalProgress = _queue.Count * 100;

            OverallBytes = 0;
            _overallBytes = 0;
            _totalBytes = 0;
            // Only items still queued count toward the total; items already uploaded in an earlier
            // group are excluded.
            foreach (UploadItem item in _queue) {
                _totalBytes = _totalBytes + item.File.Length;
            }

            SetProgressAnimation(0, true);
            _groupPercentText.Text = "0";

            // Re-enables auto-scroll, which the timer checks on every tick.
            _doNotAutoScroll = false;

            doBeginUpload();
        }

        internal void doBeginUpload() {
            // Starts items until MaximumSimultaneousUploads are uploading, counting those already
            // running. The success handler calls this again to keep the queue moving.
            for (int i = _items.Count(u => u.UploadState == UploadStates.InProgress); i < MaximumSimultaneousUploads; i++) {
                if (_queue.Count > 0) {
                    // A MaximumFileCount of 0 blocks every upload. _totalUploads counts successful
                    // uploads across groups until ResetFileCounter.
                    if (_totalUploads < MaximumFileCount && MaximumFileCount != 0) {
                        UploadItem ui = _queue.Dequeue();
                        //check for oversize file; one is skipped and the inner call fills the
                        // free slots, so this loop ends there.
                        if (ui.File.Length <= MaximumUploadSize * 1024 || MaximumUploadSize == 0) {
                            // While an item uploads, its own cancel event does not reach
                            // ui_UploadItemCancel; CancelUpload subscribes it again.
                            ui.UploadItemCancel -= new UploadItem.UploadItemCancelEventHandler(ui_UploadItemCancel);
                            ui.UploadItemProgress += new UploadItem.UploadItemProgressEventHandler(ui_UploadItemProgress);
                            ui.UploadItemSuccess += new UploadItem.UploadItemSuccessEventHandler(ui_UploadItemSuccess);
                            ui.UploadItemFail += new UploadItem.UploadItemFailEventHandler(ui_UploadItemFail);

                            ui.UpdateUrlParameters(_urlParameters);
                            // Tag is set to an empty string when null so ToString below cannot
                            // throw.
                            if (Tag == null) {
                                Tag = "";
                            }
                            ui.StartUpload(Tag.ToString());
                            ScrollToCurrentUpload(ui);
                            _uploadFilesButton.IsEnabled = false;
                            _groupCancelButton.IsEnabled = true;
                        } else { doBeginUpload(); break; }
                    } else {
                        ShowWarningPopup("Upload count limit ("
                                            + MaximumFileCount
                                            + ") reached.");
                    }
                } else {
                    // Raised once, and only when no item is still uploading; with more slots than
                    // queued items the items just started are still running.
                    if (!_items.Any(u => u.UploadState == UploadStates.InProgress)) OnUploadGroupSuccess();
                    //Group success
                    break;
                }
            }
        }

        /// <summary>
        /// Cancels the current upload (all ongoing uploads).
        /// </summary>
        public void CancelUpload() {
            // Only items in progress are cancelled and re-queued, so a later BeginUpload sends
            // them again. Items still queued stay where they were.
            _uploadCancelled = true;
            _groupCancelButton.IsEnabled = false;
            for (int i = 0; i < _items.Count; i++) {
                if (_items[i].UploadState == UploadStates.InProgress) {
                    //cancels only uploads that are currently uploading.
                    _items[i].CancelUpload();
                    _queue.Enqueue(_items[i]); //re-add to queue
                }

                // Finished items keep their remove handler and their state, so deleting one
                // removes it once and a later queue rebuild does not send it again.
                if (_items[i].UploadState == UploadStates.Succeeded) continue;

                // Items get the cancel handler back, so deleting one afterwards removes it from
                // the list. Removing it first keeps it attached once on items still queued, which
                // kept theirs.
                _items[i].UploadItemCancel -= new UploadItem.UploadItemCancelEventHandler(ui_UploadItemCancel);
                _items[i].UploadItemCancel += new UploadItem.UploadItemCancelEventHandler(ui_UploadItemCancel);
                _items[i].SetStatusState(UploadStates.Inactive);
            }
            // Enabled directly; the Click handler is whatever UpdateUploadButtonStatus last
            // attached.
            _uploadFilesButton.IsEnabled = true;
        }


        /// <summary>
        /// Shows the SilverLight file selection dialog and adds the selected files to the uploader.
        /// </summary>
        /// <returns>Returns false if the user cancelled the operation.</returns>
        public bool ShowFileSelectionDialog() {
            // ShowDialog must run from a user-initiated handler such as the Select button click;
            // Silverlight throws if it is called from other code.
            ofd = new OpenFileDialog();
            // Multiselect is enabled only when SelectionMode is Multiple.
            ofd.Multiselect = (SelectionMode == SelectionModeMode.Multiple);
            ofd.Filter = AllowedFileExtensions;
            List<FileInfo> sizefails = new List<FileInfo>();
            if (ofd.ShowDialog() == true) {
                foreach (FileInfo fi in ofd.Files) {
                    // Counts every listed item, including finished ones. Files beyond the limit
                    // are skipped without a message.
                    if (_items.Count < MaximumFileCount) {
                        // Strictly below the limit here. Example: with 500 KB, a file of exactly
                        // 512000 bytes is listed as too big.
                        if (fi.Length < MaximumUploadSize * 1024 || MaximumUploadSize == 0) {
                            AddFileToUpload(fi);
                        } else {
                            sizefails.Add(fi);
                        }
                    }
                }
            } else {
                // Returns false only when the dialog is dismissed; true does not mean any file was
                // added.
                return false;
            }

            if (sizefails.Count > 0) {
                // The limit is shown in readable form, followed by each rejected file's name and
                // size.
                string msg = "The following items were not added because they exceed the maximum upload size of " + UploadItem.CreateReadableLength(MaximumUploadSize * 1024) + ":";
                foreach (FileInfo fi in sizefails) {
                    msg = msg + "\n  " + fi.Name + "[" + UploadItem.CreateReadableLength(fi.Length) + "]";
                }
                MessageBox.Show(msg);
                sizefails.Clear();
            }
            return true;
        }


        /// <summary>
        /// Removes a file from the upload collection and queue.
        /// </summary>
        public void RemoveFileFromUpload(UploadItem ItemToRemove) {
            // Subtracting here changes the divisor of the group percentage even during an upload.
            _totalBytes -= ItemToRemove.File.Length;
            ItemToRemove.CancelUpload();
            _items.Remove(ItemToRemove);
            _itemsWrapPanel.Children.Remove(ItemToRemove);
            ItemToRemove.Visibility = Visibility.Collapsed;

            // The queue is rebuilt from the item list, keeping list order and only items whose
            // UploadState is Inactive.
            _queue = new Queue<UploadItem>();
            foreach (UploadItem u in _items) {
                if (u.UploadState == UploadStates.Inactive) {
                    _queue.Enqueue(u);
                }
            }

            // Refreshes the button and the progress area, which returns to Normal once the list is
            // empty.
            UpdateUploadButtonStatus();
        }

        /// <summary>
        /// Adds a file to the upload collection and queue.
        /// </summary>
        /// <param name="File">The file that you want to add.</param>
        public void AddFileToUpload(FileInfo File) {
            // Adds without any count or size rejection; ShowFileSelectionDialog does that
            // filtering before calling here.
            UploadItem ui = new UploadItem(UploadType, File, UploadUrl, _urlParameters, BaseIconSource, UseImagePreview);

            // The cancel handler lets deleting a queued item remove it from the list and queue.
            ui.UploadItemCancel += new UploadItem.UploadItemCancelEventHandler(ui_UploadItemCancel);
            ui.Style = ItemStyle;
            _itemsWrapPanel.Children.Add(ui);
            // Only marks the item; an oversize item is still enqueued, and doBeginUpload skips it
            // at upload time. Files from the dialog are already below the limit, so this affects
            // only files passed in directly.
            if (ui.File.Length >= MaximumUploadSize * 1024 && MaximumUploadSize != 0) {
                ui.SetStatusState(UploadStates.TooBig);
            }

            _queue.Enqueue(ui);
            _items.Add(ui);

            UpdateUploadButtonStatus();

            // Raised last, after the item is in both the list and the queue.
            OnUploadItemAdded(ui);
        }

        /// <summary>
        /// Resets the file counter to zero.
        /// </summary>
        public void ResetFileCounter() {
            // The only place _totalUploads goes back down.
            _totalUploads = 0;
        }


        private bool _doNotAutoScroll;
        private double _scrollTo;

        /// <summary>
        /// For extension file types, can add new types or remove allowable types.
        /// </summary>
        public static class FileExtensionMask {
            /// <summary>
            /// Defines the image extension mask.
            /// </summary>
            public static string Images = "Images (jpg, gif, png, psd, bmp, tiff)|*.jpg;*.jpeg;*.gif;*.png;*.psd;*.bmp;*.tiff";
            /// <summary>
            /// Defines the document extension mask.
            /// </summary>
            public static string Documents = "Documents (doc, pdf, txt, odt, ppt)|*.docx;*.doc*;*.pdf;*.txt;*.odt;*.ppt;*.pptx";
            /// <summary>
            /// Defines the data extension mask.
            /// </summary>
            public static string Data = "Data (xls, csv, ods, 123, odf, mdb)|*.xlsx;*.xls*;*.xlt*;*.xla*;*.csv;*.ods;*.wk*;*.odf;*.mdb";
            /// <summary>
            /// Defines the all files extension mask.
            /// </summary>
            public static string AllFiles = "All Files|*.*";
            /// <summary>
            /// Defines the all options extension mask.
            /// </summary>
            public static string AllOptions = Images + "|" + Documents + "|" + Data + "|" + AllFiles;
        }

        #endregion

        #region supporting properties

        // Identifies the AllowedFileExtensions dependency property.
        /// <summary>
        /// Identifies the <see cref="P:AllowedFileExtensions"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowedFileExtensionsProperty;
        /// <summary>
        /// Gets or sets the extensions of files to display in the file browser.
        /// Default is <see cref="P:Upload.FileExtensionMask.AllFiles"/>.        
        /// The <see cref="P:Upload.AllowedFileExtensions"/> identifies the <see cref="P:Upload.AllowedFileExtensions"/> dependency property.   		
        /// </summary>
        public string AllowedFileExtensions {
            get {
                return (string)GetValue(AllowedFileExtensionsProperty);
            }

            set {
                // Names of the built-in masks are swapped for their filter strings. Any other
                // value is stored as given and must be a valid filter of label|pattern pairs, or
                // OpenFileDialog.Filter throws when the dialog opens.
                if ((value == "Images")) {
                    value = Upload.FileExtensionMask.Images;
                } else if ((value == "Documents")) {
                    value = Upload.FileExtensionMask.Documents;
                } else if ((value == "Data")) {
                    value = Upload.FileExtensionMask.Data;
                } else if ((value == "AllFiles")) {
                    value = Upload.FileExtensionMask.AllFiles;
                } else if ((value == "AllOptions")) {
                    // AllOptions was concatenated when the mask class initialized, so later
                    // changes to the other masks do not reach it.
                    value = Upload.FileExtensionMask.AllOptions;
                }
                SetValue(AllowedFileExtensionsProperty, value);
            }
        }

        // AllowedFileExtensionsProperty PropertyChanged handler.
        // @param d AllowedFileExtensionsProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnAllowedFileExtensionsPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            // Every property callback below follows this pattern and forwards to PropertyChanged
            // under the CLR property name.
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnAllowedFileExtensionsChanged(new RoutedEventArgs());
            }
        }

        internal void OnAllowedFileExtensionsChanged(RoutedEventArgs e) {
            OnPropertyChanged("AllowedFileExtensions");
        }

        // Identifies the BaseIconSource dependency property.
        /// <summary>
        /// Identifies the <see cref="P:BaseIconSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BaseIconSourceProperty;
        /// <summary>
        /// Gets or sets the path to the base SilverLight application. Required for loading preview images.
        /// The <see cref="P:Upload.BaseIconSource"/> identifies the <see cref="P:Upload.BaseIconSource"/> dependency property. 
        /// </summary>
        public Uri BaseIconSource {
            get {
                return (Uri)GetValue(BaseIconSourceProperty);
            }

            set {
                SetValue(BaseIconSourceProperty, value);
            }
        }

        // BaseIconSourceProperty PropertyChanged handler.
        // @param d BaseIconSourceProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnBaseIconSourcePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnBaseIconSourceChanged(new RoutedEventArgs());
            }
        }

        internal void OnBaseIconSourceChanged(RoutedEventArgs e) {
            OnPropertyChanged("BaseIconSource");
        }

        // Identifies the IconPath dependency property.
        /// <summary>
        /// Identifies the <see cref="P:IconPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconPathProperty;
        /// <summary>
        /// Gets or sets the path to the delete button icon.
        /// The <see cref="P:Upload.IconPath"/> identifies the <see cref="P:Upload.IconPath"/> dependency property. 
        /// </summary>
        public string IconPath {
            get {
                return (string)GetValue(IconPathProperty);
            }

            set {
                SetValue(IconPathProperty, value);
            }
        }

        // IconPathProperty PropertyChanged handler.
        // @param d IconPathProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnIconPathPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnIconPathChanged(new RoutedEventArgs());
            }
        }

        internal void OnIconPathChanged(RoutedEventArgs e) {
            OnPropertyChanged("IconPath");
        }

        // Identifies the ItemStyle dependency property.
        /// <summary>
        /// Identifies the <see cref="P:ItemStyle"/> dependency property.
        /// </summary>
        internal static readonly DependencyProperty ItemStyleProperty;
        /// <summary>
        /// Gets or sets the style applied to each item in the upload.
        /// </summary>
        public Style ItemStyle {
            get {
                return (Style)GetValue(ItemStyleProperty);
            }

            set {
                SetValue(ItemStyleProperty, value);
            }
        }

        // ItemStyleProperty PropertyChanged handler.
        // @param d ItemStyleProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnItemStylePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnItemStyleChanged(new RoutedEventArgs());
            }
        }

        internal void OnItemStyleChanged(RoutedEventArgs e) {
            OnPropertyChanged("ItemStyle");
        }

        // Identifies the ItemTemplate dependency property.
        /// <summary>
        /// Identifies the <see cref="P:ItemTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty;
        /// <summary>
        /// Gets or sets the template that customizes the appearance of each item in the upload.
        /// The <see cref="P:Upload.ItemTemplate"/> identifies the <see cref="P:Upload.ItemTemplate"/> dependency property. 
        /// </summary>
        public DataTemplate ItemTemplate {
            get {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }

            set {
                SetValue(ItemTemplateProperty, value);
            }
        }

        // ItemTemplateProperty PropertyChanged handler.
        // @param d ItemTemplateProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnItemTemplatePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnItemTemplateChanged(new RoutedEventArgs());
            }
        }

        internal void OnItemTemplateChanged(RoutedEventArgs e) {
            OnPropertyChanged("ItemTemplate");
        }

        // Identifies the MaximumFailuresForGroup dependency property.
        /// <summary>
        /// Identifies the <see cref="P:MaximumFailuresForGroup"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumFailuresForGroupProperty;
        /// <summary>
        /// Gets or sets the maximum number of failures for an upload group.
        /// The <see cref="P:Upload.MaximumFailuresForGroup"/> identifies the <see cref="P:Upload.MaximumFailuresForGroup"/> dependency property. 
        /// </summary>
        public int MaximumFailuresForGroup {
            get {
                return (int)GetValue(MaximumFailuresForGroupProperty);
            }

            set {
                SetValue(MaximumFailuresForGroupProperty, value);
            }
        }

        // MaximumFailuresForGroupProperty PropertyChanged handler.
        // @param d MaximumFailuresForGroupProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnMaximumFailuresForGroupPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnMaximumFailuresForGroupChanged(new RoutedEventArgs());
            }
        }

        internal void OnMaximumFailuresForGroupChanged(RoutedEventArgs e) {
            OnPropertyChanged("MaximumFailuresForGroup");
        }

        // Identifies the MaximumFileCount dependency property.
        /// <summary>
        /// Identifies the <see cref="P:MaximumFileCount"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumFileCountProperty;
        /// <summary>
        /// Gets or sets the maximum number of files to accept in a single group.
        /// The <see cref="P:Upload.MaximumFileCount"/> identifies the <see cref="P:Upload.MaximumFileCount"/> dependency property. 
        /// </summary>
        public int MaximumFileCount {
            get {
                return (int)GetValue(MaximumFileCountProperty);
            }

            set {
                SetValue(MaximumFileCountProperty, value);
            }
        }

        // MaximumFileCountProperty PropertyChanged handler.
        // @param d MaximumFileCountProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnMaximumFileCountPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnMaximumFileCountChanged(new RoutedEventArgs());
            }
        }

        internal void OnMaximumFileCountChanged(RoutedEventArgs e) {
            OnPropertyChanged("MaximumFileCount");
        }

        // Identifies the MaximumRetriesPerItem dependency property.
        /// <summary>
        /// Identifies the <see cref="P:MaximumRetriesPerItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumRetriesPerItemProperty;
        /// <summary>
        /// Gets or sets the maximum number of retries for each individual item.
        /// The <see cref="P:Upload.MaximumRetriesPerItem"/> identifies the <see cref="P:Upload.MaximumRetriesPerItem"/> dependency property. 
        /// </summary>
        public int MaximumRetriesPerItem {
            get {
                return (int)GetValue(MaximumRetriesPerItemProperty);
            }

            set {
                SetValue(MaximumRetriesPerItemProperty, value);
            }
        }

        // MaximumRetriesPerItemProperty PropertyChanged handler.
        // @param d MaximumRetriesPerItemProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnMaximumRetriesPerItemPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnMaximumRetriesPerItemChanged(new RoutedEventArgs());
            }
        }

        internal void OnMaximumRetriesPerItemChanged(RoutedEventArgs e) {
            OnPropertyChanged("MaximumRetriesPerItem");
        }

        // Identifies the MaximumSimultaneousUploads dependency property.
        /// <summary>
        /// Identifies the <see cref="P:MaximumSimultaneousUploads"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumSimultaneousUploadsProperty;
        /// <summary>
        /// Gets or sets the maximum number of items that can be uploading simultaneously.
        /// The <see cref="P:Upload.MaximumSimultaneousUploads"/> identifies the <see cref="P:Upload.MaximumSimultaneousUploads"/> dependency property. 
        /// </summary>
        public int MaximumSimultaneousUploads {
            get {
                return (int)GetValue(MaximumSimultaneousUploadsProperty);
            }

            set {
                SetValue(MaximumSimultaneousUploadsProperty, value);
            }
        }

        // MaximumSimultaneousUploadsProperty PropertyChanged handler.
        // @param d MaximumSimultaneousUploadsProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnMaximumSimultaneousUploadsPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnMaximumSimultaneousUploadsChanged(new RoutedEventArgs());
            }
        }

        internal void OnMaximumSimultaneousUploadsChanged(RoutedEventArgs e) {
            OnPropertyChanged("MaximumSimultaneousUploads");
        }

        // Identifies the MaximumUploadSize dependency property.
        /// <summary>
        /// Identifies the <see cref="P:MaximumUploadSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumUploadSizeProperty;
        /// <summary>
        /// Gets or sets the maximum upload size for ANY file.
        /// The <see cref="P:Upload.MaximumUploadSize"/> identifies the <see cref="P:Upload.MaximumUploadSize"/> dependency property. 
        /// </summary>
        public int MaximumUploadSize {
            get {
                return (int)GetValue(MaximumUploadSizeProperty);
            }

            set {
                SetValue(MaximumUploadSizeProperty, value);
            }
        }

        // MaximumUploadSizeProperty PropertyChanged handler.
        // @param d MaximumUploadSizeProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnMaximumUploadSizePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnMaximumUploadSizeChanged(new RoutedEventArgs());
            }
        }

        internal void OnMaximumUploadSizeChanged(RoutedEventArgs e) {
            OnPropertyChanged("MaximumUploadSize");
        }

        // Identifies the SelectionMode dependency property.
        /// <summary>
        /// Identifies the <see cref="P:SelectionMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty;
        /// <summary>
        /// Gets or sets the file selection mode for the file selection dialog.
        /// The <see cref="P:Upload.SelectionMode"/> identifies the <see cref="P:Upload.SelectionMode"/> dependency property. 
        /// </summary>
        public SelectionModeMode SelectionMode {
            get {
                return (SelectionModeMode)GetValue(SelectionModeProperty);
            }

            set {
                SetValue(SelectionModeProperty, value);
            }
        }

        // SelectionModeProperty PropertyChanged handler.
        // @param d SelectionModeProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnSelectionModePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnSelectionModeChanged(new RoutedEventArgs());
            }
        }

        internal void OnSelectionModeChanged(RoutedEventArgs e) {
            OnPropertyChanged("SelectionMode");
        }

        // Identifies the UploadState dependency property.
        /// <summary>
        /// Identifies the <see cref="P:UploadState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UploadStateProperty;
        /// <summary>
        /// Gets or sets the state of the upload.
        /// The <see cref="P:Upload.UploadState"/> identifies the <see cref="P:Upload.UploadState"/> dependency property. 
        /// </summary>
        public UploadStates UploadState {
            get {
                return (UploadStates)GetValue(UploadStateProperty);
            }

            set {
                SetValue(UploadStateProperty, value);
            }
        }

        // UploadStateProperty PropertyChanged handler.
        // @param d UploadStateProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnUploadStatePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnUploadStateChanged(new RoutedEventArgs());
            }
        }

        internal void OnUploadStateChanged(RoutedEventArgs e) {
            OnPropertyChanged("UploadState");
        }

        // Identifies the UploadType dependency property.
        /// <summary>
        /// Identifies the <see cref="P:UploadType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UploadTypeProperty;
        /// <summary>
        /// Gets or sets the upload type (Module stands alone, Self uses current page to upload.).
        /// The <see cref="P:Upload.UploadType"/> identifies the <see cref="P:Upload.UploadType"/> dependency property. 
        /// </summary>
        public UploadTypeMode UploadType {
            get {
                return (UploadTypeMode)GetValue(UploadTypeProperty);
            }

            set {
                SetValue(UploadTypeProperty, value);
            }
        }

        // UploadTypeProperty PropertyChanged handler.
        // @param d UploadTypeProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnUploadTypePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnUploadTypeChanged(new RoutedEventArgs());
            }
        }

        internal void OnUploadTypeChanged(RoutedEventArgs e) {
            OnPropertyChanged("UploadType");
        }

        // Identifies the UploadUrl dependency property.
        /// <summary>
        /// Identifies the <see cref="P:UploadUrl"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UploadUrlProperty;
        /// <summary>
        /// Gets or sets the URL to post uploads to.
        /// The <see cref="P:Upload.UploadUrl"/> identifies the <see cref="P:Upload.UploadUrl"/> dependency property. 
        /// </summary>
        public string UploadUrl {
            get {
                return (string)GetValue(UploadUrlProperty);
            }

            set {
                SetValue(UploadUrlProperty, value);
            }
        }

        // UploadUrlProperty PropertyChanged handler.
        // @param d UploadUrlProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnUploadUrlPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnUploadUrlChanged(new RoutedEventArgs());
            }
        }

        internal void OnUploadUrlChanged(RoutedEventArgs e) {
            OnPropertyChanged("UploadUrl");
        }

        // Identifies the UseImagePreview dependency property.
        /// <summary>
        /// Identifies the <see cref="P:UseImagePreview"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UseImagePreviewProperty;
        /// <summary>
        /// Gets or sets whether and what type of image preview files to display in the upload list.
        /// The <see cref="P:Upload.UseImagePreview"/> identifies the <see cref="P:Upload.UseImagePreview"/> dependency property. 
        /// </summary>
        public bool UseImagePreview {
            get {
                return (bool)GetValue(UseImagePreviewProperty);
            }

            set {
                SetValue(UseImagePreviewProperty, value);
            }
        }

        // UseImagePreviewProperty PropertyChanged handler.
        // @param d UseImagePreviewProperty dependency property.
        // @param e A DependencyPropertyChangedEventArgs that contains the event data.
        private static void OnUseImagePreviewPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change) {
            Upload ctrl = dpObj as Upload;
            if (ctrl != null) {
                ctrl.OnUseImagePreviewChanged(new RoutedEventArgs());
            }
        }

        internal void OnUseImagePreviewChanged(RoutedEventArgs e) {
            OnPropertyChanged("UseImagePreview");
        }
        #endregion
    }
}
