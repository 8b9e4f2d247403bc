/*
 * Runs SQL Server merge replication for the branch through MergeSynchronizationAgent, with
 * publisher, publication and subscriber names read from the branch's configured parameters. Every
 * call builds a fresh agent from those parameters, so parameter changes apply on the next call.
 * InvokeReplicationSyncAgent runs a sync, and GetLastMergeSessionStatus only reads the summary of
 * the last session.
 */
using Microsoft.SqlServer.Replication;
using MileLio.Common.BL;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public class ReplicationMgr : BLManager
    {
        public ReplicationMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        internal void InvokeReplicationSyncAgent(StatusEventHandler statusHandler, bool outputVerboseLevelComplete)
        {
            MergeSynchronizationAgent agent = CreateAgent();
            // Level 2 is used when complete output is requested, otherwise 0.
            agent.OutputVerboseLevel = outputVerboseLevelComplete ? 2 : 0;
            // The handler is attached only to this agent instance, which is dropped after the
            // sync.
            if (statusHandler != null)
                agent.Status += statusHandler;
            // Synchronize blocks until the merge session ends, and errors surface as exceptions to
            // the caller.
            agent.Synchronize();
        }

        internal MergeSessionSummary GetLastMergeSessionStatus()
        {
            // A new agent with the same subscription settings is built just to read the last
            // session summary.
            return CreateAgent().LastSessionSummary;
        }

        // La suscripcion de la sucursal: publicador y publicacion de la empresa, suscriptor de la sucursal
        private MergeSynchronizationAgent CreateAgent()
        {
            return new MergeSynchronizationAgent
            {
                Publisher = GetNombre(ParametrosCodes.REPLICACION_PUBLICADOR),
                PublisherDatabase = GetNombre(ParametrosCodes.REPLICACION_BD_PUBLICADOR),
                Publication = GetNombre(ParametrosCodes.REPLICACION_PUBLICACION),
                Subscriber = GetNombre(ParametrosCodes.REPLICACION_SUSCRIPTOR),
                SubscriberDatabase = GetNombre(ParametrosCodes.REPLICACION_BD_SUSCRIPTOR)
            };
        }

        private string GetNombre(string codigoParametro)
        {
            // Each name is read as a string from the parameter configured for this branch, through
            // a new ConfiguracionCommonMgr.
            return new ConfiguracionCommonMgr(Context, CallerUser, Empresa, Sucursal).GetValorParametroConfigurado(Sucursal, codigoParametro, false).GetString();
        }
    }
}
