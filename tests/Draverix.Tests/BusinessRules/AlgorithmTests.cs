/*
 * Checks that SaveArrayTranzactional, DeleteArrayTranzactional and DeleteHelper.DeleteArray apply
 * to every entity in a list or to none. They use the BaseEntityTests category, whose flags make
 * the second entity fail after its insert or its delete. Each test first forces the failure and
 * checks that the first entity was not kept or not removed. It then clears the flag and checks
 * that the whole list succeeds.
 */
using System;
using System.Collections;
using Draverix.BusinessRules.Algorithms;
using Draverix.BusinessRules.Entities;
using Draverix.BusinessRules.Helpers;
using Xunit;

namespace Draverix.Tests.BusinessRules
{
	/// <summary>
	/// J6, the algorithms: each saves or deletes all its entities or none.
	/// </summary>
	public class AlgorithmTests
	{
		[Fact]
		public void SaveArrayIsAllOrNothing()
		{
			// Eight hex characters of a GUID keep the names unique across runs.
			string nume = "J6a-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			BaseEntityTests.CategorieDeTest prima = BaseEntityTests.Categorie(nume + "-1");
			BaseEntityTests.CategorieDeTest cade = BaseEntityTests.Categorie(nume + "-2");
			cade.CadeDupaCreare = true;
			Assert.Throws<ApplicationException>(delegate { new SaveArrayTranzactional(new ArrayList(new object[] { prima, cade })).Run(); });
			// The first insert ran before the second entity failed, yet EntityId is back to 0, so
			// the rollback also resets the key held in memory.
			Assert.Equal(0, prima.EntityId);

			cade.CadeDupaCreare = false;
			// The same objects are saved again after the failed attempt, which shows the rollback
			// left them fit to save.
			new SaveArrayTranzactional(new ArrayList(new object[] { prima, cade })).Run();
			Assert.True(BaseEntityTests.Exista(prima.EntityId));
			Assert.True(BaseEntityTests.Exista(cade.EntityId));
		}

		[Fact]
		public void DeleteArraysAreAllOrNothing()
		{
			string nume = "J6d-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			BaseEntityTests.CategorieDeTest prima = BaseEntityTests.Categorie(nume + "-1");
			BaseEntityTests.CategorieDeTest adoua = BaseEntityTests.Categorie(nume + "-2");
			prima.Save();
			adoua.Save();
			adoua.CadeDupaStergere = true;

			// prima comes first in the list and is still present after adoua's delete fails.
			Assert.Throws<ApplicationException>(delegate { new DeleteArrayTranzactional(new ArrayList(new object[] { prima, adoua })).Run(); });
			Assert.True(BaseEntityTests.Exista(prima.EntityId));
			// With true as the second argument, DeleteArray also leaves prima in place when adoua
			// fails.
			Assert.Throws<ApplicationException>(delegate { DeleteHelper.DeleteArray(new BaseEntity[] { prima, adoua }, true); });
			Assert.True(BaseEntityTests.Exista(prima.EntityId));

			adoua.CadeDupaStergere = false;
			// With no failure left, both rows are gone after the call.
			DeleteHelper.DeleteArray(new BaseEntity[] { prima, adoua }, false);
			Assert.False(BaseEntityTests.Exista(prima.EntityId));
			Assert.False(BaseEntityTests.Exista(adoua.EntityId));
		}
	}
}
