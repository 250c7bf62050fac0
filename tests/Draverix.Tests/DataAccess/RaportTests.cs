/*
 * Exercises the report data access against a live database: categories, reports with optional SQL
 * text and a parent link, generated reports, and a report's stored SQL run with named values. Each
 * test creates its rows through the insert helpers, which return the key the DAL writes back onto
 * the data object. It then reads those rows through the query classes and deletes them in a
 * finally block, rows that refer to others first. Has finds rows by primary key, so every checked
 * table must come back keyed. Some checks expect id 1 or the test's own rows first, so the Raport
 * tables must hold nothing else.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using Draverix.Common.Data;
using Draverix.Common.Report;
using Draverix.DataAccess.InterProj.BaseNonQueries;
using Draverix.DataAccess.InterProj.Queries;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// J13-J15: the report catalogue, the generated reports and a report's own SQL. The Raport tables
	/// are used by these tests only; each test removes its rows, so they run one after the other.
	/// </summary>
	public class RaportTests
	{
		/// <summary>
		/// Builds two categories and a parent and child report in A, moves the child to B with a
		/// partial update, then checks the reads of all three query classes against that state.
		/// After cleanup the two by-id reads differ on a missing row: the report query gives null
		/// and the category query throws DALRecordNotFound.
		/// </summary>
		[Fact]
		public void CategoriesAndReportsAreSavedAndEveryReadReturnsThem()
		{
			CategorieRaportDAL categorieDal = new CategorieRaportDAL();
			RaportDAL raportDal = new RaportDAL();
			int idA = InsertCategorie("J13 categoria A");
			int idB = InsertCategorie("J13 categoria B");
			// A parent of 0 leaves IdRaportParent unset, so this is a top-level report with SQL;
			// the child below has null text, which the text-not-null reads must leave out.
			int idParinte = InsertRaport("J13 parinte", "SELECT 1", idA, 0);
			int idCopil = InsertRaport("J13 copil", null, idA, idParinte);
			try
			{
				CategorieRaportData categorie = new CategorieRaportData();
				categorie.IdPK = idB;
				categorie.NumeCategorie = "J13 categoria B2";
				categorieDal.Update(categorie);
				RaportData copil = new RaportData();
				// Only Description and the category are set; the child read later still expects
				// its parent link, so fields not assigned here must be kept.
				copil.DBOperationType = DBOperationType.Update;
				copil.IdPK = idCopil;
				copil.Description = "mutat";
				copil.IdCategorieRaport = idB;
				raportDal.Update(copil);

				CategorieRaportQuery categorii = new CategorieRaportQuery();
				// A page of 1000 rows holds every test row, so the paged reads can be checked with
				// Has just like the full reads.
				categorii.NoRecords = 1000;
				Assert.True(Has(categorii.GetAllCategorieRaport(), idA) && Has(categorii.GetAllCategorieRaportWithPaging(), idB));
				Assert.Equal("J13 categoria A", categorii.GetCategorieRaportById(idA).NumeCategorie);
				Assert.Equal(idB, categorii.GetCategorieRaportByNumeCategorie("J13 categoria B2").IdPK);

				RaportQuery rapoarte = new RaportQuery();
				rapoarte.NoRecords = 1000;
				GenericDataTable toate = rapoarte.GetAllRaport();
				Assert.True(Has(toate, idParinte) && Has(toate, idCopil) && Has(rapoarte.GetAllRaportWithPaging(), idCopil));
				// The full list leaves Text as DBNull even for the parent, which has SQL; the
				// by-id read just below is the one that returns it.
				Assert.Equal(DBNull.Value, toate.TheDataTable.Rows.Find(idParinte)[RaportQueryMetadata.Text]);
				RaportQueryDataRow parinte = rapoarte.GetRaportById(idParinte);
				Assert.True(parinte.Text == "SELECT 1" && parinte.Available && parinte.NumeCategorie == "J13 categoria A");
				Assert.Equal(idCopil, rapoarte.GetRaportByIdParent(idParinte).IdPK);
				// Moving the child to B takes it out of A's list, although it was inserted there.
				Assert.True(Has(rapoarte.GetAllRaportFromCategorie(idA), idParinte) && !Has(rapoarte.GetAllRaportFromCategorie(idA), idCopil));
				Assert.True(Has(rapoarte.GetAllRaportFromCategorieWithPaging(idB), idCopil));
				Assert.Equal(1, rapoarte.GetAllRaportFromNumeRaportAndCategory(idA, "J13 parinte").TheDataTable.Rows.Count);
				Assert.True(Has(rapoarte.GetAllRaportWithTextNotNull(), idParinte) && !Has(rapoarte.GetAllRaportWithTextNotNullWithPaging(), idCopil));
				// The next id is one past the highest key, and the child was inserted last: a
				// child key of 42 would give 43.
				Assert.Equal(idCopil + 1, rapoarte.GetNextAvailableId());

				RaportWithoutTextQuery faraText = new RaportWithoutTextQuery();
				faraText.NoRecords = 1000;
				Assert.True(Has(faraText.GetAllRaportWithoutText(), idParinte) && Has(faraText.GetAllRaportWithoutTextWithPaging(), idCopil));
				RaportWithoutTextQueryDataRow copilCitit = faraText.GetRaportWithoutTextById(idCopil);
				// Read without its SQL text, the child shows both the updated fields and the
				// parent link that the update left alone.
				Assert.True(copilCitit.Description == "mutat" && copilCitit.IdCategorieRaport == idB && copilCitit.IdRaportParent == idParinte);
				Assert.True(Has(faraText.GetAllRaportWithoutTextFromCategorie(idB), idCopil) && Has(faraText.GetAllRaportWithoutTextFromCategorieWithPaging(idB), idCopil));
				Assert.True(Has(faraText.GetAllRaportWithoutTextWithTextNotNull(), idParinte) && !Has(faraText.GetAllRaportWithoutTextWithTextNotNullWithPaging(), idCopil));
				// The parent was read back as Available above, so the true filter keeps it and the
				// false filter drops it.
				Assert.True(Has(faraText.GetAllRaportWithoutTextWithTextNotNullWithPagingAvailable(true), idParinte));
				Assert.False(Has(faraText.GetAllRaportWithoutTextWithTextNotNullWithPagingAvailable(false), idParinte));
			}
			finally
			{
				// Children go before their parent and reports before their categories, the reverse
				// of the order they were created in.
				raportDal.Delete(idCopil);
				raportDal.Delete(idParinte);
				categorieDal.Delete(idA);
				categorieDal.Delete(idB);
			}
			Assert.Null(new RaportQuery().GetRaportById(idParinte));
			Assert.Throws<DALRecordNotFound>(delegate { new CategorieRaportQuery().GetCategorieRaportById(idA); });
		}

		/// <summary>
		/// Stores a generated report with its settings serialized into bytes, then reads it back
		/// through the joined query row, which adds the report, category, user and site names. No
		/// user or site is inserted here, so key 1401 must already name "J14 utilizator" and "J14
		/// site".
		/// </summary>
		[Fact]
		public void GeneratedReportsAreSavedAndReadBack()
		{
			int idCategorie = InsertCategorie("J14 categoria");
			int idRaport = InsertRaport("J14 raport", "SELECT 1", idCategorie, 0);
			RaportGeneratDAL dal = new RaportGeneratDAL();
			ReportRuntimeSettings setari = new ReportRuntimeSettings();
			setari.Title = "J14 titlu";
			setari.Parameters.Add("J14 parametru");
			// The time includes seconds, so both the round trip and the by-date read must match
			// the stored value exactly.
			DateTime data = new DateTime(2024, 5, 6, 7, 8, 9);
			RaportGeneratData generat = new RaportGeneratData();
			generat.DBOperationType = DBOperationType.Insert;
			generat.IdRaport = idRaport;
			generat.Titlu = "J14 generat";
			generat.IdUser = 1401;
			generat.IdSite = 1401;
			generat.DataStartGenerare = data;
			generat.Stare = 2;
			generat.NumeFisier = "j14.pdf";
			// Deserialize on the read side must give back the same title and parameter list.
			generat.Setari = ReportRuntimeSettings.Serialize(setari);
			generat.RuntimeXML = "<runtime />";
			dal.Insert(generat);
			try
			{
				RaportGeneratQuery query = new RaportGeneratQuery();
				RaportGeneratQueryDataRow citit = query.GetRaportGeneratById(generat.IdPK);
				Assert.True(citit.IdRaport == idRaport && citit.NumeRaport == "J14 raport" && citit.NumeCategorie == "J14 categoria");
				Assert.True(citit.UserName == "J14 utilizator" && citit.NumeSite == "J14 site" && citit.Stare == 2 && citit.DataStartGenerare == data);
				ReportRuntimeSettings setariCitite = ReportRuntimeSettings.Deserialize(citit.Setari);
				Assert.True(setariCitite.Title == "J14 titlu" && (string)setariCitite.Parameters[0] == "J14 parametru");
				Assert.True(Has(query.GetAllRaportGenerat(), generat.IdPK) && Has(query.GetAllRaportGeneratFromCategory(idCategorie), generat.IdPK));
				Assert.True(Has(query.GetAllByIdRaportAndGeneratedDate(idRaport, data), generat.IdPK));
				// RuntimeXML is checked straight in the table through Scalar; the key is an int,
				// so putting it into the SQL text needs no quoting.
				Assert.Equal("<runtime />", Scalar("SELECT sRuntimeXML FROM RaportGenerat WHERE IdRaportGenerat = " + generat.IdPK));
			}
			finally
			{
				dal.Delete(generat.IdPK);
				new RaportDAL().Delete(idRaport);
				new CategorieRaportDAL().Delete(idCategorie);
			}
		}

		/// <summary>
		/// The report's stored text is a condition with @@ placeholders. The runner fills them from
		/// a list of names and a list of values paired by position, and refuses lists that do not
		/// line up.
		/// </summary>
		[Fact]
		public void ReportSqlRunsWithNamedParametersAndRefusesBadOnes()
		{
			int idCategorie = InsertCategorie("J15 categoria");
			// @@IdCategorie and @@Nume match the two names given to the runner below, which are
			// written without the @@ prefix.
			int idRaport = InsertRaport("J15 raport", "\"IdCategorieRaport\" = @@IdCategorie AND \"sNume\" = @@Nume", idCategorie, 0);
			try
			{
				RaportRunnerQuery runner = new RaportRunnerQuery();
				runner.Metadata = new RaportRestraintQueryMetadata();
				runner.QueryStatement = new QueryStatement(QueryStatement.SelectType.Select, "[IdRaport],[sNume],[IdCategorieRaport],[NumeCategorie]", "\"V_Raport\"",
					new RaportQuery().GetRaportById(idRaport).Text, string.Empty);
				StringCollection nume = new StringCollection();
				nume.AddRange(new string[] { "IdCategorie", "Nume" });
				// The values follow the order of the names: the category key for IdCategorie and
				// the report's own name for Nume, so the report row itself is the match.
				ArrayList valori = new ArrayList(new object[] { idCategorie, "J15 raport" });
				Assert.True(Has(runner.GetAllDataForRaport(idRaport, nume, valori), idRaport));
				runner.NoRecords = 10;
				Assert.True(Has(runner.GetAllDataForRaportWithPaging(idRaport, nume, valori), idRaport));

				// A null value list, a value list shorter than the names, and an empty name each
				// give ArgumentException.
				Assert.Throws<ArgumentException>(delegate { runner.GetAllDataForRaport(idRaport, nume, null); });
				Assert.Throws<ArgumentException>(delegate { runner.GetAllDataForRaport(idRaport, nume, new ArrayList(new object[] { idCategorie })); });
				nume[1] = string.Empty;
				Assert.Throws<ArgumentException>(delegate { runner.GetAllDataForRaport(idRaport, nume, valori); });
				nume[1] = "Nume";
				// A null value inside the list gives ArgumentNullException instead, here on the
				// paged path.
				valori[1] = null;
				Assert.Throws<ArgumentNullException>(delegate { runner.GetAllDataForRaportWithPaging(idRaport, nume, valori); });
			}
			finally
			{
				new RaportDAL().Delete(idRaport);
				new CategorieRaportDAL().Delete(idCategorie);
			}
		}

		#region Faults found
		/// <summary>
		/// GetNextAvailableId cast the NULL that MAX gives on an empty table; in the flag parsers a
		/// field marked only in the null mask got no value, so the later values moved one column over.
		/// (The name lookup that ran the by-id statement is covered by the catalogue test above.)
		/// </summary>
		[Fact]
		public void EmptyCatalogueGivesIdOneAndFieldsMarkedOnlyNullKeepTheOthersInPlace()
		{
			// Runs before this test inserts anything, so it holds only when the report table is
			// empty.
			Assert.Equal(1, new RaportQuery().GetNextAvailableId());
			int idCategorie = InsertCategorie("J13 categoria nul");
			RaportData raport = new RaportData();
			raport.DBOperationType = DBOperationType.Create;
			raport.Nume = "J13 fara text";
			raport.Description = "J13";
			// Text is never assigned and is only marked in the null mask; the read back must still
			// find IdCategorieRaport in its own column.
			raport.nullFieldNamesMask = RaportData.FieldNamesMask.Text;
			raport.IdCategorieRaport = idCategorie;
			new RaportDAL().Insert(raport);
			RaportGeneratData generat = new RaportGeneratData();
			generat.DBOperationType = DBOperationType.Insert;
			generat.IdRaport = raport.IdPK;
			// Titlu is marked null the same way, and the file name and settings set after it must
			// come back unchanged.
			generat.nullFieldNamesMask = RaportGeneratData.FieldNamesMask.Titlu;
			generat.IdUser = 1401;
			generat.IdSite = 1401;
			generat.DataStartGenerare = new DateTime(2024, 1, 2);
			generat.Stare = 1;
			generat.NumeFisier = "j13.pdf";
			generat.Setari = new byte[] { 1, 2 };
			new RaportGeneratDAL().Insert(generat);
			try
			{
				RaportQueryDataRow citit = new RaportQuery().GetRaportById(raport.IdPK);
				Assert.True(citit.Text == null && citit.IdCategorieRaport == idCategorie);
				RaportGeneratQueryDataRow generatCitit = new RaportGeneratQuery().GetRaportGeneratById(generat.IdPK);
				Assert.True(generatCitit.Titlu == null && generatCitit.NumeFisier == "j13.pdf" && generatCitit.Setari.Length == 2);
			}
			finally
			{
				new RaportGeneratDAL().Delete(generat.IdPK);
				new RaportDAL().Delete(raport.IdPK);
				new CategorieRaportDAL().Delete(idCategorie);
			}
		}

		/// <summary>
		/// The paged reads of a category's reports and generated reports had no ORDER BY, so their
		/// pages came in whatever order the database gave; like the other paged reads, they now come
		/// newest first.
		/// </summary>
		[Fact]
		public void PagesOfACategoryComeNewestFirst()
		{
			// The second report and the second generated report are created after the first ones,
			// so they count as the newest.
			int idCategorie = InsertCategorie("J14 categoria pagini");
			int idVechi = InsertRaport("J14 vechi", "SELECT 1", idCategorie, 0);
			int idNou = InsertRaport("J14 nou", "SELECT 1", idCategorie, 0);
			int generatVechi = InsertGenerat(idVechi);
			int generatNou = InsertGenerat(idNou);
			try
			{
				RaportQuery rapoarte = new RaportQuery();
				RaportWithoutTextQuery faraText = new RaportWithoutTextQuery();
				RaportGeneratQuery generate = new RaportGeneratQuery();
				// With one-row pages, the first row of each read is the newest match.
				rapoarte.NoRecords = faraText.NoRecords = generate.NoRecords = 1;
				Assert.Equal(idNou, rapoarte.GetAllRaportFromCategorieWithPaging(idCategorie).Rows[0][RaportQueryMetadata.IdPK]);
				// This read is not limited to the category, so the new report leads only if no
				// newer report exists in the table.
				Assert.Equal(idNou, faraText.GetAllRaportWithoutTextWithPaging().Rows[0][RaportWithoutTextQueryMetadata.IdPK]);
				Assert.Equal(idNou, faraText.GetAllRaportWithoutTextFromCategorieWithPaging(idCategorie).Rows[0][RaportWithoutTextQueryMetadata.IdPK]);
				Assert.Equal(generatNou, generate.GetAllRaportGeneratFromCategoryWithPaging(idCategorie).Rows[0][RaportGeneratQueryMetadata.IdPK]);
				// A start of 1 reads the next one-row page, which must hold the older generated
				// report.
				generate.StartRecord = 1;
				Assert.Equal(generatVechi, generate.GetAllRaportGeneratFromCategoryWithPaging(idCategorie).Rows[0][RaportGeneratQueryMetadata.IdPK]);
			}
			finally
			{
				new RaportGeneratDAL().Delete(generatNou);
				new RaportGeneratDAL().Delete(generatVechi);
				new RaportDAL().Delete(idNou);
				new RaportDAL().Delete(idVechi);
				new CategorieRaportDAL().Delete(idCategorie);
			}
		}
		#endregion

		private static int InsertCategorie(string nume)
		{
			CategorieRaportData categorie = new CategorieRaportData();
			categorie.NumeCategorie = nume;
			new CategorieRaportDAL().Insert(categorie);
			return categorie.IdPK;
		}

		/// <summary>
		/// Text may be null; a parent of 0 means none, so IdRaportParent is left unassigned rather
		/// than set to 0.
		/// </summary>
		private static int InsertRaport(string nume, string text, int idCategorie, int idParinte)
		{
			RaportData raport = new RaportData();
			raport.DBOperationType = DBOperationType.Create;
			raport.Nume = nume;
			raport.Description = nume;
			raport.Text = text;
			raport.IdCategorieRaport = idCategorie;
			if (idParinte != 0)
			{
				raport.IdRaportParent = idParinte;
			}
			new RaportDAL().Insert(raport);
			return raport.IdPK;
		}

		/// <summary>
		/// Sets a fixed user, site, state and start time, with no title or file name.
		/// </summary>
		private static int InsertGenerat(int idRaport)
		{
			RaportGeneratData generat = new RaportGeneratData();
			generat.DBOperationType = DBOperationType.Insert;
			generat.IdRaport = idRaport;
			generat.IdUser = 1401;
			generat.IdSite = 1401;
			generat.DataStartGenerare = new DateTime(2024, 1, 2);
			generat.Stare = 1;
			generat.Setari = new byte[] { 1 };
			new RaportGeneratDAL().Insert(generat);
			return generat.IdPK;
		}

		/// <summary>
		/// DataRowCollection.Find searches by the table's primary key and throws if none is set, so
		/// this works only on tables that the query returns keyed.
		/// </summary>
		private static bool Has(GenericDataTable table, int id)
		{
			return table.TheDataTable.Rows.Find(id) != null;
		}

		private static object Scalar(string sql)
		{
			using (QueryRunner runner = new QueryRunner(sql))
			{
				return runner.ExecuteScalar();
			}
		}
	}
}
