// Stand-in for SQL Server RMO merge replication (Microsoft.SqlServer.Replication): the agent's status callback.
namespace Microsoft.SqlServer.Replication
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
}
