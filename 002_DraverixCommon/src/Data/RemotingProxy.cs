/*
 * Client-side proxy that wraps another object's RealProxy so that each call carries out-of-band
 * parameters in its LogicalCallContext. The parameters are either a bare entity id or a whole
 * Entity. Invoke stamps them on the message and forwards the message to the inner proxy.
 * SimpleOutOfBandParameters and EntityOutOfBandParameters are the two payloads; both are
 * serializable and ILogicalThreadAffinative, so they travel with the call.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;

namespace Draverix.Common.Data
{
    public class RemotingProxy : System.Runtime.Remoting.Proxies.RealProxy, System.Runtime.Remoting.IRemotingTypeInfo
    {
        public const string OutOfBandParameters = "OutOfBandParameters";

        System.Runtime.Remoting.Proxies.RealProxy target;
        IOutOfBandParameters parameters;

        public RemotingProxy(MarshalByRefObject target, Type type, IOutOfBandParameters parameters)
            : base(type)
        {
            // GetRealProxy yields the proxy behind a transparent proxy, so target is expected to
            // be one; Invoke forwards messages to it.
            this.target = RemotingServices.GetRealProxy(target);
            this.parameters = parameters;
        }

        public RemotingProxy(MarshalByRefObject target, Type type, int entityId)
            : this(target, type, new SimpleOutOfBandParameters(entityId))
        {
        }

        public RemotingProxy(MarshalByRefObject target, Type type, Entity entity)
            : this(target, type, new EntityOutOfBandParameters(entity))
        {
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage methodCall = (IMethodCallMessage)message;
            Debug.WriteLine(string.Format("-------CLIENT INVOKE OBJECT({0}): {1} {2} --------", this.GetHashCode(), methodCall.MethodName, methodCall.ArgCount > 0 ? methodCall.GetArgName(0) : string.Empty));

            // Set on the message's own LogicalCallContext rather than the thread's, so the
            // parameters ride with this message only.
            methodCall.LogicalCallContext.SetData(OutOfBandParameters, this.parameters);

            return target.Invoke(message);
        }

        #region IRemotingTypeInfo Members

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        bool IRemotingTypeInfo.CanCastTo(Type castType, object o)
        {
            // Cast checks are delegated to the inner proxy, which must implement IRemotingTypeInfo
            // or this cast throws.
            return ((IRemotingTypeInfo)target).CanCastTo(castType, o);
        }

        string IRemotingTypeInfo.TypeName
        {
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
            get
            {
                return this.GetProxiedType().ToString();
            }
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
            set { throw new NotSupportedException(); }
        }
        #endregion
    }

    [Serializable]
    public class SimpleOutOfBandParameters : IOutOfBandParameters, ILogicalThreadAffinative
    {
        int entityId;

        public SimpleOutOfBandParameters(int entityId)
        {
            this.entityId = entityId;
        }

        public int EntityId
        {
            get
            {
                return entityId;
            }
        }
    }

    [Serializable]
    public class EntityOutOfBandParameters : IEntityOutOfBandParameters, ILogicalThreadAffinative, ISerializable
    {
        /// <summary>
        /// The public constructor leaves this at 0; only the serialization constructor fills it,
        /// and EntityId reads it only when entity is null.
        /// </summary>
        int entityId;
        Entity entity;

        public EntityOutOfBandParameters(Entity entity)
        {
            this.entity = entity;
        }

        #region IEntityOutOfBandParameters Members

        public int EntityId
        {
            get
            {
                // Prefers the live entity's id and falls back to the stored one; for example, a
                // copy deserialized with a null entity still reports the id that was written.
                return (entity == null) ? entityId : entity.EntityId;
            }
        }

        public Entity Entity
        {
            get
            {
                return entity;
            }
        }

        #endregion

        #region ISerializable Members

        protected EntityOutOfBandParameters(SerializationInfo info, StreamingContext context)
        {
            this.entityId = info.GetInt32("entityId");
            // as leaves entity null when the stored value is not an Entity, rather than throwing.
            this.entity = info.GetValue("entity", typeof(Entity)) as Entity;
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the EntityId property, not the field, so the entity's current id is saved and
            // the copy keeps it even when entity comes back null.
            info.AddValue("entityId", this.EntityId);
            info.AddValue("entity", this.entity);
        }

        #endregion
    }
}
