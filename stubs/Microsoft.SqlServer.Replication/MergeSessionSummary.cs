// Stand-in for SQL Server RMO merge replication (Microsoft.SqlServer.Replication): the summary of a merge session.
using System;

namespace Microsoft.SqlServer.Replication
{
    public class MergeSessionSummary
    {
        public DateTime StartTime { get; set; }
        public int Duration { get; set; }
        public string Status { get; set; }
        public int Uploads { get; set; }
        public int Downloads { get; set; }
        public string LastMessage { get; set; }
    }
}
