/*
 * Holds what is known about one remote call, including the alerts attached to its operation.
 */
using System;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.InterProj.Common.Data.Queries.Row;

namespace Draverix.BusinessRules
{
    public sealed class CallDetails
    {
        public Type ServerType;
        public string InterfaceName;
        public string MethodName;
        public MyDbContext Context;
        public FullAlertaRow[] Alerts;
        public Entity Entity;
        public int EntityId;

        public bool HasTransactionalAlerts()
        {
            // Only the first alert is read, because Alerter.LoadAlerts gives every alert of one
            // operation the same Transactional flag.
            return Alerts != null && Alerts[0].Transactional;
        }
    }
}
