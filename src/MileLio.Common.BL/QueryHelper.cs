/*
 * Owns a context and disposes it; setting it to null makes a second Dispose do nothing.
 */
using System;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class QueryHelper : IDisposable
    {
        public MileLioEntities Context { get; set; }
        public void Dispose()
        {
            if (Context != null)
                Context.Dispose();
            Context = null;
        }
    }
}
