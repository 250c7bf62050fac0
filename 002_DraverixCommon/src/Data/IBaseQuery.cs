using System;
using System.Xml.Serialization;
using System.Runtime.Remoting.Messaging;

namespace Draverix.Common.Data
{
    /// <summary>
    /// Base interface for a query.
    /// <para>Static queries should implement it.</para>
    /// </summary>
    public interface IBaseQuery
    {
        /// <summary>
        /// The query carries paging, ordering and filter state. GetById returns an untyped object
        /// that callers must cast.
        /// </summary>
        int StartRecord { get; set; }
        int NoRecords { get; set; }
        string OrderBy { get; set; }
        Filter Filter { get; set; }
        object GetById(Int32 id);
    }
}
