/*
 * Gathers a Type object for each of many control, chart and gauge classes into one internal class,
 * so that other code can reach a type through a named field. Every field is a static readonly Type
 * set by typeof. All of them are filled together by the type initializer the first time any member
 * of the class is touched, and that step needs each referenced assembly to load. The banner
 * comments only group the fields and have no effect on how a name is resolved.
 */
using System;
using ComponentArt.Silverlight.UI.Data;
using ComponentArt.Silverlight.UI.Input;
using ComponentArt.Silverlight.UI.Navigation;
using ComponentArt.Silverlight.UI.Layout;
using ComponentArt.Silverlight.UI.Utils;
using ComponentArt.Silverlight.Visualization.Charting;
using ComponentArt.Silverlight.Visualization.Gauges;

namespace ComponentArt.VisualStudio.Silverlight
{
	/// <summary>
	/// There is no access modifier, so the class is internal to its assembly; it has no instance
	/// members, so callers never need an instance.
	/// </summary>
	class TypeProxy
	{
        // *****************************************
		// ComponentArt.Silverlight.UI.Utils
        // *****************************************
		public static readonly Type SpinnerType = typeof(Spinner);
		/// <summary>
		/// This entry and the DrillDownManager entry use full namespaces because
		/// ComponentArt.Silverlight.UI and ComponentArt.Silverlight.Data are not among the using
		/// directives; only other namespaces are imported.
		/// </summary>
		public static readonly Type DragDropVisualControlType = typeof(ComponentArt.Silverlight.UI.DragDropVisualControl);
		/// <summary>
		/// Short names bind through the ComponentArt using directives. If two imported namespaces
		/// declared the same name, the file would not compile, so adding a using line can force
		/// existing entries to be qualified.
		/// </summary>
		public static readonly Type WrapPanelType = typeof(WrapPanel);
		public static readonly Type CommonPopupType = typeof(CommonPopup);

        // *****************************************
		// ComponentArt.Silverlight.UI.Data
        // *****************************************
		public static readonly Type DrillDownManagerType = typeof(ComponentArt.Silverlight.Data.DrillDownManager);
		/// <summary>
		/// Only System and ComponentArt namespaces are imported, so short names such as DataGrid
		/// cannot bind to a same-named platform class from System.Windows.Controls.
		/// </summary>
		public static readonly Type DataGridType = typeof(DataGrid);
		public static readonly Type UploadType = typeof(Upload);
		public static readonly Type UploadItemType = typeof(UploadItem);
		/// <summary>
		/// Each DataGrid-prefixed class gets its own field. Adding or removing one means editing
		/// this list and any code that reads the field.
		/// </summary>
		public static readonly Type DataGridCellType = typeof(DataGridCell);
		public static readonly Type DataGridSliderType = typeof(DataGridSlider);
		public static readonly Type DataGridRowCellsPresenterType = typeof(DataGridRowCellsPresenter);
		public static readonly Type DataGridRowDetailsPresenterType = typeof(DataGridRowDetailsPresenter);
		public static readonly Type DataGridColumnDragElementType = typeof(DataGridColumnDragElement);
		public static readonly Type DataGridColumnResizeElementType = typeof(DataGridColumnResizeElement);
		public static readonly Type DataGridColumnFilterHeaderType = typeof(DataGridColumnFilterHeader);
		public static readonly Type DataGridColumnHeaderType = typeof(DataGridColumnHeader);
		public static readonly Type DataGridRowType = typeof(DataGridRow);
		public static readonly Type DataGridGroupBoxSeparatorType = typeof(DataGridGroupBoxSeparator);
		public static readonly Type DataGridGroupBoxType = typeof(DataGridGroupBox);
		public static readonly Type DataGridGroupType = typeof(DataGridGroup);

