/*
 * Wraps a MarshalByRefObject in a remoting proxy that runs process-wide hooks around each call
 * made through it. The proxy is created only when the interception marker sits in the call
 * context. SetInterceptionMarker and ClearInterceptionMarker toggle that slot, and
 * GetProxyIfNeeded reads it, returning either the bare target or a transparent proxy. Each call
 * through the proxy reaches Invoke. Invoke lifts the marker for the duration, calls Clear(null) on
 * the target and on IClearable arguments, and fires the static BeforeCall hooks. It then runs the
 * call on the target, fires AfterCall, clears the in arguments, return value and out arguments,
 * and finally restores the marker.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

using Draverix.SystemFrameworks.Threading;

namespace Draverix.Common.Data
{
    /// <summary>
    /// Clasa InterceptorProxy intercepteaza mesajele interschimbate 
    /// de obiectul "target" si doar in eventurilor registrate
    /// Exista un marker care determina proxy-ul daca sa faca interceptarea
    /// </summary>
    public class InterceptionProxy : System.Runtime.Remoting.Proxies.RealProxy, System.Runtime.Remoting.IRemotingTypeInfo
    {
        /// <summary>
        /// Key of the call-context slot; only whether the slot holds a value matters, not the value
        /// itself.
        /// </summary>
        private const string NeedInterceptionMarker = "NeedInterceptionMarker";

        /// <summary>
        /// Static, so handlers added once fire for every proxy instance, not per proxy.
        /// </summary>
        private static BeforeProxyInterceptor beforeCall;
        private static AfterProxyInterceptor afterCall;
        private MarshalByRefObject target;

        public static event BeforeProxyInterceptor BeforeCall 
        {
            // Synchronized on a static accessor locks on the type, so concurrent subscribe and
            // unsubscribe calls are serialized.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { beforeCall += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { beforeCall -= value; }
        }
        public static event AfterProxyInterceptor AfterCall 
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { afterCall += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { afterCall -= value; }
        }

        /// <summary>
        /// Seteaza markerul ce determina InterceptorProxy-ul sa intercepteze
        /// </summary>
        public static void SetInterceptionMarker()
        {
            Debug.WriteLine("InterceptionProxy.SetInterceptionMarker");
            CallContext.SetData(NeedInterceptionMarker, "X");
        }

        /// <summary>
        ///  Reseteaza markerul ce determina InterceptorProxy-ul sa intercepteze
        /// </summary>
        public static void ClearInterceptionMarker()
        {
            Debug.WriteLine("InterceptionProxy.ClearInterceptionMarker");
            // After the slot is freed, GetData returns null, so GetProxyIfNeeded goes back to
            // handing out bare targets.
            CallContext.FreeNamedDataSlot(NeedInterceptionMarker);                        
        }

        /// <summary>
        /// returneaza un proxy, daca trebuie sa se faca interceptarea, la apelul
        /// metodei, sau returneaza obiectul "target"
        /// </summary>
        /// <param name="target"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object GetProxyIfNeeded( MarshalByRefObject target, Type type)
        {
            // The marker is checked only when the proxy is made; Invoke fires the hooks
            // regardless, so a proxy created while the marker was set keeps intercepting after it
            // is cleared.
            if (CallContext.GetData(NeedInterceptionMarker) == null)
                return target;
            else
                return (new InterceptionProxy(target, type)).GetTransparentProxy();            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target"></param>
        /// <param name="type"></param>
        public InterceptionProxy(MarshalByRefObject target, Type type)
            : base(type)
        {
            // Rejects a target that the proxied type cannot hold, because Invoke and CanCastTo run
            // every call against this target.
            if (!type.IsAssignableFrom(target.GetType()))
                throw new ArgumentException("The object is not of the given type.");
            this.target = target;
        }

        /// <summary>
        /// Metoda ce intercepteaza mesajele
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage methodCall = (IMethodCallMessage)message;

            Debug.WriteLine(String.Format("INVOKE ({0}): {1} - {2}", this.GetHashCode(), target.GetType(), methodCall.MethodBase));            

            object marker = CallContext.GetData(NeedInterceptionMarker);

            // While the call runs, the slot reads null on this thread, so GetProxyIfNeeded calls
            // made inside the target return unwrapped objects and nested calls are not
            // intercepted.
            if (marker != null)
                CallContext.SetData(NeedInterceptionMarker, null);
            
            // Clearing happens before the before-hook, so handlers see the target and arguments
            // already cleared.
            ClearTargetAndInArgs(methodCall);

            IMethodReturnMessage methodReturn = null;
            try
            {
                OnBeforeCall(methodCall);                            
                // A failure inside the target is expected back in methodReturn.Exception rather
                // than thrown here, which is why ClearReturnValueAndOutArgs tests it.
                methodReturn = RemotingServices.ExecuteMessage(target, methodCall);
                OnAfterCall(methodCall, methodReturn);

                // In arguments are cleared both before and after the call.
                ClearInArgs(methodCall);
                ClearReturnValueAndOutArgs(methodReturn);
            }
            finally
            {
                // Restoring sits in finally, so the marker comes back for the caller even when a
                // hook or clearing throws.
                if (marker != null)
                    CallContext.SetData(NeedInterceptionMarker, marker);

                // Runs even when a hook or a clear throws; in that case methodReturn is still
                // null.
                ThreadLocalContextStorage.CheckThreadContext(methodCall, methodReturn);
            }

            return methodReturn;
        }

        protected virtual void OnBeforeCall(IMethodCallMessage methodCall)
        {
            if (beforeCall != null)
            {
                // The target must implement IEntity and its GetData must return an Entity, or
                // these casts throw; this applies only while a BeforeCall handler is subscribed.
                IEntity entity = (IEntity)target;
                beforeCall(target, new BeforeInterceptorEventArgs(methodCall, target.GetType(), (Entity)entity.GetData()));
            }
        }

        protected virtual void OnAfterCall(IMethodCallMessage methodCall, IMethodReturnMessage methodReturn)
        {
            if (afterCall != null)
                afterCall(target, new AfterInterceptorEventArgs(methodCall, methodReturn, target.GetType()));
        }

        protected void ClearTargetAndInArgs(IMethodCallMessage methodCall)
        {
            // Targets that do not implement IClearable are left untouched.
            IClearable clearableTarget = target as IClearable;
            if (clearableTarget != null)
                clearableTarget.Clear(null);
            ClearInArgs(methodCall);
        }

        protected void ClearInArgs(IMethodCallMessage methodCall)
        {
            IClearable clearableArg;
            foreach (object o in methodCall.InArgs)
            {
                clearableArg = o as IClearable;
                if (clearableArg != null)
                    clearableArg.Clear(null);
            }
        }

        protected void ClearReturnValueAndOutArgs(IMethodReturnMessage methodReturn)
        {
            // Skipped when the call ended in an exception.
            if (methodReturn.Exception != null)
                return;
            IClearable clearableReturnValue = methodReturn.ReturnValue as IClearable;
            if (clearableReturnValue != null)
                clearableReturnValue.Clear(null);
            IClearable clearableOutParam;
            foreach (object o in methodReturn.OutArgs)
            {
                clearableOutParam = o as IClearable;
                if (clearableOutParam != null)
                    clearableOutParam.Clear(null);
            }
        }

        
        #region IRemotingTypeInfo Members

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        bool IRemotingTypeInfo.CanCastTo(Type castType, object o)
        {
            // Allows a cast to any type the actual target satisfies, not only the type given to
            // the constructor.
            return castType.IsAssignableFrom(target.GetType());
        }

        string IRemotingTypeInfo.TypeName
        {
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
            get
            {
                // Reports the type passed to the constructor.
                return this.GetProxiedType().ToString();
            }
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
            set { throw new NotSupportedException(); }
        }
        #endregion

    }
    /// <summary>
    /// Data handed to BeforeCall handlers: the call, the target's runtime type, and the Entity that
    /// the target's GetData returned.
    /// </summary>
    public class BeforeInterceptorEventArgs : EventArgs
    {
        public readonly IMethodCallMessage MethodCallMessage;
        public readonly Type ServerType;
        public readonly Entity Entity;
        public BeforeInterceptorEventArgs(IMethodCallMessage methodCallMessage, Type serverType, Entity entity)
        {
            this.MethodCallMessage = methodCallMessage;
            this.ServerType = serverType;
            this.Entity = entity;
        }
    }

    /// <summary>
    /// Data handed to AfterCall handlers; MethodReturnMessage may carry an Exception when the call
    /// failed.
    /// </summary>
    public class AfterInterceptorEventArgs : EventArgs
    {
        public readonly IMethodCallMessage MethodCallMessage;
        public readonly IMethodReturnMessage MethodReturnMessage;
        public readonly Type ServerType;
        public AfterInterceptorEventArgs(IMethodCallMessage methodCallMessage, IMethodReturnMessage methodReturnMessage, Type serverType)
        {
            this.MethodCallMessage = methodCallMessage;
            this.MethodReturnMessage = methodReturnMessage;
            this.ServerType = serverType;
        }
    }
}
