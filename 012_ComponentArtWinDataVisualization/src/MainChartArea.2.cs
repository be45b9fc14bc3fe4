/*
 * Hosts the members of a chart's plot area (frame, grid lines, stripes and the series root) in a
 * Grid and turns them into visuals. CreateVisual is called directly, through UpdateVisual, or once
 * per dispatcher cycle through QueueCreateVisual. It sizes the grid to AvailableSize, adjusts axis
 * lengths, inserts any default frame, grid lines and stripes the user did not supply, then has
 * each visible member build its visual and adds that visual as a child. Mouse events are forwarded
 * to every member in list order. MembersAdd and MembersInsert give a member the owning chart
 * before storing it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace ComponentArt.Win.DataVisualization.Charting
{
  [ContentProperty("Members")]
  internal class MainChartArea : Grid, IDisposable
  {
    #region members

    /// <summary>
    /// True from the time a rebuild is scheduled until CreateVisual starts, which collapses
    /// repeated requests into one rebuild.
    /// </summary>
    private bool isVisualCreationQueued;

    #endregion

    #region properties
    /// <summary>
    /// Order matters: CreateVisual builds and adds visuals in list order, so earlier members are
    /// drawn underneath later ones.
    /// </summary>
    internal Collection<MainChartAreaMember> Members { get; private set; }
    internal ChartAreasManager ChartAreasManager { get; private set; }
    internal SeriesGroup RootSeries { get; set; }
    internal Size AvailableSize { get; set; }
    /// <summary>
    /// Set by GetActualSize after layout, so it reflects the size reached by the last rebuild.
    /// </summary>
    internal Size ActualSize { get; private set; }

    internal bool DefaultStripesVisible { get; set; }
    internal bool DefaultGridLinesVisible { get; set; }
    /// <summary>
    /// Left at the bool default of false by the constructor, unlike grid lines and stripes, so no
    /// default frame is inserted unless this is set.
    /// </summary>
    internal bool DefaultCoordinateSystemFrameVisible { get; set; }
    #endregion

    #region constructors

    public MainChartArea(ChartAreasManager chartAreasManager)
    {
      this.ChartAreasManager = chartAreasManager;
      Members = new Collection<MainChartAreaMember>();
      HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
      VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

      DefaultGridLinesVisible = true;
      DefaultStripesVisible = true;
    }

    #endregion

    #region methods

    public void Dispose()
    {
    
    }

    internal void MembersClear()
    {
      Members.Clear();
    }

    internal void MembersAdd(MainChartAreaMember member)
    {
      member.InternalySetChart = this.ChartAreasManager.Chart;
      Members.Add(member);
    }

    internal void MembersInsert(int index, MainChartAreaMember member)
    {
      member.InternalySetChart = this.ChartAreasManager.Chart;
      Members.Insert(index, member);
    }


    /// <summary>
    /// Objects that are not members are ignored. A series is detached, disposed when disposable,
    /// and removed from RootSeries.SubSeries rather than from Members. When the last series goes,
    /// RootSeries itself is removed from Members.
    /// </summary>
    internal void Remove(object obj)
    {
      MainChartAreaMember member = obj as MainChartAreaMember;
      if (member != null)
      {
        // Detaching runs before disposal and removal, for both series and other members.
        member.DetachAreaMember();
        if (obj is SeriesBase)
        {
          if (obj is IDisposable)
          {
            ((IDisposable)obj).Dispose();
          }

          RootSeries.SubSeries.Remove(obj as SeriesBase);

          if (RootSeries.SubSeries.Count == 0)
          {
            Members.Remove(RootSeries);
          }
        }
        else
        {
          Members.Remove(member);
        }
      }
    }

    internal void OnMouseEnter(Point position)
    {
      // Every member gets the event, visible or not, in Members order; the other mouse forwarders
      // below work the same way.
      foreach (MainChartAreaMember member in Members)
      {
        member.OnMouseEnter(position);
      }
    }
    
    internal void OnMouseLeave(Point position)
    {
      foreach (MainChartAreaMember member in Members)
      {
        member.OnMouseLeave(position);
      }
    }

    internal void OnMouseMove(Point position)
    {
      foreach (MainChartAreaMember member in Members)
      {
        member.OnMouseMove(position);
      }
    }

    internal void OnMouseLeftButtonDown(Point position)
    {
      foreach (MainChartAreaMember member in Members)
      {
        member.OnMouseLeftButtonDown(position);
      }
    }

    internal void OnMouseLeftButtonUp(Point position)
    {
      foreach (MainChartAreaMember member in Members)
      {
        member.OnMouseLeftButtonUp(position);
      }
    }

    internal void OnMouseRightButtonDown(Point position)
    {
      foreach (MainChartAreaMember member in Members)
      {
        member.OnMouseRightButtonDown(position);
      }
    }

    internal void OnMouseRightButtonUp(Point position)
    {
      foreach (MainChartAreaMember member in Members)
      {
        member.OnMouseRightButtonUp(position);
      }
    }

    public ChartCoordinatesMapping CoordinatesMapping { get; set; }

    internal void QueueCreateVisual()
    {
      if (isVisualCreationQueued)
      {
        return;
      }

      isVisualCreationQueued = true;
      // The rebuild runs later on the UI thread, so several changes made within one dispatcher
      // cycle cause only one CreateVisual.
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.CreateVisual();
      }));
    }

    internal void CreateVisual()
    {
      // Reset first, so any request made during or after this rebuild schedules a new one.
      isVisualCreationQueued = false;

      // Width and height must both be non-positive to skip here. Example: a 0 by 300 size passes
      // this check, while 0 by 0 or a NaN in either dimension returns.
      if (this.RootSeries == null || this.AvailableSize.IsEmpty ||
        (this.AvailableSize.Width <= 0 && this.AvailableSize.Height <= 0) || double.IsNaN(this.AvailableSize.Width) || double.IsNaN(this.AvailableSize.Height))
      {
        return;
      }

      this.Children.Clear();

      // The explicit Width and Height pin the grid to the available size, and layout rounding
      // keeps its children on whole pixels.
      this.UseLayoutRounding = true;
      this.Width = this.AvailableSize.Width;
      this.Height = this.AvailableSize.Height;

      // Called before any member builds its visual, since members such as the frame read
      // CoordinatesMapping while building.
      this.CoordinatesMapping.AdjustAxisLengths();

      if (this.RootSeries.HasDataPoints())
      {
        this.RootSeries.OwningChart.TraceEnter("Creating MainChartArea Visual");

        // Defaults are inserted into Members before the loop, so they are built in the same pass.
        // They also stay in Members, so on later rebuilds the visibility checks find them and
        // nothing is inserted twice.
        this.CreateDefaultContents();

        foreach (MainChartAreaMember member in Members)
        {
          if (member.Visible)
          {
            this.RootSeries.OwningChart.Trace(member.GetType().Name + ".CreateVisual");
            if (member.Visible)
            {
              member.CreateVisual(this.ChartAreasManager);
              if (!this.Children.Contains(member.Visual))
              {
                this.Children.Add(member.Visual);
              }
            }
          }
          else if (this.Children.Contains(member.Visual))
          {
            this.Children.Remove(member.Visual);
          }
        }

        this.RootSeries.OwningChart.TraceExit("Creating MainChartArea Visual");
      }
      else if (this.RootSeries.AssignedDataSource)
      {
        // With a data source assigned but no points, a centred text block takes the place of all
        // member visuals.
        TextBlock noDataMessage = new TextBlock();
        noDataMessage.Foreground = new SolidColorBrush(Colors.LightGray);
        noDataMessage.FontSize = 24;
        noDataMessage.FontWeight = FontWeights.Bold;
        noDataMessage.Text = "";
        noDataMessage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        noDataMessage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        this.Children.Add(noDataMessage);
      }

      // Runs on every path past the early return, including when there are no points and no data
      // source.
      this.GetActualSize();
    }

    private void GetActualSize()
    {
      // Forces a synchronous measure and arrange, so ActualWidth and ActualHeight reflect the
      // Width and Height just set.
      this.UpdateLayout();
      this.ActualSize = new Size(ActualWidth, ActualHeight);
      this.RootSeries.OwningChart.Trace("MainChartArea Actual Size = " + this.ActualSize);
    }

    /// <summary>
    /// Scans visible members for user-supplied parts. A CoordinateLines with any AxisId other than
    /// "XAxis" counts as Y grid lines. Only Y stripes are checked, because only Y stripes are ever
    /// added by default.
    /// </summary>
    private void CreateDefaultContents()
    {
      bool coordinateSystemFrameVisible = false;
      bool xGridLinesVisible = false;
      bool yGridLinesVisible = false;
      bool yStripesVisible = false;
      foreach (MainChartAreaMember member in Members)
      {
        if (member.Visible)
        {
          if (member is CoordinateSystemFrame)
          {
            coordinateSystemFrameVisible = true;
          }

          if (member is CoordinateLines)
          {
            if ((member as CoordinateLines).AxisId == "XAxis")
            {
              xGridLinesVisible = true;
            }
            else
            {
              yGridLinesVisible = true;
            }
          }

          if (member is CoordinateStripes)
          {
            if ((member as CoordinateStripes).AxisId != "XAxis")
            {
              yStripesVisible = true;
            }
          }
        }
      }

      // Pie charts get no default frame, grid lines or stripes.
      if (!(this.ChartAreasManager.Chart is PieChart))
      {
        if (this.DefaultCoordinateSystemFrameVisible && !coordinateSystemFrameVisible)
        {
          CoordinateSystemFrame coordinateSystemFrame = new CoordinateSystemFrame();
          // The frame builds its visual here and again in CreateVisual's member loop.
          coordinateSystemFrame.CreateVisual(this.ChartAreasManager);
          this.MembersInsert(0, coordinateSystemFrame);
        };

        if (this.DefaultGridLinesVisible && !xGridLinesVisible)
        {
          CoordinateLines xGridLines = new CoordinateLines();
          xGridLines.AxisId = "XAxis";
          this.MembersInsert(0, xGridLines);
        };

        if (this.DefaultGridLinesVisible && !yGridLinesVisible)
        {
          CoordinateLines yGridLines = new CoordinateLines();
          yGridLines.AxisId = "YAxis";
          this.MembersInsert(0, yGridLines);
        };

        // Every default is inserted at index 0, so the final order is even stripes, odd stripes, Y
        // lines, X lines, frame, then the user's members. As a result, stripes are drawn at the
        // back and user content on top.
        if (this.DefaultStripesVisible && !yStripesVisible)
        {
          CoordinateStripes dataStripes = new CoordinateStripes();
          dataStripes.Odd = true;
          dataStripes.AxisId = "YAxis";
          this.MembersInsert(0, dataStripes);
          dataStripes = new CoordinateStripes();
          dataStripes.Odd = false;
          dataStripes.AxisId = "YAxis";
          this.MembersInsert(0, dataStripes);
        };
      }
    }

    /// <summary>
    /// Rebuilds synchronously, unlike QueueCreateVisual, and does not consult the queued flag.
    /// </summary>
    internal void UpdateVisual()
    {
      this.CreateVisual();
    }

    #endregion
  }
}
