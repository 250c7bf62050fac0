using System;
using Draverix.BusinessRules.Entities;
using Draverix.Common.Data;
using Draverix.Exemplu.Common.Data;

namespace Draverix.Exemplu.BusinessRules.Entities
{
	/// <summary>
	/// The manager of Produs: EntityBR does the work, and the server publishes it as IProdusManager.
	/// </summary>
	public class ProdusBR : EntityBR, IProdusManager
	{
		public ProdusBR()
		{
		}

		public ProdusBR(int id) : base(id)
		{
		}

		public ProdusBR(Entity entity) : base(entity)
		{
		}

		protected override Type EntityType
		{
			get { return typeof(Produs); }
		}
	}
}
