/*
 * Builds the wiring of a composite part. It walks the visual tree to collect child parts and
 * Connection elements, resolves each connection's textual From and To into connection points, and
 * adopts input connections that child parts declared on themselves. Endpoints are looked up in
 * order among the acting part's own points, its subparts by id or name, objects found by FindName,
 * and finally plain properties reached through proxy objects. Named objects that are not parts are
 * wrapped in a ProxyPart and added as subparts. An endpoint that cannot be resolved raises an
 * exception carrying the From and To text, which aborts the whole preparation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Parts
{
    static class PartControlUtils
    {
        /// <summary>
        /// The steps run in a fixed order. Subparts and connections must be collected before
        /// endpoints can be resolved. Destination owners can only be added once endpoints are
        /// known. Input connections of subparts can only be adopted after the subpart list is
        /// complete.
        /// </summary>
        public static void PrepareSubpartsAndConnections(this IPart part, IPart actingPart)
        {
            RegisterAllSubparts(part,actingPart);
            RegisterAllConnections(part,actingPart);
            ResolveConnectionsEndpoints(part,actingPart);
            AddConnectionDestinationParts(actingPart);
            AddInputConnectionsOfSubparts(actingPart);
        }

        public static void RegisterAllSubparts(this IPart part, IPart actingPart)
        {
            PopulateWithParts(part as DependencyObject, part, actingPart);
        }

        /// <summary>
        /// Recursive walk of the visual tree under parent. Found parts and connections always go to
        /// actingPart, whatever destPart was passed. A child that is itself a part is recorded but
        /// not walked into, so its own children stay with it. A Connection is claimed by setting
        /// its OwningPart, and any other element is searched recursively. The Contains checks keep
        /// repeated runs from adding duplicates.
        /// </summary>
        private static void PopulateWithParts(DependencyObject parent, IPart destPart, IPart actingPart)
        {
            if (parent == null) return;
            destPart = actingPart;

            // A DashboardPanel is looked through to its Content. A part found there is taken and
            // the walk stops; otherwise the walk goes on from the content instead of from the
            // panel's own visual children.
            DashboardPanel dp = (parent as DashboardPanel);
            if (dp != null)
            {
                parent = dp.Content as DependencyObject;
                if (parent == null) return;
                IPart part1 = (parent as IPart);
                if (part1 != null)
                {
                    if (!destPart.Subparts.Contains(part1))
                        destPart.Subparts.Add(part1);
                    return;
                }
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                IPart part = (child as IPart);
                if (part != null)
                {
                    if (!destPart.Subparts.Contains(part))
                        destPart.Subparts.Add(part);
                }
                else
                if (child is Connection)
                {
                    Connection connection = child as Connection;
                    connection.OwningPart = destPart;
                    if (!destPart.Connections.Contains(connection))
                        destPart.Connections.Add(connection);
                }
                else
                    PopulateWithParts(child, destPart, actingPart);
            }
        }

        public static void RegisterAllConnections(this IPart part, IPart actingPart)
        {
        }

        /// <summary>
        /// Only missing endpoints are resolved, so connections that already carry points are left
        /// as they are. IsDefaultConnection lets a single-name To also match the acting part's
        /// input points.
        /// </summary>
        public static void ResolveConnectionsEndpoints(this IPart part, IPart actingPart)
        {
            foreach (Connection connection in part.Connections)
            {
                if (connection.Destination == null)
                    ResolveDestinationPoint(part, connection, connection.IsDefaultConnection);
                if (connection.Source == null)
                    ResolveSourcePoint(part, connection);
                // When the destination belongs to some other part, that owner becomes a subpart
                // here so values can reach it. The add is skipped when part is a PartBase that
                // acts for itself.
                IPart destOwner = connection.Destination != null ? connection.Destination.Owner : null;
                if (destOwner != null && destOwner != part && destOwner != actingPart)
                {
                    if (!(part is PartBase) || (part as PartBase).ActingPart != part)
                        if (!part.Subparts.Contains(destOwner))
                            part.Subparts.Add(destOwner);
                }
            }
        }

        /// <summary>
        /// Adds the owner of each connection destination as a subpart. Destinations that are the
        /// acting part's own input or output points are excluded, since those expose the acting
        /// part itself rather than a separate part.
        /// </summary>
        public static void AddConnectionDestinationParts(this IPart ActingPart)
        {
            foreach (Connection connection in ActingPart.Connections)
            {
                if (connection.Destination != null && connection.Destination.Owner != null
                    && !ActingPart.InputPoints.Contains(connection.Destination)
                    && !ActingPart.OutputPoints.Contains(connection.Destination)
                    && !ActingPart.Subparts.Contains(connection.Destination.Owner))
                    ActingPart.Subparts.Add(connection.Destination.Owner);
            }
        }

        /// <summary>
        /// Adopts connections that subparts declared on their own inputs, such as an input value
        /// written as "*Name.Point". Each adopted connection gets the acting part as owner. When
        /// its destination is missing, it is resolved by the To name among the subpart's inputs.
        /// Its source is resolved in the acting part's scope, so From names refer to siblings or to
        /// the acting part's own points.
        /// </summary>
        public static void AddInputConnectionsOfSubparts(this IPart ActingPart)
        {
            foreach (IPart subpart in ActingPart.Subparts.ToList())
            {
                Collection<Connection> inputConnections = subpart.InputConnections();
                foreach (Connection ic in inputConnections)
                {
                    try
                    {
                        // The Contains check keeps a connection from being adopted twice when this
                        // runs again.
                        if (!ActingPart.Connections.Contains(ic))
                        {
                            ic.OwningPart = ActingPart;
                            if (ic.Destination == null)
                                ic.Destination = subpart.GetInputPoint(Safe(ic.To).Trim());
                            if (ic.Destination == null)
                                throw new Exception("Invalid 'To' part in the input connection 'From= " + ic.From + " To=" + ic.To + "'.");
                            ResolveSourcePoint(ActingPart, ic);
                            ActingPart.Connections.Add(ic);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves From into a source point. "=text" makes a constant source from the text after
        /// the equals sign. "Name" is an input point of the acting part, or else one of its
        /// properties read through a proxy. "Part.Point" is an output point of a subpart or named
        /// part, or a property of a named object. An empty From, or one with three dotted segments,
        /// ends in the exception below.
        /// </summary>
        internal static void ResolveSourcePoint(this IPart part, Connection ic)
        {
            if (ic.Source != null) return;
            
            string fromName = ic.From != null ? ic.From.Trim() : "";
            if (fromName.StartsWith("="))
            {
                ic.Source = ic.CreateSourcePointWithValue(fromName.Substring(1),part);
            }
            else
                if (!String.IsNullOrEmpty(fromName))
            {
                // The container is taken from the original part before part is replaced by its
                // acting part. Only a part that is itself a Panel can host the binding proxies
                // created below, so other parts skip the property fallback.
                Panel container = part.GetContainerPanel();
                part = part.GetActingPart();
                string[] fromId = fromName.Split('.');
                if (fromId.Length == 1)
                {
                    string connectionName = fromId[0].Trim();
                    ic.Source = part.GetInputPoint(connectionName); // exposure of an internal part
                    if (ic.Source == null && container != null)
                    {
                        PropertyToConnectionPointProxy p = new PropertyToConnectionPointProxy(part, connectionName);
                        ic.Source = p.ConnectionPoint;
                        container.Children.Add(p);
                    }
                }
                else
                {
                    if (fromId.Length == 2)
                    {
                        // For "Part.Point", the part is looked up first among subparts by id or
                        // name, then by FindName in the acting part's name scope.
                        IPart fromPart = part.GetSubpartByIdOrName(fromId[0].Trim());
                        if (fromPart == null && part is FrameworkElement)
                        {
                            object o = (part as FrameworkElement).FindName(fromId[0].Trim());
                            if (o != null)
                            {
                                // A named part, or a UserControl whose content is a part, gets the
                                // segment as its Id and is added as a subpart, so later lookups by
                                // id find it.
                                fromPart = FindControllingPart(o, part);
                                if (fromPart != null)
                                {
                                    fromPart.Id = fromId[0].Trim();
                                    part.Subparts.Add(fromPart);
                                }
                                else
                                {
                                    // Any other named object is wrapped in a ProxyPart.
                                    // SetTargetObject must come after the TargetObject setter,
                                    // because that setter looks the name up again with FindName on
                                    // the new proxy and overwrites the stored target.
                                    ProxyPart pp = new ProxyPart();
                                    pp.Id = fromId[0].Trim();
                                    pp.TargetObject = fromId[0].Trim();
                                    pp.SetTargetObject(o);
                                    part.Subparts.Add(pp);
                                    fromPart = pp;
                                }
                            }
                        }

                        if (fromPart != null)
                            ic.Source = fromPart.GetOutputPoint(fromId[1].Trim());      // internal part
                        // As a last resort, the name is looked up in the container's own name
                        // scope. A part found there supplies an output point; any other object
                        // supplies a property through a new proxy.
                        if (ic.Source == null && container != null)
                        {
                            object o = container.FindName(fromId[0].Trim()); // look for a part definition in XAML qualified by name
                            if (o != null)
                            {
                                fromPart = o as IPart;
                                if (fromPart != null)
                                    ic.Source = fromPart.GetOutputPoint(fromId[1].Trim());      // internal part
                                else
                                {
                                    PropertyToConnectionPointProxy p = new PropertyToConnectionPointProxy(o, fromId[1].Trim()); // external part
                                    ic.Source = p.ConnectionPoint;
                                    container.Children.Add(p);
                                }
                            }
                        }
                    }
                }
            }

            if (ic.Source == null)
                throw new Exception("Invalid 'From' part in the input connection 'From= " + Safe(ic.From) + " To=" + Safe(ic.To) + "'.");
        }

        /// <summary>
        /// Maps a named object to a part: the object itself when it is a part, or the content of a
        /// UserControl when that content is a part. Anything else, including null, yields null, so
        /// the caller wraps it in a ProxyPart.
        /// </summary>
        private static IPart FindControllingPart(object obj, IPart enclosingPart)
        {
            if (obj == null) return null;
            IPart part = obj as IPart;
            if (part != null) return part;
            
            UserControl uc = obj as UserControl;
            if (uc != null)
            {
                DependencyObject d = uc.Content as DependencyObject;
                if (d != null)
                {
                    part = d as IPart;
                    if ( part != null ) return part;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                    {
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves To into a destination point, mirroring ResolveSourcePoint. A single name
        /// selects an output point of the acting part, then (only when allowInputPoints is set) an
        /// input point, and finally a property of the acting part written through a proxy.
        /// "Part.Point" selects an input point of a subpart or named object, or else a property of
        /// the named object. Destination proxies are plain objects, not elements, so no container
        /// panel is needed.
        /// </summary>
        internal static void ResolveDestinationPoint(this IPart part, Connection ic, bool allowInputPoints)
        {
            if (ic.Destination != null) return;

            string connectionName = ic.To != null ? ic.To.Trim() : "";
            if (!String.IsNullOrEmpty(connectionName))
            {
                Panel container = part.GetContainerPanel();
                part = part.GetActingPart();
                string[] toId = connectionName.Split('.');
                if (toId.Length == 1)
                {
                    string connectionPointName = toId[0].Trim();
                    ic.Destination = part.GetOutputPoint(connectionPointName); // exposure of an internal part
                    if (ic.Destination == null)
                        if (allowInputPoints)
                            ic.Destination = part.GetInputPoint(connectionPointName); // exposure of an internal part
                    if (ic.Destination == null)
                    {
                        // The proxy constructor throws its own exception when the acting part has
                        // no property of that name, so the exception at the end is not reached on
                        // this path.
                        ConnectionPointToPropertyProxy p = new ConnectionPointToPropertyProxy(part, connectionPointName);
                        ic.Destination = p.ConnectionPoint;
                    }
                    if (ic.Destination != null && ic.Destination.Owner == null)
                        return;
                }
                else
                {
                    if (toId.Length == 2)
                    {
                        IPart toPart = part.GetSubpartByIdOrName(toId[0].Trim());
                        if (toPart == null && part is FrameworkElement)
                        {
                            object o = (part as FrameworkElement).FindName(toId[0].Trim());
                            toPart = FindControllingPart(o,part);
                            if (toPart != null)
                            {
                                toPart.Id = toId[0].Trim();
                                part.Subparts.Add(toPart);
                            }
                            
                            if (o != null && toPart == null)
                            {
                                ProxyPart pp = new ProxyPart();
                                pp.Id = toId[0].Trim();
                                pp.TargetObject = toId[0].Trim();
                                pp.SetTargetObject(o);
                                part.Subparts.Add(pp);
                                toPart = pp;
                            }
                        }
                                
                        if (toPart != null)
                        {
                            // The owner is set to the resolved part so that
                            // ResolveConnectionsEndpoints and AddConnectionDestinationParts can
                            // register it as a subpart.
                            ic.Destination = toPart.GetInputPoint(toId[1].Trim());      // internal part
                            if (ic.Destination != null)
                                ic.Destination.Owner = toPart;
                        }

                        if (ic.Destination == null)
                        {
                            FrameworkElement fe = part as FrameworkElement;
                            if (fe != null)
                            {
                                object o = fe.FindName(toId[0].Trim()); // look for a part definition in XAML qualified by name
                                if (o != null)
                                {
                                    ConnectionPointToPropertyProxy p = new ConnectionPointToPropertyProxy(o, toId[1].Trim()); // external part
                                    ic.Destination = p.ConnectionPoint;
                                    if (ic.Destination != null && ic.Destination.Owner == null)
                                        return;
                                }
                            }
                        }
                    }
                }
            }

            // The destination is still null here when To is empty, has more than two segments, or
            // names an object that cannot be found.
            if (ic.Destination == null)
                throw new Exception("Invalid 'To' part in the connection 'From= " + Safe(ic.From) + " To=" + Safe(ic.To) + "'.");
        }

        private static Panel GetContainerPanel(this IPart part)
        {
            return part as Panel;
        }

        /// <summary>
        /// A PartBase answers directly. Any other part is asked through a property named
        /// PartImplementation, read by reflection, and that object's ActingPart is used; a part
        /// without the property acts for itself. For a ProxyPart this yields the ProxyPart itself,
        /// since its implementation is built with it as acting part.
        /// </summary>
        private static IPart GetActingPart(this IPart part)
        {
            PartBase pb = part as PartBase;
            if (pb == null)
            {
                PropertyInfo pi = part.GetType().GetProperty("PartImplementation");
                if (pi == null) return part;
                return (pi.GetValue(part, null) as PartBase).ActingPart;
            }
            return pb.ActingPart;
        }

        /// <summary>
        /// Lookup order: GetSubpart by id, then subparts whose element Name matches (the last match
        /// wins, since the loop does not stop), then FindName in the acting part's scope. That last
        /// step gives null for a named object that is not a part.
        /// </summary>
        private static IPart GetSubpartByIdOrName(this IPart ActingPart, string idOrname)
        {
            IPart p = ActingPart.GetSubpart(idOrname);
            if (p == null) 
                foreach (IPart subpart in ActingPart.Subparts)
                {
                    FrameworkElement fe = subpart as FrameworkElement;
                    if (fe != null && fe.Name == idOrname)
                        p = subpart;
                }
            if (p == null && ActingPart is FrameworkElement) // look for a XAML-defined part qualified by name
                return (ActingPart as FrameworkElement).FindName(idOrname) as IPart;
            return p;
        }

        public static string Safe(string s)
        {
            return s != null ? s : "";
        }

        /// <summary>
        /// Builds a short description such as "{ProxyPart Id=chart1 Target=chart1}". It starts with
        /// the acting part's type name, then adds the Id, or the element Name when the Id is empty,
        /// then the target name for a ProxyPart.
        /// </summary>
        public static string AsString(this IPart part)
        {
            string s = "{" + part.GetActingPart().GetType().Name;
            if (!String.IsNullOrEmpty(part.Id))
                s += " Id=" + part.Id;
            else
                if (part is FrameworkElement)
                {
                    string frameworkElementName = (part as FrameworkElement).Name;
                    if (!String.IsNullOrEmpty(frameworkElementName)) s += " Name=" + frameworkElementName;
                }
            if (part is ProxyPart)
            {
                ProxyPart p = part as ProxyPart;
                if (!String.IsNullOrEmpty(p.TargetObject)) s += " Target=" + p.TargetObject;
            }
            return s+"}";
        }
    }
}
