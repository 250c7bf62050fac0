using System;
using System.Runtime.Remoting.Messaging;
using System.Collections;

#pragma warning disable 1591

namespace Draverix.Common.Data
{
  /// <summary>
  /// Stores information for the underlying providers 
  /// regarding the grid entity from which those providers are called
  /// </summary>
  [Serializable]
  public class DataFromGridToDAL : ILogicalThreadAffinative
  {

    /// <summary>
    /// The filter
    /// </summary>
    public Filter Filter;

    /// <summary>
    /// Defaults: first page, 10 rows, sort by primary key descending until a SortField is given.
    /// </summary>
    public int CurrentPage = 0;

    public int PageSize = 10;

    public int TotalRecordsCount = 0;

    public string SortField = "";

    public string SortOrder = "ASC";


    public string SearchField = "";
    public string SearchString = "";


    public bool SortByPK = true;
    public string SortOrderByPK = "DESC";

    public DataFromGridToDAL()
    {
    }
    /// <summary>
    /// Method to set the information in the context
    /// </summary>
    public void Save()
    {
      System.Runtime.Remoting.Messaging.CallContext.SetData(Constants.CallContextVariableNameFromDataGridToDal, this);
    }
    /// <summary>
    /// Method to get the information from context
    /// </summary>
    public static DataFromGridToDAL Get()
    {
      return System.Runtime.Remoting.Messaging.CallContext.GetData(Constants.CallContextVariableNameFromDataGridToDal) as DataFromGridToDAL;
    }
    /// <summary>
    /// Method to destroy the context
    /// </summary>
    public static void Clear()
    {
      System.Runtime.Remoting.Messaging.CallContext.FreeNamedDataSlot(Constants.CallContextVariableNameFromDataGridToDal);

    }
    public static void SuspendGridToDalContext()
    {
      object context = System.Runtime.Remoting.Messaging.CallContext.GetData(Constants.CallContextVariableNameFromDataGridToDal);
      if (context == null)
      {
        return;
      }
      // The table is moved to a side slot so providers called in between see no grid context;
      // ResumeGridToDalContext puts it back.
      System.Runtime.Remoting.Messaging.CallContext.SetData(Constants.CallContextVariableNameFromDataGridToDalSuspend, context);
      System.Runtime.Remoting.Messaging.CallContext.FreeNamedDataSlot(Constants.CallContextVariableNameFromDataGridToDal);

    }
    public static void ResumeGridToDalContext()
    {
      // Without a prior suspend this does nothing, and any current context stays as it is.
      object context = System.Runtime.Remoting.Messaging.CallContext.GetData(Constants.CallContextVariableNameFromDataGridToDalSuspend);
      if (context == null)
      {
        return;
      }
      System.Runtime.Remoting.Messaging.CallContext.SetData(Constants.CallContextVariableNameFromDataGridToDal, context);
      System.Runtime.Remoting.Messaging.CallContext.FreeNamedDataSlot(Constants.CallContextVariableNameFromDataGridToDalSuspend);
    }



  }
}
#pragma warning restore 1591
