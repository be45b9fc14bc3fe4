/*
 * Builds the label bands of a chart axis. AxisAnnotation owns a list of AxisAnnotationLevel
 * objects. CreateVisual takes the annotation values for LabelCoordinates from the axis dimension
 * and has each level fill its AxisAnnotationLevelVisual panel with one cell per value. Each cell's
 * data context is an AxisAnnotationContext. A context that matches the previous one on a named
 * property is merged into it instead of getting its own cell. During layout,
 * AdjustAnnotationPositions maps each cell's start and end values to device positions and drops
 * cells that fall too far outside the axis. Formatting strings and value converters resolve from
 * level to annotation to axis.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ObjectModelService;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting 
{
    /// <summary>
    /// Data context of one annotation cell. Value and Text are read live from the wrapped
    /// Coordinate. StartValue and EndValue bound the span the cell covers, and AddCell may extend
    /// EndValue when later contexts are merged into this one.
    /// </summary>
    internal class AxisAnnotationContext
    {
        /// <summary>
        /// Stays null until SetFormattingString is called, and is handed to Coordinate.GetText
        /// every time Text is read.
        /// </summary>
        private  string formattingString;
        
        public Axis Axis { get; set; }
        public  object Value { get { return Annotation.Value; } }
        internal object StartValue { get; set; }
        internal object EndValue { get; set; }
        internal Coordinate Annotation { get; set; } 
        public  string Text { get { return Annotation.GetText(formattingString); } }
        
        
        public void SetFormattingString(string formattingSTring)
        {
            formattingString = formattingSTring;
        }
        
    }



    /// <summary>
    /// Exposes date parts as strings for templates and for MergeCellsOnEqualProperty. Data unboxes
    /// Value to DateTime, so these members throw InvalidCastException when the coordinate value is
    /// not a DateTime.
    /// </summary>
    internal class DateTimeAxisAnnotationContext : AxisAnnotationContext
    {
        internal DateTime Data { get { return (DateTime)this.Value; } }
        public string Day { get { return Data.Day.ToString(); } }
        public string DayOfWeekName { get { return Data.ToString("dddd"); } }
        public string DayOfWeekNameShort { get { return Data.ToString("ddd"); } }
        public string DayOfWeekNameInitial { get { return Data.ToString("dddd").Substring(0, 1); } }
        public string Month { get { return Data.Month.ToString(); } }
        public string MonthName { get { return Data.ToString("MMMM"); } }
        public string MonthNameShort { get { return Data.ToString("MMM"); } }
        public string MonthNameInitial { get { return Data.ToString("MMM").Substring(0, 1); } }
        public string Year { get { return Data.ToString("yyy"); } }
        public string YearShort { get { return Data.ToString("yy"); } }
        
    }

    /// <summary>
    /// One band of labels along an axis. Its own FormattingString and AnnotationValueConverter
    /// override those of the owning AxisAnnotation, and its cells live in a lazily created
    /// AxisAnnotationLevelVisual.
    /// </summary>
    public class AxisAnnotationLevel : DependencyObject
    {
        private System.Reflection.PropertyInfo comparingProperty;
        public AxisAnnotationLevel()
        {
            objectModelNode = new ObjectModelNode(this);
        }
        
        
        internal ObjectModelNode ObjectModelNode
        {
            get
            {
                return objectModelNode;
            }
        }
        
        public double Angle { get; set; }
        private ObjectModelNode objectModelNode;
        
        /// <summary>
        /// When true, the level visual doubles its extent across the axis and places cells
        /// alternately in the two halves: even indexes in the first half, odd indexes in the
        /// second.
        /// </summary>
        public bool Split { get; set; }
        
        public  string FormattingString { get; set; }
        
        public System.Windows.Data.IValueConverter AnnotationValueConverter { get; set; }
        
        /// <summary>
        /// Name of a public property on the cell context type. Neighbouring cells whose values of
        /// this property are equal are merged into one cell. The property is found by reflection on
        /// the first comparison.
        /// </summary>
        public string MergeCellsOnEqualProperty { get; set; }
        
        /// <summary>
        /// Always reads the chart's default "AxisAnnotation" template, whatever was assigned.
        /// </summary>
        internal DataTemplate DataTemplate 
        {
            get
            {
                return Axis.Chart.DefaultDataTemplates["AxisAnnotation"] as DataTemplate;
            }
            set
            {
            }
        }
        
       
        
        
        /// <summary>
        /// Read through AxisAnnotation, so Add or CreateVisual must have set the owner first.
        /// </summary>
        internal Axis Axis
        {
            get{ return AxisAnnotation.Axis;}
        }
        
        internal AxisAnnotation AxisAnnotation { get; set; }
        
        
        private AxisAnnotationLevelVisual visual;
        
        
        
        
        /// <summary>
        /// Created on first use and then reused, so repeated CreateCells calls refill the same
        /// panel.
        /// </summary>
        internal AxisAnnotationLevelVisual Visual
        {
            get
            {
                if (visual == null)
                    visual = new AxisAnnotationLevelVisual(this);
                return visual;
            }
        }


        /// <summary>
        /// Only null counts as unset here, so an empty level string is returned as is.
        /// AxisAnnotation, by contrast, treats empty as unset.
        /// </summary>
        internal string ActualFormattingString
        {
            get
            {
                if (FormattingString!= null) return FormattingString;
                return AxisAnnotation.ActualFormattingString;
            }
        }

        internal System.Windows.Data.IValueConverter ActualAnnotationValueConverter
        {
            get
            {
                if (AnnotationValueConverter != null) return AnnotationValueConverter;
                return AxisAnnotation.ActualAnnotationValueConverter;
            }
        }


        internal bool CellsOverlapping {get{
            return Visual.CellsOverlapping;
        }}
        
        private bool IsSameMergingProperty(object prevContext, object thisContext)
        {
            if (!string.IsNullOrEmpty(MergeCellsOnEqualProperty) && comparingProperty == null)
                comparingProperty = prevContext.GetType().GetProperty(MergeCellsOnEqualProperty);

            if (comparingProperty == null)
                return false;
            var prevVal = comparingProperty.GetValue(prevContext, null);
            var thisVal = comparingProperty.GetValue(thisContext, null);
            return prevVal.Equals(thisVal);
        }
        
        
        /// <summary>
        /// Replaces any existing cells with new ones built from the given coordinates.
        /// </summary>
        internal void CreateCells(Coordinates annotationList )
        {
            Visual. CreateCells (annotationList );
        }
    }
    
    
    
    
    /// <summary>
    /// Panel that holds the AxisAnnotationCell children of one level. It sizes itself to the axis
    /// annotation area and gives each cell either the whole panel or half of it.
    /// </summary>
    internal class AxisAnnotationLevelVisual : System.Windows.Controls.Panel 
    {
        /// <summary>
        /// Resolved from the runtime type of the first context compared and reused afterwards.
        /// While it stays null, the lookup is retried on every call.
        /// </summary>
        private System.Reflection.PropertyInfo comparingProperty;
       
        private AxisAnnotationLevel annotationLevel;
        
        public AxisAnnotationLevelVisual(AxisAnnotationLevel annotationLevel)
        {
            this.annotationLevel = annotationLevel;
            
            
        }
        
        internal AxisAnnotationLevel AnnotationLevel { get { return annotationLevel; } }
        
        
        
        
        internal Axis Axis { get { return AnnotationLevel.Axis; } }
        
        internal bool Split { get { return AnnotationLevel.Split; } }
        
        internal string MergeCellsOnEqualProperty { get {
            return AnnotationLevel. MergeCellsOnEqualProperty;
        } }
        
        internal string FormattingString { get { return AnnotationLevel.FormattingString; } }
        
        /// <summary>
        /// The as cast yields null for any child that is not an AxisAnnotationCell.
        /// </summary>
        internal AxisAnnotationCell this [int index]{get { return Children[index] as AxisAnnotationCell;}}
       
      
        /// <summary>
        /// Measures every child against the full annotation area. Along the axis the panel takes
        /// the whole area length; across it, the largest child extent, doubled when Split. Example:
        /// a horizontal area of 400x50 with child heights 12 and 15 and Split on gives 400x30. The
        /// result is also written to Width and Height.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var w = 0.0;
            var h = 0.0;

            var childSize = Axis. AnnotationAreaSize;
            for (int i = 0; i < Children.Count; i++)
            {
                FrameworkElement child = this[i];
                child.Measure (childSize);
                var sz = child.DesiredSize;
                w = Math.Max (w ,sz.Width);
                h = Math.Max (h ,sz.Height);
            }
      
            if (Axis.IsHorizontal)
            {
                w = childSize.Width;
                if (Split)
                    h*= 2;
  
            }
            else
            {
                if (Split)
                    w*= 2;
                h = childSize.Height;
            }
            Width = (w);
            Height =( h);

            return new Size(w, h);



        }

        /// <summary>
        /// Recomputes cell ranges first, which can remove children, so the loop runs over the
        /// remaining cells only. Each cell is given the whole panel, or one half when Split.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var w = finalSize.Width;
            var h = finalSize.Height;
            AdjustAnnotationPositions();
            var coordinateSystem = Axis.CoordinateSystem;
            for (int i = 0; i < this.Children.Count; i++)
            {
                Rect r;
                
                if (Split)
                {
                    if (Axis.IsHorizontal)
                    {
                        // Example: with finalSize height 30, cell 0 gets y 0 and cell 1 gets y 15,
                        // each 15 high.
                        r = new Rect(0, i % 2 * finalSize.Height * 0.5, finalSize.Width, finalSize.Height * 0.5);
                    }
                    else
                    {
                        r = new Rect(i % 2 * finalSize.Width * 0.5, 0, finalSize.Width * 0.5, finalSize.Height);
                    }
                }
                else
                {
                    r = new Rect(0, 0, finalSize.Width, finalSize.Height);
                }
                this[i].Arrange(r);
            }


            return new Size(w, h);
        }

     
        /// <summary>
        /// Selects the coordinate system's own YAxis, measures and recomputes positions so the
        /// cells are current, then tests only adjacent pairs. With fewer than two cells it returns
        /// false.
        /// </summary>
        internal bool CellsOverlapping
        {
            get
            {
                var availableSize = Axis. AnnotationAreaSize;
                var coordinateSystem = Axis.CoordinateSystem;
                  
                coordinateSystem.UseYAxis(coordinateSystem.YAxis);

                Measure(availableSize);
                AdjustAnnotationPositions();
                for (int i = 1; i < Children.Count ; i++)
                {
                    if (this[i-1].Overlaps (this[i]))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false when no property name is set or the name is not found on the previous
        /// context's type; otherwise compares the two property values with Equals.
        /// </summary>
        private bool IsSameMergingProperty(object prevContext, object thisContext)
        {
            if (!string.IsNullOrEmpty(MergeCellsOnEqualProperty) && comparingProperty == null)
                comparingProperty = prevContext.GetType().GetProperty(MergeCellsOnEqualProperty);

            if (comparingProperty == null)
                return false;
            var prevVal = comparingProperty.GetValue(prevContext, null);
            var thisVal = comparingProperty.GetValue(thisContext, null);
            return prevVal.Equals(thisVal);
        }
         
        /// <summary>
        /// Clears first so a call fully rebuilds the level. When the axis hides its labels, the
        /// panel is left empty.
        /// </summary>
        internal void CreateCells(Coordinates annotationList )
        {
            Children.Clear();
			if (Axis.LabelsVisible)
			{
	            for (int i = 0; i < annotationList.Count ; i++)
	            {
	                AddCell(Axis.Dimension.CreateAnnotationContext(annotationList[i]));
	            }
			}
        }
        
        
        
        
        
        /// <summary>
        /// Returns the new cell, or null when the context was merged into the previous cell.
        /// Example: with MergeCellsOnEqualProperty "MonthName" and contexts for Jan 1, Jan 2 and
        /// Feb 1, the first context's EndValue becomes Jan 2's EndValue, and two cells result.
        /// </summary>
        internal FrameworkElement AddCell(AxisAnnotationContext context)
        {
            if (!string.IsNullOrEmpty(FormattingString))
                context.SetFormattingString(FormattingString );
            
            var index= Children.Count;

            if (index>0)
            {
              var lastCell = Children[index-1] as FrameworkElement;
              if (IsSameMergingProperty(lastCell.DataContext, context))
              {
                (lastCell.DataContext as AxisAnnotationContext).EndValue = context.EndValue;
                return null;
                
              }
              
            }

            if (!string.IsNullOrEmpty(FormattingString))
                context.SetFormattingString(FormattingString);
            AxisAnnotationCell cell = new AxisAnnotationCell(AnnotationLevel,AnnotationLevel.DataTemplate,context);
            Children.Add(cell);
            return cell;
        }
        
        
        /// <summary>
        /// On an X axis the value goes in as the first logical coordinate with 1 as the second;
        /// otherwise it is the second coordinate with 0 as the first. Depth is 0 for horizontal
        /// axes and the coordinate system depth otherwise.
        /// </summary>
        internal Point Logical2Device(double logicalValue )
        {
           var coordinateSystem = Axis.CoordinateSystem;
           double z = coordinateSystem.Depth;
           if (Axis.IsHorizontal )
           {
               z = 0.0;
           }

           if( Axis.IsXAxis )
           {
               return coordinateSystem.Logical2Device(logicalValue,1, z);
           }
           return coordinateSystem.Logical2Device(0,logicalValue, z);
        
        }

 
        /// <summary>
        /// For each cell, maps the dimension's LogicalMin of StartValue and LogicalMax of EndValue
        /// to device points. It keeps the X component on horizontal axes and Y otherwise, and
        /// stores the start, length and centre on the cell. Cells whose centre lies more than 20
        /// device units outside the axis's device range are removed. Example: axis at 100..500
        /// keeps centres in 80..520, so a cell spanning 30..60 (centre 45) is dropped.
        /// </summary>
        internal void AdjustAnnotationPositions()
        {
            var dataDimension = Axis.Dimension ;
            var coordinateSystem = Axis.CoordinateSystem;
            Collection<AxisAnnotationCell> cellsToRemove = new Collection<AxisAnnotationCell>();
            var deviceMin = Axis.Logical2Device(Axis.LogicalMinValue);
            var deviceMax = Axis.Logical2Device(Axis.LogicalMaxValue);
     
            // Min and Max make the range independent of whether device positions grow or shrink
            // from minimum to maximum.
            var rangeMin = Math.Min(deviceMin, deviceMax) - 20;
            var rangeMax = Math.Max(deviceMin, deviceMax) + 20;
      
            for (int i = 0; i < Children.Count; i++)
            {
              
              var startValue = (((Children[i] as FrameworkElement).DataContext as AxisAnnotationContext).StartValue );
              var endValue   = (((Children[i] as FrameworkElement).DataContext as AxisAnnotationContext).EndValue );
              var minPoint = Logical2Device(dataDimension.LogicalMin(startValue,AnnotationLevel));
              var maxPoint = Logical2Device(dataDimension.LogicalMax(endValue,AnnotationLevel)) ;
              double start,length;
              if (Axis.IsHorizontal)
              {
                  start = Math.Min(minPoint.X, maxPoint.X);
                  length = Math.Abs(maxPoint.X-minPoint.X);

              }
              else
              {
                  start = Math.Min(minPoint.Y, maxPoint.Y);
                  length = Math.Abs(maxPoint.Y-minPoint.Y);
              }
              
              
              double center = start + length * 0.5;

                this[i].RangeStart = start;
                this[i].RangeLength = length;
                this[i].ReferenceValue = center;
                if (center > rangeMax || center < rangeMin)
                {
                    cellsToRemove.Add( this[i]);
                }
            }

            // Removal is deferred until after the loop so indexes stay valid while iterating.
            foreach (AxisAnnotationCell cell in cellsToRemove)
            {
                Children.Remove(cell);
            }
        }
    }


    /// <summary>
    /// Label annotation of one axis. It holds the levels, the coordinate sets and the
    /// AxisAnnotationVisual that CreateVisual fills.
    /// </summary>
    public class AxisAnnotation : DependencyObject
    {
        private AxisAnnotationVisual visual;
        private ObjectModelNode objectModelNode;
       internal Axis Axis { get; set; }
       /// <summary>
       /// Builds the visual on demand whenever it holds no level panels yet.
       /// </summary>
       internal AxisAnnotationVisual Visual
        {
            get
            {
                if (visual.LevelsCount == 0)
                    CreateVisual(int.MaxValue);
                return visual;
            }
        }

        Collection<AxisAnnotationLevel> levelCollection = new Collection<AxisAnnotationLevel>();

        

        public AxisAnnotation()
        {
            objectModelNode = new ObjectModelNode(this);
            visual = new AxisAnnotationVisual (this);
         
                  
            
        }
          /// <summary>
          /// Detaches the current visual with Utils.Detach and starts over with a new, separate
          /// AxisAnnotationVisual.
          /// </summary>
          internal void DetachCurrentVisual()
        {
            if (visual != null)
              Utils.Detach(visual);
            visual = new AxisAnnotationVisual(this);
        }
       

        
        internal ObjectModelNode ObjectModelNode
        {
            get
            {
                return objectModelNode;
            }
        }

        public string FormattingString
        {
            get { return (string)GetValue(FormattingStringProperty); }
            set 
            { 
                SetValue(FormattingStringProperty, value ); 
                
            }
        }

        public static readonly DependencyProperty FormattingStringProperty =
            DependencyProperty.Register("FormattingString", typeof(string), typeof(AxisAnnotation), new PropertyMetadata(new PropertyChangedCallback(OnFormattingStringChanged )));


        private static void OnFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation me = (AxisAnnotation)o;
        }
        
        public IValueConverter AnnotationValueConverter
        {
            get { return (IValueConverter)GetValue(AnnotationValueConverterProperty); }
            set 
            { 
                SetValue(AnnotationValueConverterProperty, value ); 
                
            }
        }

        public static readonly DependencyProperty AnnotationValueConverterProperty =
            DependencyProperty.Register("AnnotationValueConverter", typeof(IValueConverter), typeof(AxisAnnotation), new PropertyMetadata(new PropertyChangedCallback(OnAnnotationValueConverterChanged )));


        private static void OnAnnotationValueConverterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation me = (AxisAnnotation)o;
        }
        public Coordinates LabelCoordinates
        {
            get { return (Coordinates)GetValue(LabelCoordinatesProperty); }
            set 
            { 
                SetValue(LabelCoordinatesProperty, value ); 
                
            }
        }

        
        public static readonly DependencyProperty LabelCoordinatesProperty =
            DependencyProperty.Register("LabelCoordinates", typeof(Coordinates), typeof(AxisAnnotation), new PropertyMetadata(new PropertyChangedCallback(OnLabelCoordinatesChanged )));

    
        /// <summary>
        /// Registers a newly assigned coordinate set as the "LabelCoordinates" child in the object
        /// model. Assigning null registers nothing.
        /// </summary>
        private static void OnLabelCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation me = (AxisAnnotation)o;
            if (e.NewValue != null && me.ObjectModelNode != null)
                me.ObjectModelNode.AddPropertyChild(me.LabelCoordinates.ObjectModelNode,"LabelCoordinates");
        }

        public Coordinates MajorGridLineCoordinates
        {
            get { return (Coordinates)GetValue(MajorGridLineCoordinatesProperty); }
            set 
            { 
                SetValue(MajorGridLineCoordinatesProperty, value ); 
                
            }
        }

        public static readonly DependencyProperty MajorGridLineCoordinatesProperty =
            DependencyProperty.Register("MajorGridLineCoordinates", typeof(Coordinates), typeof(AxisAnnotation), new PropertyMetadata(new PropertyChangedCallback(OnMajorGridLineCoordinatesChanged )));


        private static void OnMajorGridLineCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation me = (AxisAnnotation)o;
        }
        public Coordinates MinorGridLineCoordinates
        {
            get { return (Coordinates)GetValue(MinorGridLineCoordinatesProperty); }
            set 
            { 
                SetValue(MinorGridLineCoordinatesProperty, value ); 
                
            }
        }

        public static readonly DependencyProperty MinorGridLineCoordinatesProperty =
            DependencyProperty.Register("MinorGridLineCoordinates", typeof(Coordinates), typeof(AxisAnnotation), new PropertyMetadata(new PropertyChangedCallback(OnMinorGridLineCoordinatesChanged )));


        private static void OnMinorGridLineCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation me = (AxisAnnotation)o;
        }
        public Coordinates StripCoordinates
        {
            get { return (Coordinates)GetValue(StripCoordinatesProperty); }
            set 
            { 
                SetValue(StripCoordinatesProperty, value ); 
                
            }
        }

        public static readonly DependencyProperty StripCoordinatesProperty =
            DependencyProperty.Register("StripCoordinates", typeof(Coordinates), typeof(AxisAnnotation), new PropertyMetadata(new PropertyChangedCallback(OnStripCoordinatesChanged )));


        private static void OnStripCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation me = (AxisAnnotation)o;
        }

        /// <summary>
        /// 100 when no axis is attached; otherwise the axis limit, raised to at least 1.
        /// </summary>
        internal int MaximumAnnotationLevel
        {
            get
            {
                if (Axis == null)
                    return 100;
                return Math.Max(1, Axis.MaximumAnnotationLevel);
            }
        }
        public Collection<AxisAnnotationLevel> Levels
        {
            get
            {
                return levelCollection;
            }
        }

        /// <summary>
        /// Empty counts as unset, so the axis string is used instead. Axis must be set.
        /// </summary>
        internal string ActualFormattingString
        {
            get
            {
                if (!string.IsNullOrEmpty(FormattingString)) return FormattingString;
                return Axis.AnnotationFormattingString;
            }
        }

        internal System.Windows.Data.IValueConverter ActualAnnotationValueConverter
        {
            get
            {
                if (AnnotationValueConverter != null) return AnnotationValueConverter;
                return Axis.AnnotationValueConverter;
            }
        }

        internal AxisAnnotation(Axis axis) : this()
        {
            Axis = axis;
        }
        
       
        
        
        
        /// <summary>
        /// The owner is set even when the level is rejected. Example: with a limit of 2, a third
        /// level gets this annotation as owner but is not added.
        /// </summary>
        internal void Add(AxisAnnotationLevel level)
        {
             level.AxisAnnotation = this ;
            if (Levels.Count < MaximumAnnotationLevel)
                Levels.Add(level);
        }
        
        /// <summary>
        /// Makes this the axis annotation, sets the level formatting strings and fetches values for
        /// LabelCoordinates. More than 100 values returns false before any visual is touched.
        /// Otherwise it prepares axis values, ensures one default level, adds the narrow axis
        /// visual, then each level's panel and the title, and returns true.
        /// </summary>
        internal bool CreateVisual(int maxCellsNumber)
        {
            if (Axis.Annotation != this)
                Axis.Annotation = this;
       
            Axis.Dimension.SetLevelsFormattingStrings(this);
            var tmp = Axis.Dimension.GetAnnotationValues(LabelCoordinates);
            if (tmp.Count > 100)
                return false;
            Axis.PrepareAxisValues(tmp);
            if (Levels.Count == 0)
            {
                Add(new AxisAnnotationLevel());
            }
            visual.AddNarrowAxisVisual();
            for (int level = 0; level < Levels.Count; level++)
            {
              AxisAnnotationLevel aal = Levels[level];
              // Reassigned because levels can be put straight into the public Levels collection
              // without going through Add.
              aal.AxisAnnotation = this;
              aal.CreateCells(tmp);
              visual.Add(aal.Visual); 
            }
            
            
            
            
            AddAxisTitle();
            
            
            
            return true;
       }
        
        /// <summary>
        /// Does nothing when the axis has neither title text nor a title template. A child tagged
        /// with the Axis marks an existing title, so repeated calls add only one. Vertical axes
        /// wrap the title in a VerticalContainer before it goes into the aligned Grid.
        /// </summary>
        private void AddAxisTitle()
        {
            if (string.IsNullOrEmpty(Axis.Title) && Axis.TitleTemplate == null)
                return;
                
            
            
            foreach (var v in visual.Children )
            {
                if (v is FrameworkElement && (v as FrameworkElement).Tag == Axis)
                        return ;
            }
            
            var  template = Axis.TitleTemplate;
            if (template == null)
                template = Axis.Chart.DefaultDataTemplates["AxisTitle"] as DataTemplate;
                
            if (template == null)
                return;
 
            FrameworkElement titleElement= template.LoadContent() as FrameworkElement;
            if (titleElement == null) return;
            
            titleElement.DataContext = Axis;
            if (!Axis.IsHorizontal)
            {
                var verticalContainer = new VerticalContainer();
                verticalContainer.Child = titleElement  ;
                titleElement = verticalContainer;
            }
            
            var container = new Grid () ;
            container.Tag = Axis;
            container.Children.Add(titleElement);
            container.HorizontalAlignment = Axis.TitleHorizontalAlignment;
            container.VerticalAlignment = Axis.TitleVerticalAlignment;
            
            this.visual.Children.Add(container);
        }
        
        
        
        internal Size AvailableSize
        {
            get { return Axis.AnnotationAreaSize ; }
        }
        
        /// <summary>
        /// Goes through Visual, so it may trigger CreateVisual.
        /// </summary>
        internal AxisAnnotationLevelVisual LevelVisual(int i)
        {
            return Visual[i];
        }
        
       
        /// <summary>
        /// True as soon as any level has an overlapping pair of neighbours. Each level check
        /// remeasures that level.
        /// </summary>
        internal bool CellsOverlapping
        {
           get 
           {
               foreach (AxisAnnotationLevel level in  Levels)
               {
                   if (level != null && level.CellsOverlapping )
                       return true;
                }
               return false;
           }
        }
        
        
        
        /// <summary>
        /// Adds the panel only when the narrow canvas exists and the axis shows the narrow visual.
        /// </summary>
        internal void SetNarrowAxisVisual(Panel yAxisVisual)
        {
            if (visual != null && visual.NarrowSecondaryAxisCanvas != null && Axis.ShowNarrowAxisVisual)
            visual.NarrowSecondaryAxisCanvas.Children.Add(yAxisVisual);
        }
  }
}
