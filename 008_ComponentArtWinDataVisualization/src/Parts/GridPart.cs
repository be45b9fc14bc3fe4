/*
 * A WPF Grid that acts as a connectable part by handing its whole part contract to one
 * PartImplementation, which holds its points, subparts, connections, id and values. When the grid
 * loads, its subparts and connections are prepared against the implementation's acting part. If
 * ShowsModel is set, a model browser sized to the grid is also added at the top left. Any failure
 * during loading is wrapped with the grid's name, class and implementation and shown as an error
 * view instead of being thrown. Setting an output value also raises PropertyChanged under that
 * output's name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;
namespace ComponentArt.Win.DataVisualization.Parts {
  public class GridPart : Grid, IPart, INotifyPropertyChanged  {

    /// <summary>
    /// Mirrors the flag passed to the implementation; the setter keeps both in step.
    /// </summary>
    private bool reportsErrors = false;
    public GridPart() {
      this.Loaded += GridPart_Loaded;
    }
    public bool ReportsErrors {
      get {return reportsErrors;}
      set {
        reportsErrors = value;
        // Reading PartImplementation creates it on first use, so this setter works before the grid
        // has loaded.
        PartImplementation.ReportsErrors = value;
      }
    } 
    public bool ShowsModel { get; set; }

    void GridPart_Loaded(object sender, RoutedEventArgs e) {
      this.Loaded -= GridPart_Loaded;
      try {
        // Runs at Loaded rather than in the constructor, so children declared in XAML already
        // exist when subparts and connections are prepared.
        PartControlUtils.PrepareSubpartsAndConnections(this, PartImplementation.ActingPart);
        if (ShowsModel) {
          ModelBrowser mb = new ModelBrowser() { Target = this };
          // Actual sizes are laid out by the time Loaded fires, so the browser cannot grow past
          // the grid.
          mb.MaxWidth = ActualWidth;
          mb.MaxHeight = ActualHeight;
          mb.HorizontalAlignment = HorizontalAlignment.Left; mb.VerticalAlignment = VerticalAlignment.Top;
          Children.Add(mb);
        }
      } catch (Exception x) {
        // The trailing arguments follow the description and value layout that ExceptionWithContext
        // reads back by pair index.
        PartImplementation.ShowErrorView(new ExceptionWithContext("Unsuccessful XAML loading", x, null, "Name", Name, "Class", GetType().Name, "Part Implementation", PartImplementation));
      }
    }
    public void EnsureConsistency() {
    }

    #region IPart Members

    PartImplementation _partImplementation;
    public PartImplementation PartImplementation {
      get {
        // Created on first access, so every member below shares one instance.
        if (_partImplementation == null) {
          _partImplementation = new PartImplementation(this);
        }
        return _partImplementation;
      }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    void SetValue(InputProperty inputProperty, object value) {
      PartImplementation.SetValue(inputProperty, value);
    }
    object GetValue(InputProperty inputProperty) {
      return PartImplementation.GetValue(inputProperty);
    }
    void SetValue(OutputProperty outputProperty, object value) {
      PartImplementation.SetValue(outputProperty, value);
      // Raised after the value is stored, so handlers that read the output see the new value.
      if (PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(outputProperty.PropertyName));
      }
    }
    object GetValue(OutputProperty outputProperty) {
      return PartImplementation.GetValue(outputProperty);
    }
    public Collection<ConnectionPoint> InputPoints {
      get { return PartImplementation.InputPoints; }
    }
    public Collection<ConnectionPoint> OutputPoints {
      get { return PartImplementation.OutputPoints; }
    }
    public Collection<IPart> Subparts {
      get { return PartImplementation.Subparts; }
    }
    public Collection<Connection> Connections {
      get { return PartImplementation.Connections; }
    }
    public ConnectionPoint GetInputPoint(string pointName) {
      return PartImplementation.GetInputPoint(pointName);
    }
    public ConnectionPoint GetOutputPoint(string pointName) {
      return PartImplementation.GetOutputPoint(pointName);
    }
    public string Id { get { return PartImplementation.Id; } set { PartImplementation.Id = value; } }
    public IPart GetSubpart(string subpartId) {
      return PartImplementation.GetSubpart(subpartId);
    }

    public void NotifyValuePassingThroughConnection(Connection connection) {
      PartImplementation.NotifyValuePassingThroughConnection(connection);
    }
    public Collection<Connection> InputConnections() {
      return PartImplementation.InputConnections();
    }
    #endregion

    public override string ToString() {
      // Printing "self" when the acting part is this grid avoids calling this same ToString again
      // without end.
      return "{GridPart Implementation.ActingPart = " + (PartImplementation.ActingPart == this ? "self" : PartImplementation.ActingPart.ToString()) + "}";
    }
  }
}
