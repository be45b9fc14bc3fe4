/*
 * A composite part that owns input and output points, subparts and the connections wiring them.
 * Values crossing into a subpart are held on their connection while a single dispatcher callback
 * is scheduled. That callback, EnsureConsistency, runs subparts in dependency order until no
 * connection into any subpart holds a pending value. Failures in a subpart are wrapped with
 * context and either shown in an overlay or rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Parts
{
    public class PartBase : DependencyObject, IPart
    {
        /// <summary>
        /// Both collections are created lazily by their properties. GetInputPoint and
        /// GetOutputPoint return null until then.
        /// </summary>
        protected Collection<ConnectionPoint> inputPoints;
        protected Collection<ConnectionPoint> outputPoints;
        private Collection<IPart> subparts;
        private Collection<Connection> connections;
        private Collection<Connection> inputConnections;
        /// <summary>
        /// Combines many value arrivals into one dispatcher callback until that callback starts.
        /// </summary>
        private bool computationScheduled;
        bool[] removedConnections;
        /// <summary>
        /// computingOrder[i] is the dependency level of subpart i. ComputingIndex lists subpart
        /// indices sorted by level. removedConnections marks connections excluded from the
        /// analysis. hasLoop records that a cycle was detected.
        /// </summary>
        int[] computingOrder;
        int[] ComputingIndex;
        bool hasLoop;
        /// <summary>
        /// The current error overlay, which each ShowErrorView call replaces.
        /// </summary>
        private ScrollViewer errorView;

        public PartBase()
        {
            // Defaults to this instance. A host can assign itself so that ownership checks and the
            // error overlay refer to it.
            ActingPart = this;
            Id = "";
        }

        public string Id { get; set; }

        public IPart ActingPart { get; set; }

        /// <summary>
        /// If set to true, the part displays formatted exceptions in a dedicated view.
        /// </summary>
        public bool ReportsErrors { get; set; }

        /// <summary>
        /// Gets the input points.
        /// </summary>
        /// <value>The input points.</value>
        public Collection<ConnectionPoint> InputPoints
        {
            get
            {
                if (inputPoints == null)
                    inputPoints = new Collection<ConnectionPoint>();
                return inputPoints;
            }
        }

        /// <summary>
        /// Also stamps the found point's Owner with ActingPart, so Connect and Connection.SetValue
        /// recognise it as belonging to this part. The first point with a matching Id wins.
        /// </summary>
        public ConnectionPoint GetInputPoint(string pointName)
        {
            if (inputPoints == null)
                return null;

            foreach (ConnectionPoint p in inputPoints)
                if (p.Id == pointName)
                {
                    p.Owner = ActingPart;
                    return p;
                }

            return null;
        }

        /// <summary>
        /// Gets the output points.
        /// </summary>
        /// <value>The output points.</value>
        public Collection<ConnectionPoint> OutputPoints
        {
            get
            {
                if (outputPoints == null)
                    outputPoints = new Collection<ConnectionPoint>();
                return outputPoints;
            }
        }

        /// <summary>
        /// Unlike GetInputPoint, this leaves the point's Owner as it is.
        /// </summary>
        public ConnectionPoint GetOutputPoint(string pointName)
        {
            if (outputPoints == null)
                return null;

            foreach (ConnectionPoint p in outputPoints)
                if (p.Id == pointName)
                    return p;

            return null;
        }

        public Collection<IPart> Subparts
        {
            get
            {
                if (subparts == null)
                    subparts = new Collection<IPart>();
                return subparts;
            }
        }

        public IPart GetSubpart(string subpartId)
        {
            if (subparts == null || subparts.Count == 0)
                return null;

            foreach (IPart p in Subparts)
                if (p.Id == subpartId)
                    return p;

            return null;
        }

        public Collection<Connection> Connections
        {
            get
            {
                if (connections == null)
                    connections = new Collection<Connection>();
                return connections;
            }
        }

        public Collection<Connection> InputConnections()
        {
            if (inputConnections == null)
                inputConnections = new Collection<Connection>();
            return inputConnections;
        }

        /// <summary>
        /// Both flags are true when the point is usable. A source must be an input of this part or
        /// an output of a subpart; a destination must be an output of this part or an input of a
        /// subpart. Example: a subpart output to another subpart's input passes both checks. The
        /// new connection takes the destination's input slot and can throw there.
        /// </summary>
        public Connection Connect(ConnectionPoint source, ConnectionPoint destination)
        {
            bool sourceInvalid = (source.Kind == ConnectionPointKind.Input && source.Owner == ActingPart)
                || (source.Kind == ConnectionPointKind.Output && Subparts.Contains(source.Owner));
            if (!sourceInvalid)
                throw new Exception("Cannot connect '" + source
                    + "' to '" + destination + "': invalid source connection point.");
            bool destinationIsInvalid = (destination.Kind == ConnectionPointKind.Output && destination.Owner == ActingPart)
                    || (destination.Kind == ConnectionPointKind.Input && Subparts.Contains(destination.Owner));
            if (!destinationIsInvalid)
                throw new Exception("Cannot connect '" + source
                    + "' to '" + destination + "': invalid destination connection point.");

            Connection connection = new Connection(source, destination, this);
            Connections.Add(connection);
            return connection;
        }

        /// <summary>
        /// Called from Connection.SetValue for values headed into a subpart. A destination with no
        /// owner receives its value at once.
        /// </summary>
        public void NotifyValuePassingThroughConnection(Connection connection)
        {
            IPart destinationOwner = connection.Destination.Owner;

            if (destinationOwner != null)
            {
                ScheduleComputation(connection);
            }
            else
                connection.PassValueToDestination();
        }

        /// <summary>
        /// Only the first arrival schedules a pass. Later arrivals just leave their connections
        /// pending, and the scheduled pass picks them up.
        /// </summary>
        private void ScheduleComputation(Connection connection)
        {
            if (!computationScheduled)
            {
                computationScheduled = true;
                // Schedule a new run
                Dispatcher.BeginInvoke((Action)(() => EnsureConsistency()));
            }
        }

        public void EnsureConsistency()
        {
            // Cleared first, so values produced while this pass runs can schedule a further pass.
            computationScheduled = false;

            GetComputingOrder();

            bool check = true;
            // Scans subparts in level order and runs any subpart with a pending input, repeating
            // until a full scan runs nothing. Example: with A feeding B, running A leaves B's
            // input pending, and B, later in the order, runs in the same scan.
            while (check)
            {
                check = false;
                for (int i = 0; i < Subparts.Count; i++)
                {
                    int index = ComputingIndex[i];
                    // Now check the incoming connections for the part.
                    bool isHoldingValue = false;
                    foreach (ConnectionPoint inputPoint in Subparts[index].InputPoints)
                        if (inputPoint.IputConnection != null && inputPoint.IputConnection.HoldingValue)
                        {
                            isHoldingValue = true;
                            break;
                        }
                    if (isHoldingValue)
                    {
                        check = true;
                        Run(Subparts[index]);
                    }
                }
            }
        }

        /// <summary>
        /// All pending inputs are delivered before the subpart recomputes, so it sees them
        /// together. An exception stops this run: it is shown when ReportsErrors is set, and
        /// otherwise rethrown, which also ends the current EnsureConsistency pass.
        /// </summary>
        private void Run(IPart part)
        {
            try
            {
                foreach (ConnectionPoint inputPoint in part.InputPoints)
                    if (inputPoint.IputConnection != null && inputPoint.IputConnection.HoldingValue)
                    {
                        inputPoint.IputConnection.PassValueToDestination();
                    }
                part.EnsureConsistency();
            }
            catch (Exception ex)
            {
                ExceptionWithContext e1 = new ExceptionWithContext("Exception thrown while running the consistency function", ex, null, "Part", this);
                if (ReportsErrors)
                {
                    ShowErrorView(e1);
                }
                else
                    throw e1;
            }
        }

        private void GetComputingOrder()
        {
            // The order is computed on the first call and kept until the number of subparts or
            // connections changes; until then later calls return at once.
            if (computingOrder != null && computingOrder.Length == Subparts.Count
                && removedConnections.Length == Connections.Count)
                return;

            // Reset the loop flag. 
            hasLoop = false;
            // First, analyze the dependencies within the part structure.
            int n = Subparts.Count;
            if (removedConnections == null || removedConnections.Length != Connections.Count
                || computingOrder == null || computingOrder.Length != n)
            {
                removedConnections = new bool[Connections.Count];
                computingOrder = new int[n];
                ComputingIndex = new int[n];
            }
            int m;
            // The corresponding part computing order.
            for (m = 0; m < n; m++)
                computingOrder[m] = 0;

            bool cont = true;
            int maxComputingOrder = 0;
            // Relaxation: each connection between two subparts raises the destination's level to
            // at least the source's level plus one, repeating until no level changes. Example:
            // with A→B and B→C, levels settle at A=0, B=1, C=2 whatever the order of the list.
            while (cont) // while there are dependencies. This is where the actual logic is.
            {
                cont = false;
                for (int i = 0; i < Connections.Count; i++) // for all connections.
                    if (!removedConnections[i])
                    {
                        ConnectionPoint cp1 = Connections[i].Source, cp2 = Connections[i].Destination;
                        // Connections missing an end or an owner, or touching this part's own
                        // points, do not order subparts and are excluded for good.
                        if (cp1 == null || cp2 == null || cp1.Owner == null || cp2.Owner == null || InputPoints.Contains(cp1) || OutputPoints.Contains(cp2))
                            removedConnections[i] = true; // the connections from the part input or to the output are always removed because we have to go through
                        // the internal ones.
                        else // Change the computing order if necessary.
                        {
                            IPart owner1 = cp1.Owner, owner2 = cp2.Owner;
                            int cp1OwnerOrder = computingOrder[IndexOf(owner1)];
                            int owner2Index = IndexOf(owner2);
                            int owner2Order = computingOrder[owner2Index];
                            if (owner2Order <= cp1OwnerOrder) // the following parts has to be computed later
                            {
                                owner2Order = cp1OwnerOrder + 1; // will go here at least one time before a loop occurs (for more than 2 connected parts
                                // because the max computing order can increase more than twice).
                                if (owner2Order > n) // loop
                                    hasLoop = true;
                                else
                                {
                                    computingOrder[owner2Index] = owner2Order;
                                    cont = true;
                                    maxComputingOrder = Math.Max(maxComputingOrder, owner2Order);
                                }
                            }
                        }
                    }
            }

            // Now build the computing index from the computing order.
            int l = 0; // the index in the computing index.
            // Buckets indices by level, k = 0, 1, ..., keeping subpart order within a level.
            // Example: levels [1, 0, 1] give ComputingIndex [1, 0, 2]. The loop ends because no
            // level exceeds the subpart count.
            int k = 0;
            while (l < n) // until all parts are assigned a computing index.
            {
                for (int i = 0; i < n; i++) // look for the parts with the current computing order.
                    if (computingOrder[i] == k) // found one, its computing index is l.
                    {
                        ComputingIndex[l] = i; // computing index is l, the part index is i.
                        l++;
                    }
                k++;
            }
        }

        /// <summary>
        /// Requires ActingPart to be a Grid, and rethrows otherwise. Any previous overlay is
        /// removed, then a half-transparent scroll view showing the exception is added over the
        /// grid's children.
        /// </summary>
        public void ShowErrorView(Exception ex)
        {
            Grid panel = ActingPart as Grid;
            if (panel == null)
                throw ex;
            if (errorView != null)
                panel.Children.Remove(errorView);
      
            errorView = new ScrollViewer() 
            { 
                Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)),
                Padding = new Thickness(5) 
            };
            errorView.Content = ObjectViewBuilder.View(ex);
          
            panel.Children.Add(errorView);
        }

        /// <summary>
        /// Writes input points with their values, the connections, the subparts (recursively for
        /// composite ones) and the output points to debug output.
        /// </summary>
        public void DumpStructure()
        {
            foreach (ConnectionPoint cp in InputPoints)
            {
                Debug.WriteLine(cp.ToString() + "; value=" + cp.Value);
            }
            foreach (Connection c in Connections)
            {
                Debug.WriteLine(c.ToString());
            }
            foreach (IPart p in Subparts)
            {
                if (p is PartBase)
                    (p as PartBase).DumpStructure();
                else
                    Debug.WriteLine(p.ToString());
            }
            foreach (ConnectionPoint cp in OutputPoints)
            {
                Debug.WriteLine(cp.ToString());
            }
        }

        /// <summary>
        /// Returns -1 for a part that is not a subpart.
        /// </summary>
        private int IndexOf(IPart part)
        {
            return Subparts.IndexOf(part);
        }

        public override string ToString()
        {            
            // Example: a part acting as itself with Id "Adder" gives "{PartBase of PartBase
            // (Id=Adder)}".
            string r = "{" + GetType().Name + (ActingPart != null ? (" of " + ActingPart.GetType().Name) : "");
            FrameworkElement fe = ActingPart as FrameworkElement;
            if (fe != null && !string.IsNullOrEmpty(fe.Name))
                r += " Name=" + fe.Name;
            if (!string.IsNullOrEmpty(Id))
                r += " (Id=" + Id + ")";
            r += "}";
            return r;
        }
    }
}
