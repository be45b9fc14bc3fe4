/*
 * Keeps visitors by id, creating one with a cycling display number the first time a message names
 * an unknown id, and raising VisitorCreated for it. Each message also refreshes the visitor's last
 * activity time and current node, which is taken from the shared node cache. ClearInactiveVisitors
 * drops visitors idle for longer than App.RemoveFromHistoryAfter minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Trace.Models;

namespace EPiServer.Trace.Silverlight.Models
{
    public class VisitorCache
    {
        private NodeCache nodeCache;
        public event Action<Visitor> VisitorCreated;
        private Dictionary<string, Visitor> visitors = new Dictionary<string, Visitor>();
        /// <summary>
        /// Next display number; it runs from 1 to 999 and then wraps, so display names can repeat.
        /// </summary>
        private int visitorNumber = 1;

        public VisitorCache(NodeCache nodeCache)
        {
            this.nodeCache = nodeCache;
        }

        public void Set(Visitor visitor)
        {
            visitors[visitor.Id] = visitor;
        }

        public Visitor Get(string visitorId)
        {
            Visitor visitor;
            if (!visitors.TryGetValue(visitorId, out visitor))
                return null;

            return visitor;
        }

        public Visitor GetOrCreate(VisitorMessageData message)
        {
            Visitor visitor;
            // Looked up first so that both new and known visitors get it as CurrentNode below.
            var node = nodeCache.Get(message.CurrentNodeId);

            if (!visitors.TryGetValue(message.VisitorId, out visitor))
            {
                visitor = new Visitor(message.VisitorId, "Visitor " + visitorNumber, node, DateTime.Now, visitorNumber, message.Referrer);
                visitor.IP = message.VisitorHostAddress;
                visitors[visitor.Id] = visitor;
                visitorNumber++;
                // Example: once visitor 999 is created, the counter reaches 1000 and resets to 1.
                if (visitorNumber >= 1000)
                {
                    visitorNumber = 1;
                }

                if (VisitorCreated != null)
                {
                    VisitorCreated(visitor);
                }
            }

            visitor.LastActivity = DateTime.Now;
            visitor.CurrentNode = node;

            return visitor;
        }

        public void ClearInactiveVisitors()
        {
            var deathTresholdTime = DateTime.Now.AddMinutes(-App.RemoveFromHistoryAfter);
            // Copied with ToList first, because removing from the dictionary while enumerating its
            // values would throw.
            var inactiveVisitors = visitors.Values.Where((v) => v.LastActivity < deathTresholdTime).ToList();
            foreach (var visitor in inactiveVisitors)
            {
                visitors.Remove(visitor.Id);
            }
        }
    }
}
