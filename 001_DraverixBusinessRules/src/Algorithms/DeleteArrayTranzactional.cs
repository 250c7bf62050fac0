using System.Collections;
using Draverix.BusinessRules.Entities;

namespace Draverix.BusinessRules.Algorithms
{
  /// <summary>
  /// Algorithm that deletes a list of business entities.
  /// </summary>
  public class DeleteArrayTranzactional : BaseAlgorithm
  {
    protected ArrayList listEntities;

    public DeleteArrayTranzactional(ArrayList listEntities)
    {
      this.listEntities = listEntities;
    }

    protected override void OnStart()
    {
      // Each entity commits on its own, so a failure partway leaves the earlier deletes in place
      // unless an outer transaction encloses this call.
      foreach (BaseEntity entity in listEntities)
        entity.Delete();
    }

  }
}
