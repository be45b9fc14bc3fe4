/*
 * Contract for a site tree surface: root and selected node shapes, a visitors view model, adding
 * and removing UI elements, and two boolean switches.
 */
using System.Windows;
using EPiServer.Trace.Silverlight.Models;

namespace EPiServer.Trace.Silverlight.Controls
{
    public interface ISiteTree
    {
        NodeShape Root { get; set; }
        VisitorsViewModel Visitors { get; }
        void Add(UIElement element);
        void Remove(UIElement element);
        NodeShape SelectedNode { get; set; }
        bool UseSavedLayout { get; set; }
        bool FilterVisitors { get; set; }
    }
}