        // *****************************************
		// ComponentArt.Silverlight.UI.Input
        // *****************************************
		public static readonly Type ComboBoxType = typeof(ComboBox);
		public static readonly Type HtmlEditorType = typeof(HtmlEditor);
		public static readonly Type MaskedInputType = typeof(MaskedInput);
		public static readonly Type NumberInputType = typeof(NumberInput);
		public static readonly Type RangeSliderType = typeof(RangeSlider);
		public static readonly Type ComboBoxItemType = typeof(ComboBoxItem);
		public static readonly Type InputTextBoxType = typeof(InputTextBox);
		/// <summary>
		/// The axis classes sit under the Input banner, but placement here changes nothing; each
		/// name binds to whichever imported namespace declares it.
		/// </summary>
		public static readonly Type BaseChartAxisType = typeof(BaseChartAxis);
		public static readonly Type PixelMapAxisType = typeof(PixelMapAxis);
		public static readonly Type ObjectArrayAxisType = typeof(ObjectArrayAxis);
		public static readonly Type DateTimeAxisType = typeof(DateTimeAxis);
		public static readonly Type DateChartAxisType = typeof(DateChartAxis);
		public static readonly Type NumericAxisType = typeof(NumericAxis);
		/// <summary>
		/// ChartAxisType and the later AxisType are distinct fields, each holding typeof of a
		/// different class name.
		/// </summary>
		public static readonly Type ChartAxisType = typeof(ChartAxis);

        // *****************************************
		// ComponentArt.Silverlight.UI.Navigation
        // *****************************************
		public static readonly Type MenuType = typeof(Menu);
		/// <summary>
		/// Menu and ContextMenu resolve to the imported ComponentArt classes, not to platform
		/// classes of the same name, because no System.Windows namespace is imported.
		/// </summary>
		public static readonly Type ContextMenuType = typeof(ContextMenu);
		public static readonly Type TabStripType = typeof(TabStrip);
		public static readonly Type ItemFlowType = typeof(ItemFlow);
		public static readonly Type ToolBarType = typeof(ToolBar);
		public static readonly Type TreeViewType = typeof(TreeView);
		public static readonly Type NavBarType = typeof(NavBar);
		public static readonly Type BreadCrumbType = typeof(BreadCrumb);
		/// <summary>
		/// Item classes such as ToolBarItem get their own fields beside their container types. A
		/// Type compared with == matches only that exact class and not one derived from it.
		/// </summary>
		public static readonly Type ToolBarItemType = typeof(ToolBarItem);
		public static readonly Type ToolBarRadioItemType = typeof(ToolBarRadioItem);
		public static readonly Type HeaderButtonType = typeof(HeaderButton);
		public static readonly Type MenuItemType = typeof(MenuItem);
		public static readonly Type MenuItemContentType = typeof(MenuItemContent);
		public static readonly Type TabStripTabType = typeof(TabStripTab);
		public static readonly Type BaseTreeViewNodeType = typeof(BaseTreeViewNode);
		public static readonly Type TreeViewNodeType = typeof(TreeViewNode);
		public static readonly Type ToolBarSeparatorItemType = typeof(ToolBarSeparatorItem);
		public static readonly Type ToolBarToggleItemType = typeof(ToolBarToggleItem);
		public static readonly Type BreadCrumbItemType = typeof(BreadCrumbItem);
		public static readonly Type NavBarItemType = typeof(NavBarItem);
		public static readonly Type ToolBarSplitItemType = typeof(ToolBarSplitItem);
		public static readonly Type NavBarItemHeaderType = typeof(NavBarItemHeader);
		public static readonly Type ItemFlowItemType = typeof(ItemFlowItem);

        // *****************************************
		// ComponentArt.Silverlight.UI.Layout
        // *****************************************
		public static readonly Type HtmlPanelType = typeof(HtmlPanel);
		/// <summary>
		/// Window binds to an imported ComponentArt class; the short name cannot mean a platform
		/// Window here, since System.Windows is not imported.
		/// </summary>
		public static readonly Type WindowType = typeof(Window);
		public static readonly Type SplitterType = typeof(Splitter);

