/*
 * Exercises BaseEntity's load, save, delete and id sequence through CategorieDeTest. This
 * CategorieAlerta subclass has flags that make OnCreateAfter or OnDeleteAfter throw, and its
 * DeleteChildren deletes the entities held in Copii. Categorie and Exista are helpers shared with
 * AlgorithmTests. The second test covers EntityVirtualSpace, which gives saved entities negative
 * ids in save order and keeps them by type.
 */
using System;
using System.Collections;
using System.Data;
using NullableTypes;
using Draverix.BusinessRules.Entities;
using Draverix.BusinessRules.Helpers;
using Draverix.Exemplu.BusinessRules.Entities;
using Draverix.Exemplu.Common.Data.Queries.Metadata;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Xunit;

namespace Draverix.Tests.BusinessRules
{
	/// <summary>
	/// J6, the BaseEntity model through the example entity CategorieAlerta (table AlertaCategorie).
	/// </summary>
	public class BaseEntityTests
	{
		/// <summary>
		/// A category whose save fails after the insert, and whose delete first deletes its children.
		/// </summary>
		internal class CategorieDeTest : CategorieAlerta
		{
			/// <summary>
			/// When set, OnCreateAfter throws after the insert, so the save has to be rolled back.
			/// </summary>
			public bool CadeDupaCreare;
			/// <summary>
			/// When set, OnDeleteAfter throws after the delete, so the delete has to be rolled
			/// back.
			/// </summary>
			public bool CadeDupaStergere;
			/// <summary>
			/// These are deleted by DeleteChildren when the category is deleted.
			/// </summary>
			public ArrayList Copii = new ArrayList();

			public CategorieDeTest()
			{
			}

			public CategorieDeTest(int id) : base(id)
			{
			}

			protected override void OnCreateAfter()
			{
				if (this.CadeDupaCreare)
				{
					throw new ApplicationException("J6: save refused after the insert");
				}
			}

			protected override void OnDeleteAfter()
			{
				if (this.CadeDupaStergere)
				{
					throw new ApplicationException("J6: delete refused");
				}
			}

			protected override void DeleteChildren()
			{
				// Each child is deleted through its own Delete. A child that throws stops the
				// loop.
				foreach (BaseEntity copil in this.Copii)
				{
					copil.Delete();
				}
			}
		}

		internal static CategorieDeTest Categorie(string nume)
		{
			CategorieDeTest categorie = new CategorieDeTest();
			categorie.Data.Nume = new NullableString(nume);
			return categorie;
		}

		internal static bool Exista(int id)
		{
			try
			{
				// A missing row throws DALRecordNotFound, which maps to false. A row that is found
				// counts only when its name is not empty.
				return new CategorieAlerta(id).Data.Nume.ToString().Length > 0;
			}
			catch (DALRecordNotFound)
			{
				return false;
			}
		}

		[Fact]
		public void BaseEntityLoadsSavesAndDeletesInOneTransaction()
		{
			string nume = "J6-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// The spaces around the name are trimmed by the save, as the read-back shows.
			CategorieDeTest categorie = Categorie("  " + nume + "  ");
			categorie.Save();
			Assert.True(categorie.Existent);
			Assert.Equal(nume, new CategorieAlerta(categorie.EntityId).Data.Nume.ToString());

			// An entity built from its key and never read is loaded by the save.
			CategorieDeTest dupaCheie = new CategorieDeTest(categorie.EntityId);
			dupaCheie.Save();
			dupaCheie.Data.Nume = new NullableString(nume + "-m");
			// The second save, after Nume changes, updates the existing row instead of inserting a
			// new one.
			dupaCheie.Save();
			Assert.Equal(nume + "-m", new CategorieAlerta(categorie.EntityId).Data.Nume.ToString());

			CategorieDeTest cade = Categorie(nume + "-x");
			cade.CadeDupaCreare = true;
			Assert.Throws<ApplicationException>(delegate { cade.Save(); });
			// After the failed save, every trace of the insert is undone in memory: EntityId is 0,
			// Existent is false and IdPK is null.
			Assert.Equal(0, cade.EntityId);
			Assert.False(cade.Existent);
			Assert.True(cade.Data.IdPK.IsNull);
			// A name made only of spaces is refused with ApplicationException.
			Assert.Throws<ApplicationException>(delegate { Categorie("  ").Save(); });

			CategorieDeTest copil = Categorie(nume + "-copil");
			copil.Save();
			categorie.Copii.Add(copil);
			// Deleting the parent also removes the child held in Copii, through DeleteChildren.
			categorie.Delete();
			Assert.False(Exista(categorie.EntityId));
			Assert.False(Exista(copil.EntityId));

			// Each call advances the sequence, so two calls give consecutive values, for example
			// 41 and then 42.
			int urmator = ReflectionBusinessHelper.GetNextIdPK(categorie);
			Assert.Equal(urmator + 1, ReflectionBusinessHelper.GetNextIdPK(categorie));
		}

		[Fact]
		public void VirtualSpaceSavesDeletesClearsAndLists()
		{
			BaseEntity.EntityVirtualSpace spatiu = new BaseEntity.EntityVirtualSpace();
			CategorieAlerta prima = Categorie("J6-v1");
			CategorieAlerta adoua = Categorie("J6-v2");
			spatiu.SaveEntity(prima);
			spatiu.SaveEntity(adoua);
			// The virtual space hands out -1 and then -2, in the order of saving.
			Assert.Equal(-1, prima.EntityId);
			Assert.Equal(-2, adoua.EntityId);
			// prima and adoua are declared as CategorieAlerta but are CategorieDeTest instances,
			// so the lookup under that type returns the same object.
			Assert.Same(adoua, spatiu.GetEntity(typeof(CategorieDeTest), -2));

			DataTable lista = spatiu.GetAllEntitiesByType(typeof(CategorieDeTest), new CategorieAlertaQueryMetadata());
			Assert.Equal(2, lista.Rows.Count);
			// The rows follow the save order, so the second row is J6-v2.
			Assert.Equal("J6-v2", lista.Rows[1][CategorieAlertaQueryMetadata.Nume].ToString());

			// Deleting by type and id leaves one entity, and ClearEntities then removes the rest.
			spatiu.DeleteEntity(typeof(CategorieDeTest), -1);
			Assert.Equal(1, spatiu.GetAllEntitiesByType(typeof(CategorieDeTest)).Count);
			spatiu.ClearEntities();
			Assert.Equal(0, spatiu.GetAllEntitiesByType(typeof(CategorieDeTest)).Count);
		}
	}
}
