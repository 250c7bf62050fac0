/*
 * Saves each listed entity in list order; BaseAlgorithm.Run commits after all saves return and
 * calls Rollback if any throws.
 */
using System.Collections;

using Draverix.BusinessRules.Entities;

namespace Draverix.BusinessRules.Algorithms
{
	public class SaveArrayTranzactional : BaseAlgorithm
	{
		protected ArrayList listEntities;

		public SaveArrayTranzactional(ArrayList listEntities)
		{
			this.listEntities = listEntities;
		}

		protected override void OnStart()
		{
            foreach (BaseEntity entity in this.listEntities)
            {
                entity.Save();
            }
		}
	}
}
