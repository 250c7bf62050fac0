/*
 * Keeps a per-call Hashtable of grid data keyed by QueryMetadata in the CallContext slot that
 * DataFromGridToDAL.Save also uses. Add and Remove read the table, change it and store it back.
 * Get prefers an object stored by Save over the table. The slot holds either that object or a
 * table, so GetCurrent starts a new empty table whenever it finds anything else.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Collections;

namespace Draverix.Common.Data
{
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
      // Hashtable.Add throws ArgumentException when this metadata already has an entry.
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
    /// Returns what DataFromGridToDAL.Save stored for the whole call, else the entry added for this
    /// metadata, else null.
    /// </summary>
    public static DataFromGridToDAL Get (QueryMetadata metadata)
    {
      DataFromGridToDAL saved = DataFromGridToDAL.Get ();
      if (saved != null || metadata == null)
      {
        return saved;
      }

      return GetCurrent () [metadata] as DataFromGridToDAL;
    }

    private static Hashtable GetCurrent ()
    {
      Object current = CallContext.GetData (Constants.CallContextVariableNameFromDataGridToDal);
      Hashtable context = current as Hashtable;
      if (context == null)
      {
        context = new Hashtable ();
      }

      return context;
    }

    private static void SetCurrent (Hashtable context)
    {
      CallContext.SetData (Constants.CallContextVariableNameFromDataGridToDal, context);
    }
  }
}
