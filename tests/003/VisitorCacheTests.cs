/*
 * Checks VisitorCache against a NodeCache holding two nodes: a visitor message either creates a
 * numbered visitor, announced through VisitorCreated, or moves the one already known. xUnit builds
 * a new instance of the class for each test, so every test starts with an empty cache and an empty
 * list of announced visitors.
 */
using System;
using System.Collections.Generic;
using EPiServer.Trace.Models;
using EPiServer.Trace.Silverlight.Models;
using Xunit;

namespace Tests.P003
{
    public class VisitorCacheTests
    {
        private readonly NodeCache nodes = new NodeCache();
        private readonly VisitorCache cache;
        private readonly List<Visitor> created = new List<Visitor>();

        public VisitorCacheTests()
        {
            nodes.Set(new Node { Id = "home" });
            nodes.Set(new Node { Id = "news" });
            cache = new VisitorCache(nodes);
            cache.VisitorCreated += v => created.Add(v);
        }

        /// <summary>
        /// Every message carries the same referrer and address, so only the ids tell visitors and
        /// nodes apart.
        /// </summary>
        private static VisitorMessageData Hit(string visitorId, string nodeId)
        {
            return new VisitorMessageData { VisitorId = visitorId, CurrentNodeId = nodeId, Referrer = "http://ref/", VisitorHostAddress = "10.0.0.7" };
        }

        [Fact]
        public void GetOrCreate_NewVisitorGetsTheNextNumberAndIsAnnouncedOnce()
        {
            var first = cache.GetOrCreate(Hit("a", "home"));
            var second = cache.GetOrCreate(Hit("b", "news"));
            // This second message for "a" finds the visitor already made, so created must hold
            // just the first two visitors.
            cache.GetOrCreate(Hit("a", "news"));

            Assert.Equal(new[] { first, second }, created);
            Assert.Equal(2, second.Number);
            Assert.Equal("Visitor 2", second.Name);
            Assert.Equal("10.0.0.7", second.IP);
            Assert.Equal("http://ref/", second.Referrer);
            Assert.Same(second, cache.Get("b"));
        }

        [Fact]
        public void GetOrCreate_NumbersWrapAfter999()
        {
            for (var i = 1; i <= 999; i++)
            {
                cache.GetOrCreate(Hit("v" + i, "home"));
            }
            // The 1000th distinct visitor gets number 1 again, while visitor 999 keeps 999.
            var next = cache.GetOrCreate(Hit("v1000", "home"));

            Assert.Equal(999, cache.Get("v999").Number);
            Assert.Equal(1, next.Number);
            Assert.Equal("Visitor 1", next.Name);
        }

        [Fact]
        public void GetOrCreate_KnownVisitorMovesToTheNewNodeAndIsActiveAgain()
        {
            var visitor = cache.GetOrCreate(Hit("a", "home"));
            // Pushed an hour back so that a value within a minute of now can only come from the
            // second message.
            visitor.LastActivity = DateTime.Now.AddHours(-1);

            var again = cache.GetOrCreate(Hit("a", "news"));

            Assert.Same(visitor, again);
            Assert.Equal("news", again.CurrentNode.Id);
            Assert.True(again.LastActivity > DateTime.Now.AddMinutes(-1));
            Assert.Equal(1, again.Number);
        }

        [Fact]
        public void Get_UnknownIdIsNull()
        {
            Assert.Null(cache.Get("nobody"));
        }
    }
}
