// Stand-in for the SQL Server RMO merge agent (Microsoft.SqlServer.Replication) that merges a branch's subscription with the central server: no server here, so a session exchanges no changes; it reports its steps and keeps its summary per subscription.
using System;
using System.Collections.Generic;

namespace Microsoft.SqlServer.Replication
{
    public class MergeSynchronizationAgent
    {
        private static readonly Dictionary<string, MergeSessionSummary> sessions = new Dictionary<string, MergeSessionSummary>();
        public string Publisher { get; set; }
        public string PublisherDatabase { get; set; }
        public string Publication { get; set; }
        public string Subscriber { get; set; }
        public string SubscriberDatabase { get; set; }
        public int OutputVerboseLevel { get; set; }
        public event StatusEventHandler Status;
        private string Subscription => string.Join("|", Publisher, PublisherDatabase, Publication, Subscriber, SubscriberDatabase);
        public MergeSessionSummary LastSessionSummary
        {
            get
            {
                lock (sessions)
                    return sessions.TryGetValue(Subscription, out var s) ? s : null;
            }
        }
        public void Synchronize()
        {
            var start = DateTime.Now;
            var steps = new List<string> { "Conectando a " + Publisher, "Sincronización de " + Publication + " completa" };
            if (OutputVerboseLevel > 0)
                steps.InsertRange(1, new[] { "Subiendo cambios de " + SubscriberDatabase, "Bajando cambios de " + PublisherDatabase });
            for (int i = 0; i < steps.Count; i++)
                Status?.Invoke(this, new StatusEventArgs(steps[i], 100 * i / (steps.Count - 1)));
            var summary = new MergeSessionSummary { StartTime = start, Duration = (int)(DateTime.Now - start).TotalSeconds, Status = "Succeeded", LastMessage = steps[steps.Count - 1] };
            lock (sessions)
                sessions[Subscription] = summary;
        }
    }
}