        // *****************************************
		// ComponentArt.Silverlight.Visualization.Charting
        // *****************************************
		public static readonly Type ChartType = typeof(Chart);
		/// <summary>
		/// The charting entries follow the same pattern. Each typeof is fixed when the program is
		/// compiled, so a renamed or removed class breaks the build rather than failing at run
		/// time.
		/// </summary>
		public static readonly Type CoordinateType = typeof(Coordinate);
		public static readonly Type DataPointType = typeof(DataPoint);
		public static readonly Type CoordinateSystemType = typeof(CoordinateSystem);
		public static readonly Type CustomDrawingCanvasType = typeof(CustomDrawingCanvas);
		public static readonly Type LegendItemType = typeof(LegendItem);
		public static readonly Type CoordinateGridLineDescriptorType = typeof(CoordinateGridLineDescriptor);
		public static readonly Type LegendType = typeof(Legend);
		public static readonly Type PaletteType = typeof(Palette);
		/// <summary>
		/// Field names in one class must differ, so a new entry needs a name not already used here.
		/// For example, AxisType must stay apart from ChartAxisType, BaseChartAxisType and the
		/// other axis fields.
		/// </summary>
		public static readonly Type AxisType = typeof(Axis);
		public static readonly Type MarkerType = typeof(Marker);
		public static readonly Type VerticalContainerType = typeof(VerticalContainer);
		public static readonly Type FormattedTextBlockType = typeof(FormattedTextBlock);
		public static readonly Type SeriesType = typeof(Series);

        // *****************************************
		// ComponentArt.Silverlight.Visualization.Gauges
        // *****************************************
		public static readonly Type RadialGaugeType = typeof(RadialGauge);
		/// <summary>
		/// The static initializer assigns fields top to bottom, but no field reads another, so the
		/// order of entries never changes their values.
		/// </summary>
		public static readonly Type NumericGaugeType = typeof(NumericGauge);
		public static readonly Type LinearGaugeType = typeof(LinearGauge);
		public static readonly Type RadialTickMarkGroupType = typeof(RadialTickMarkGroup);
		public static readonly Type RadialMarkerPointerType = typeof(RadialMarkerPointer);
		public static readonly Type RadialAnnotationGroupType = typeof(RadialAnnotationGroup);
		/// <summary>
		/// Gauge part classes get separate fields in the same way as the gauges themselves.
		/// </summary>
		public static readonly Type DigitType = typeof(Digit);
		public static readonly Type LinearStripType = typeof(LinearStrip);
		public static readonly Type IndicatorType = typeof(Indicator);
		public static readonly Type RadialRangeType = typeof(RadialRange);
		public static readonly Type LinearScaleType = typeof(LinearScale);
		public static readonly Type BarPointerType = typeof(BarPointer);
		public static readonly Type LinearTickMarkGroupType = typeof(LinearTickMarkGroup);
		/// <summary>
		/// Major and minor tick marks have separate fields. A check against one of them will not
		/// match the other unless the caller tests inheritance itself, for example with
		/// IsAssignableFrom.
		/// </summary>
		public static readonly Type MajorTickMarkType = typeof(MajorTickMark);
		public static readonly Type MinorTickMarkType = typeof(MinorTickMark);
		public static readonly Type NeedlePointerType = typeof(NeedlePointer);
		public static readonly Type AnnotationType = typeof(Annotation);
		public static readonly Type LinearMarkerPointerType = typeof(LinearMarkerPointer);
		public static readonly Type RadialStripType = typeof(RadialStrip);
		public static readonly Type LinearAnnotationGroupType = typeof(LinearAnnotationGroup);
		public static readonly Type LinearBarPointerType = typeof(LinearBarPointer);
		public static readonly Type LinearRangeType = typeof(LinearRange);
		public static readonly Type RadialScaleType = typeof(RadialScale);
		public static readonly Type RadialBarPointerType = typeof(RadialBarPointer);
		/// <summary>
		/// The fields are readonly, so none can be reassigned once the type initializer has run.
		/// The Type objects they hold are shared by every caller in the assembly.
		/// </summary>
		public static readonly Type ColorStopType = typeof(ColorStop);
	}
}
