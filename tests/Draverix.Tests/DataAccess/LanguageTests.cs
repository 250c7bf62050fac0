using Draverix.DataAccess;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// J23: texts of the J23C language and of its parent J23P (tests/Draverix.Tests/sql/Tests.sql).
	/// </summary>
	public class LanguageTests
	{
		[Fact]
		public void TextFallsBackToTheParentLanguageThenToTheKey()
		{
			LanguageProvider.SetCurentLanguage("J23C");
			Assert.Equal("Text în copil", LanguageProvider.GetString("J23.Copil"));
			Assert.Equal("Text în părinte", LanguageProvider.GetString("J23.Parinte"));
			Assert.Equal("J23.Nicaieri", LanguageProvider.GetString("J23.Nicaieri"));
			Assert.Equal("Copil în părinte", LanguageProvider.GetString("J23.Copil", "J23P"));
		}

		#region Faults found
		/// <summary>
		/// A text row with an empty (NULL) text stopped the provider from loading any text.
		/// </summary>
		[Fact]
		public void AnEmptyTextFallsBackToTheParentLanguage()
		{
			Assert.Equal("Gol în părinte", LanguageProvider.GetString("J23.Gol", "J23C"));
		}
		#endregion
	}
}
