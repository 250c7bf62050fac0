using System;
using System.Web.Services;
using Draverix.BusinessRules.Entities;
using Draverix.Common.Data;
using Draverix.Exemplu.Common.Data;

namespace Draverix.Exemplu.BusinessRules.Entities
{
	/// <summary>
	/// The manager of Produs: EntityBR does the work, and the server publishes it as IProdusManager.
	/// </summary>
	[WebService(Namespace = "http://draverix.test/exemplu/")]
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

		/// <summary>
		/// The name of the produs with this key, read through the entity framework; the web method
		/// that BRWebServiceHandlerFactory serves at Exemplu.Produs.asmx.
		/// </summary>
		[WebMethod]
		public string CitesteNume(int id)
		{
			this.EntityId = id;
			return ((Produs)this.Entity).Nume.ToString();
		}
	}
}
