using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace Draverix.Common.Data
{
    /// <summary>
    /// In asimilarea paternului Decorator, wrapperul face posibila transmiterea pe 
    /// call-context-ul logic a oricarui obiect serializabil
    /// Avantajul folosirii acestei clase este ca transmiterea pe call-context-ul logic
    /// se bazeaza pe serializare si pentru procesul local.
    /// Utilitatea acestei clase se doreste a fi o utilizare pentru aducerea in raza scopurilor
    /// a obiectelor de tip IClearable
    /// </summary>
    [Serializable]
    public class ObjectWrapper : ILogicalThreadAffinative
    {
        /// <summary>
        /// Single CallContext slot shared by every caller of Set, so nested uses overwrite each
        /// other's data.
        /// </summary>
        public const string CustomDataKey = "CustomData";

        public object Data;

        public ObjectWrapper()
        {
        }

        public ObjectWrapper(object data)
        {
            this.Data = data;
        }

        public static void Set(object data)
        {
            // A new wrapper each time: a thread or flow that inherited the call context shares the
            // wrapper it holds, so replacing its Data would change theirs as well.
            ObjectWrapper customData = new ObjectWrapper(data);
            CallContext.SetData(CustomDataKey, customData);
        }

        public static void Clear()
        {
            CallContext.FreeNamedDataSlot(CustomDataKey);
        }

        /// <summary>
        /// Returns null both when nothing was set and when null was set.
        /// </summary>
        public static object Get()
        {
            ObjectWrapper customData = CallContext.GetData(CustomDataKey) as ObjectWrapper;
            return (customData == null) ? null : customData.Data;
        }
    }
}
