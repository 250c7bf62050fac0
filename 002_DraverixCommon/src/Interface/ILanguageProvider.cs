/*
 * Looks up localized strings by key, either by default or for a named language or CultureInfo.
 */
using System.Globalization;

namespace Draverix.Common.Interface
{
	public interface ILanguageProvider
	{
		string GetString(string key);
		string GetString(string key, string language);
		string GetString(string key, CultureInfo cultureInfo);
		void Initialize();
	}
}
