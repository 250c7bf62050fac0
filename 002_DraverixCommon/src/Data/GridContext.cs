using System;
using System.Runtime.Remoting.Messaging;
using System.Collections;

namespace Draverix.Common.Data
{
  /// <summary>
  /// Per logical call: a metadata-to-grid-data table stored in CallContext under
  /// "Grid2DALCallContext".
  /// </summary>
  [Serializable]
  public class GridContext : ILogicalThreadAffinative
  {
    private GridContext()
    {

    }

    public static void Add (QueryMetadata metadata, DataFromGridToDAL data)
    {
      if (metadata == null)
      {
        return;
      }

      Hashtable current = GetCurrent ();
      // Hashtable.Add throws when the same metadata is added twice.
      current.Add (metadata, data);

      SetCurrent (current);
    }

    public static void Remove (QueryMetadata metadata)
    {
      if (metadata == null)
      {
        return;
      }

      Hashtable current = GetCurrent ();
      current.Remove (metadata);
      SetCurrent (current);
    }

    /// <summary>
    /// Ignores its argument and returns whichever entry enumerates first, or null when the table is
    /// empty.
    /// </summary>
    public static DataFromGridToDAL Get (QueryMetadata metadata)
    {
      Hashtable current = GetCurrent ();

      if (current.Count > 0)
      {
        IDictionaryEnumerator en = current.GetEnumerator ();

        if (en.MoveNext ())
        {
          return (DataFromGridToDAL) en.Value;
        }
        else
        {
          return null;
        }

      }
      else
      {
        return null;
      }
    }

    private static Hashtable GetCurrent ()
    {
      // The same slot may hold a DataFromGridToDAL stored by Save; the as-cast then yields a fresh
      // empty table.
      Object current = CallContext.GetData ("Grid2DALCallContext");
      Hashtable context = current as Hashtable;
      if (context == null)
      {
        context = new Hashtable ();
      }

      return context;
    }

    private static void SetCurrent (Hashtable context)
    {
      CallContext.SetData ("Grid2DALCallContext", context);
    }
  }
}
