/*
 * Checks filter conditions end to end. FilterCondition.Get turns a member definition and user text
 * into conditions, Filter wraps and merges them, and Database.ParseFilter writes them as SQL text.
 * Clone and Serialize/Deserialize must leave that SQL unchanged. The helpers build bare members
 * and conditions on column "c", so each test can pin the exact SQL that a single condition
 * produces. One test switches the thread culture and restores it in finally, because number text
 * depends on it.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;

using Draverix.Common.Data;
using Draverix.DataAccess;
using Xunit;

namespace Draverix.Tests.Common
{
	/// <summary>
	/// J25: filter conditions from user text, merged, cloned, serialized and turned into SQL.
	/// </summary>
	public class FilterTests
	{
		/// <summary>
		/// Member name, column name and caption all equal columnName, so the SQL shows that name in
		/// brackets. The fourth argument is the Visible flag, which MetadataXmlTests reads back,
		/// and filtering is marked NotSupported.
		/// </summary>
		private static QueryMemberDefinition Member(string columnName, DataType type)
		{
			return new QueryMemberDefinition(columnName, columnName, columnName, true, type, FilterDefinition.NotSupported);
		}

		/// <summary>
		/// Every condition made here targets column "c", which is why the expected SQL reads [c].
		/// value2 carries the upper bound in the Between cases and is null elsewhere in these
		/// tests.
		/// </summary>
		private static FilterCondition Condition(ConditionType type, DataType dataType, string value1, string value2)
		{
			FilterCondition condition = new FilterCondition();
			condition.ColumnName = "c";
			condition.ColumnType = dataType;
			condition.ConditionType = type;
			condition.Value1 = value1;
			condition.Value2 = value2;
			return condition;
		}

		[Fact]
		public void FiltersAreBuiltMergedAndSerialized()
		{
			// Plain digits on an Int member give an Equal condition. [0] takes the first of the
			// conditions that Get returns.
			FilterCondition numar = FilterCondition.Get(Member("nCantitate", DataType.Int), "5")[0];
			Assert.Equal(ConditionType.Equal, numar.ConditionType);
			// A DateTime value is stored in Value1 as the Ticks of the parsed time, written as a
			// decimal string, not as the typed text.
			FilterCondition data = FilterCondition.Get(Member("dData", DataType.DateTime), "2021-03-05 09:05:07")[0];
			Assert.Equal(new DateTime(2021, 3, 5, 9, 5, 7).Ticks.ToString(), data.Value1);
			// Text on a VarWString member becomes StartsWith, which ParseFilter writes as LIKE
			// 'value%'.
			FilterCondition text = FilterCondition.Get(Member("sNume", DataType.VarWString), "Ștefan")[0];
			Assert.Equal(ConditionType.StartsWith, text.ConditionType);
			QueryMemberDefinition stare = Member("nStare", DataType.Int);
			// With a List definition, the test expects "d" to match two of the three captions. Get
			// yields one condition per match, and the bracket counts wrap the whole group: one
			// opening bracket on the first condition and one closing bracket on the last.
			stare.FilterDefinition = new FilterDefinition(FilterDefinitionType.List);
			stare.FilterDefinition.ListDefinition = new ListDefinition(1, "Deschis", 2, "Definitiv", 3, "Închis");
			FilterCondition[] lista = FilterCondition.Get(stare, "d");
			Assert.Equal(2, lista.Length);
			Assert.Equal(1, lista[0].LeftBracketCount);
			Assert.Equal(1, lista[1].RightBracketCount);

			// Merging appends the list's two conditions after the first two, for four, and the
			// operator stored on the second condition joins the halves with And. Each side of the
			// merge gets its own brackets, and the list adds its inner pair, hence "(([nStare] =".
			// New lines are turned into \n so the check does not depend on the platform.
			Filter merged = new Filter(new FilterCondition[] { numar, text }).Merge(new Filter(lista));
			Assert.Equal(4, merged.Conditions.Length);
			Assert.Equal(LogicalOperator.And, merged.Conditions[1].LogicalOperator);
			string sql = Database.ParseFilter(merged).Replace(Environment.NewLine, "\n");
			Assert.StartsWith("([nCantitate] = 5 AND \n[sNume] LIKE 'Ștefan%') AND \n(([nStare] = ", sql);
			Assert.Contains("[nStare] = 1", sql);
			Assert.Contains(" OR \n[nStare] = ", sql);
			// Changing the clone's first value leaves the original at "5", so Clone copies the
			// conditions rather than sharing them.
			Filter clone = (Filter)merged.Clone();
			clone.Conditions[0].Value1 = "7";
			Assert.Equal("5", merged.Conditions[0].Value1);

			// The serialization round trip keeps the non-ASCII text and gives the same SQL as the
			// original.
			Filter back = Filter.Deserialize(Filter.Serialize(merged));
			Assert.Equal("Ștefan", back.Conditions[1].Value1);
			Assert.Equal(Database.ParseFilter(merged), Database.ParseFilter(back));
		}

		[Fact]
		public void DeserializeRefusesTypesOutsideTheList()
		{
			FilterCondition condition = Condition(ConditionType.Equal, DataType.String, "x", null);
			// Serialize writes the Uri in Object1, but Deserialize does not accept that type and
			// must throw SerializationException.
			condition.Object1 = new Uri("http://127.0.0.1/");
			string text = Filter.Serialize(new Filter(new FilterCondition[] { condition }));
			Assert.Throws<SerializationException>(delegate { Filter.Deserialize(text); });
		}

		[Fact]
		public void ParseFilterWritesEveryConditionType()
		{
			// Date cases pass Ticks, the same form that Get stores. The one instant is written as
			// yyyyMMdd for Date and with unpadded hour, minute and second for DateTime.
			string ticks = new DateTime(2021, 3, 5, 9, 5, 7).Ticks.ToString();
			// Each row holds the condition type, column type, Value1, Value2 and the exact SQL
			// expected. NotEqual also admits NULL, inner quotes are doubled, Boolean True becomes
			// 1, and InDay's expected text has a tab before its last AND.
			object[][] cases = new object[][]
			{
				new object[] { ConditionType.LessThan, DataType.Int, "1", null, "[c] < 1" },
				new object[] { ConditionType.GreatherThan, DataType.Decimal, "1.5", null, "[c] > 1.5" },
				new object[] { ConditionType.Equal, DataType.Boolean, "True", null, "[c] = 1" },
				new object[] { ConditionType.NotEqual, DataType.String, "a'b", null, "([c] <> 'a''b' OR [c] IS NULL)" },
				new object[] { ConditionType.LessOrEqualThan, DataType.Date, ticks, null, "[c] <= CONVERT(DATETIME, '20210305')" },
				new object[] { ConditionType.GreatherOrEqualThan, DataType.DateTime, ticks, null, "[c] >= CONVERT(DATETIME, '20210305 9:5:7')" },
				new object[] { ConditionType.Between, DataType.Int, "1", "9", "[c] BETWEEN 1 AND 9" },
				new object[] { ConditionType.NotBetween, DataType.Int, "1", "9", "[c] NOT BETWEEN 1 AND 9" },
				new object[] { ConditionType.Contains, DataType.String, "a", null, "[c] LIKE '%a%'" },
				new object[] { ConditionType.StartsWith, DataType.String, "a", null, "[c] LIKE 'a%'" },
				new object[] { ConditionType.EndsWith, DataType.String, "a", null, "[c] LIKE '%a'" },
				new object[] { ConditionType.InMonth, DataType.DateTime, ticks, null, "MONTH([c]) = 3 AND YEAR([c]) = 2021" },
				new object[] { ConditionType.InDay, DataType.DateTime, ticks, null, "DAY([c]) = 5 AND YEAR([c]) = 2021\tAND MONTH([c]) = 3" },
				new object[] { ConditionType.InYear, DataType.DateTime, ticks, null, "YEAR([c]) = 2021" },
				new object[] { ConditionType.IsNull, DataType.String, null, null, "[c] IS NULL" },
				new object[] { ConditionType.IsNotNull, DataType.String, null, null, "[c] IS NOT NULL" },
				new object[] { ConditionType.CurrentDate, DataType.DateTime, null, null, "[c] = CONVERT(DATETIME, CONVERT(CHAR(8), GETDATE(), 112))" },
			};
			foreach (object[] c in cases)
			{
				FilterCondition condition = Condition((ConditionType)c[0], (DataType)c[1], (string)c[2], (string)c[3]);
				Assert.Equal((string)c[4], Database.ParseFilter(new Filter(new FilterCondition[] { condition })));
			}
		}

		[Fact]
		public void NumbersAreWrittenWithADecimalPointWhateverTheCulture()
		{
			// The culture is saved for the finally block. ro-RO writes decimals with a comma, so
			// the input "1,5" must still come out as 1.5 in the SQL.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ro-RO");
			try
			{
				Assert.Equal("[c] > 1.5", Database.ParseFilter(new Filter(new FilterCondition[] { Condition(ConditionType.GreatherThan, DataType.Decimal, "1,5", null) })));
				Assert.Equal("[c] < 2.25", Database.ParseFilter(new Filter(new FilterCondition[] { Condition(ConditionType.LessThan, DataType.Double, "2,25", null) })));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void TwoSearchConditionsAreJoinedWithAnd()
		{
			// Conditions built straight from a member and text, without Get, also default to
			// StartsWith, and are joined with AND and a new line.
			Filter filter = new Filter(new FilterCondition[] { new FilterCondition(Member("sA", DataType.String), "x"), new FilterCondition(Member("sB", DataType.String), "y") });
			Assert.Equal("[sA] LIKE 'x%' AND \n[sB] LIKE 'y%'", Database.ParseFilter(filter).Replace(Environment.NewLine, "\n"));
		}
	}
}
