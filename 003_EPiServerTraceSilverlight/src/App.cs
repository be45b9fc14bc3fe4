/*
 * Shows visitor activity. At startup it opens a trace service channel and a duplex channel whose
 * callbacks it receives itself. It then loads the current statistics, then the current visitors,
 * and only after that connects to the duplex service. Messages from both sources go through one
 * queue and are applied in arrival order, each after its node is cached; each one creates or looks
 * up a visitor and counts a hit. A one-second timer clears inactive visitors and rolls the
 * statistics forward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;
using EPiServer.Trace.Models;
using EPiServer.Trace.Silverlight.Models;
using EPiServer.Trace.Silverlight.TraceService;
using EPiServer.Trace.Silverlight.VisitorService;

namespace EPiServer.Trace.Silverlight
{
    /// <summary>
    /// The trace app's start.
    /// </summary>
    public class App : Application, DuplexServiceCallback
    {
        /// <summary>
        /// Minutes without activity after which a visitor is removed from the history.
        /// </summary>
        public static double RemoveFromHistoryAfter = 20;

        private readonly NodeCache nodeCache = new NodeCache();
        /// <summary>
        /// Messages not yet applied; its head may be waiting for a node request to return.
        /// </summary>
        private readonly Queue<VisitorMessageData> pending = new Queue<VisitorMessageData>();
        private VisitorCache visitorCache;
        private StatisticsCalculator statistics;
        private ITraceService traceService;
        private DuplexService duplexService;
        private DispatcherTimer timer;

        public App()
        {
            Startup += Application_Startup;
        }

        // Started with the trace service's address, then the duplex service's. Replies and callbacks
        // are handled on the UI thread, one at a time.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            traceService = new ChannelFactory<ITraceService>(new BasicHttpBinding(), e.Args[0]).CreateChannel();
            duplexService = new DuplexChannelFactory<DuplexService>(this, new NetTcpBinding(SecurityMode.None), e.Args[1]).CreateChannel();
            visitorCache = new VisitorCache(nodeCache);
            // statistics is assigned inside the first reply, and messages are first received after
            // it is assigned in that chain.
            visitorCache.VisitorCreated += visitor => statistics.IncrementClients();

            traceService.BeginGetCurrentStatistics(r => OnUI(() =>
            {
                statistics = new StatisticsCalculator(traceService.EndGetCurrentStatistics(r));
                timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                timer.Tick += (s, a) =>
                {
                    visitorCache.ClearInactiveVisitors();
                    // Each tick replaces the calculator with the one that
                    // GetCurrentStatisticsCalculator returns.
                    statistics = statistics.GetCurrentStatisticsCalculator();
                };
                timer.Start();

                traceService.BeginGetCurrentVisitors(r2 => OnUI(() =>
                {
                    Receive(traceService.EndGetCurrentVisitors(r2));
                    // Connecting only after the current visitors are queued keeps the pushed
                    // messages behind them.
                    duplexService.BeginSendToService(new ConnectMessage(), r3 => duplexService.EndSendToService(r3), null);
                }), null);
            }), null);
        }

        void DuplexServiceCallback.SendToClient(ObservableCollection<DuplexMessage> messages)
        {
            OnUI(() => Receive(messages.OfType<VisitorMessageData>()));
        }

        private void OnUI(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        // Messages are taken in order; one whose node the cache lacks waits for the trace service's node.
        private void Receive(IEnumerable<VisitorMessageData> messages)
        {
            // Processing starts only when the queue was empty. Otherwise a node request is in
            // flight, and its reply continues the queue, so the order holds: if A waits for its
            // node, later batches queue behind it.
            var idle = pending.Count == 0;
            foreach (var message in messages)
                pending.Enqueue(message);
            if (idle)
                ReceivePending();
        }

        private void ReceivePending()
        {
            while (pending.Count > 0)
            {
                var message = pending.Peek();
                // A missing node stops the loop. The reply caches the node if one came back,
                // applies the message either way, and resumes with the next one.
                if (nodeCache.Get(message.CurrentNodeId) == null)
                {
                    traceService.BeginGetNode(message.CurrentNodeId, r => OnUI(() =>
                    {
                        var node = traceService.EndGetNode(r);
                        if (node != null)
                            nodeCache.Set(node);
                        Visit(pending.Dequeue());
                        ReceivePending();
                    }), null);
                    return;
                }
                Visit(pending.Dequeue());
            }
        }

        private void Visit(VisitorMessageData message)
        {
            // Each applied message counts one hit; a new visitor also counts a client through
            // VisitorCreated.
            visitorCache.GetOrCreate(message);
            statistics.IncrementHits();
        }
    }
}
