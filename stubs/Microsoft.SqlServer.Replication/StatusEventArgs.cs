// Stand-in for SQL Server RMO merge replication (Microsoft.SqlServer.Replication): a status message of the merge agent.
using System;

namespace Microsoft.SqlServer.Replication
{
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(string message, int percentCompleted)
        {
            Message = message;
            PercentCompleted = percentCompleted;
        }
        public string Message { get; }
        public int PercentCompleted { get; }
    }
}
