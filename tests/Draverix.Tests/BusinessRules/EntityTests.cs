/*
 * Exercises ProdusBR through Entity.GetManager. It checks that grid pages are filtered, sorted and
 * paged, that a FunctionCustomData passed as customData switches GetData to a database function,
 * and that database errors come back as typed DAL exceptions. Salveaza inserts a product under
 * category 1 and is shared with ServerTests. Each test tags names with a GUID stamp, so the name
 * filter and the unique-name check see only its own rows.
 */
using System;
using NullableTypes;
using Draverix.Common.Data;
using Draverix.Common.Util;
using Draverix.Exemplu.Common.Data;
using Draverix.Exemplu.Common.Data.Metadata;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Xunit;

namespace Draverix.Tests.BusinessRules
{
	/// <summary>
	/// J4 and J5 through the example entity Produs and its manager ProdusBR: grid pages, the
	/// table-valued function, a stale version and the translated database errors.
	/// </summary>
	public class EntityTests
	{
		/// <summary>
		/// IdCategorie is always 1, so that category must exist. The product comes back saved, with
		/// its EntityId set.
		/// </summary>
		internal static Produs Salveaza(string nume, decimal pret, DateTime data)
		{
			Produs produs = new Produs();
			produs.Nume = new NullableString(nume);
			produs.Pret = new NullableDecimal(pret);
			produs.DataIntrare = new NullableDateTime(data);
			produs.IdCategorie = new NullableInt32(1);
			produs.Save();
			return produs;
		}

		[Fact]
		public void GridDataIsPagedSortedAndFiltered()
		{
			string stamp = "J4-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			DateTime ziua = new DateTime(2024, 5, 6);
			Salveaza(stamp + "-a", 30m, ziua);
			Salveaza(stamp + "-b", 10m, ziua);
			Salveaza(stamp + "-c", 20m, ziua);
			// Only d falls on the next day, so the date filter keeps a, b, c and e.
			Salveaza(stamp + "-d", 20m, ziua.AddDays(1));
			Salveaza(stamp + "-e", 5m, ziua);

			QueryMetadata metadata = TypeCache.GetMetadata(typeof(Produs));
			// The name filter on the stamp is merged with the date filter on ziua, and both apply
			// together.
			Filter filtru = new Filter(FilterCondition.Get(metadata.MemberDefinitions[ProdusMetadata.Nume], stamp))
				.Merge(new Filter[] { new Filter(FilterCondition.Get(metadata.MemberDefinitions[ProdusMetadata.DataIntrare], ziua.ToString("yyyy-MM-dd"))) });
			BrowseGridData grid = new BrowseGridData();
			grid.Filter = filtru;
			grid.PageSize = 2;
			grid.CurrentPage = 1;
			grid.OrderColumn = ProdusMetadata.Pret;
			grid.OrderType = "ASC";
			object customData = null;
			// The four matches sorted by Pret ascending are e 5, b 10, c 20 and a 30. With
			// PageSize 2, CurrentPage 1 is the second page, so it holds c and a. Pages count from
			// 0.
			GenericDataTable pagina = Entity.GetManager(typeof(Produs)).GetData(grid, ref customData);
			// AllRowsCount counts every filtered row, while Rows holds only the page.
			Assert.Equal(4, pagina.AllRowsCount);
			Assert.Equal(2, pagina.Rows.Count);
			Assert.Equal(stamp + "-c", pagina.Rows[0][ProdusMetadata.Nume]);
			Assert.Equal(stamp + "-a", pagina.Rows[1][ProdusMetadata.Nume]);

			// Adding a Pret filter of "10" leaves only b, and CurrentPage 0 is the first page.
			grid.Filter = filtru.Merge(new Filter(FilterCondition.Get(metadata.MemberDefinitions[ProdusMetadata.Pret], "10")));
			grid.CurrentPage = 0;
			pagina = Entity.GetManager(typeof(Produs)).GetData(grid, ref customData);
			Assert.Equal(1, pagina.AllRowsCount);
			Assert.Equal(stamp + "-b", pagina.Rows[0][ProdusMetadata.Nume]);

			// With a FunctionCustomData, GetData reads from the function named in its XML, with
			// nPret set to 1000000, instead of the plain grid query.
			customData = new FunctionCustomData("<function name=\"fn_ProdusPeste\"><parameter name=\"nPret\" value=\"1000000\" /></function>");
			// The product is saved before the call, so the function's result can include it.
			Produs scump = Salveaza(stamp + "-scump", 2000000m, ziua);
			GenericDataTable functie = Entity.GetManager(typeof(Produs)).GetData(new BrowseGridData(), ref customData);
			string gasit = null;
			foreach (System.Data.DataRow rand in functie.Rows)
			{
				// Every returned row must be above the parameter value, and the row with scump's
				// id must be among them.
				Assert.True((decimal)rand[ProdusMetadata.Pret] > 1000000m);
				if ((int)rand[ProdusMetadata.IdPK] == scump.EntityId)
				{
					gasit = (string)rand[ProdusMetadata.Nume];
				}
			}
			Assert.Equal(stamp + "-scump", gasit);

			// A text that holds no function element makes GetData throw ApplicationException.
			customData = new FunctionCustomData("fara element");
			Assert.Throws<ApplicationException>(delegate { Entity.GetManager(typeof(Produs)).GetData(new BrowseGridData(), ref customData); });
		}

		[Fact]
		public void DatabaseErrorsAndStaleVersionsAreTranslated()
		{
			string stamp = "J5-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Produs produs = Salveaza(stamp, 1m, DateTime.Today);
			// vechi is read before produs is updated, so it holds the older version. Its later
			// save matches no row and throws DALProviderRecordNotFound.
			Produs vechi = (Produs)Entity.Get(typeof(Produs), produs.EntityId);
			produs.Pret = new NullableDecimal(2m);
			produs.Save();
			vechi.Pret = new NullableDecimal(3m);
			Assert.Throws<DALProviderRecordNotFound>(delegate { vechi.Save(); });

			// Saving the same name again breaks a unique constraint, and the translated message is
			// kept.
			DALUniqueConstraintException duplicat = Assert.Throws<DALUniqueConstraintException>(delegate { Salveaza(stamp, 1m, DateTime.Today); });
			Assert.StartsWith("Violarea unei constrangeri", duplicat.Message);

			Produs faraNume = new Produs();
			faraNume.Nume = new NullableString(String.Empty);
			// An empty name is reported as DALNotNullAllowedException with the product's own
			// message.
			DALNotNullAllowedException nul = Assert.Throws<DALNotNullAllowedException>(delegate { faraNume.Save(); });
			Assert.Equal("Numele produsului este obligatoriu.", nul.Message);

			Produs faraCategorie = new Produs();
			faraCategorie.Nume = new NullableString(stamp + "-fk");
			// A category id that has no category row fails the foreign key on insert.
			faraCategorie.IdCategorie = new NullableInt32(987654);
			DALIntegrityConstraintException cheie = Assert.Throws<DALIntegrityConstraintException>(delegate { faraCategorie.Save(); });
			Assert.StartsWith("Operatie de 'INSERT' esuata.", cheie.Message);
		}
	}
}
