/*
 * Static front for string lookups through one DbLanguageProvider created in the static
 * constructor. The current language id is kept in the CallContext under "Language", so it travels
 * with the logical call flow rather than with a shared field.
 */
using System;
using System.Globalization;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;

using Draverix.Common.Interface;


namespace Draverix.DataAccess
{
	/// <summary>
	/// Summary description for LanguageProvider.
	/// </summary>
	public class LanguageProvider
	{
		private static ILanguageProvider iLanguageProvider;
		private static LanguageProvider languageProvider = null;
		
		static LanguageProvider()
		{
			//Singleton object
			iLanguageProvider = new DbLanguageProvider();
		}

		private static LanguageProvider GetInstance()
		{						
			return languageProvider;
		}


		public static string GetString(string key)
		{
			// If SetCurentLanguage has not been called on this call flow, the language passed is
			// null.
			return iLanguageProvider.GetString(key, LanguageProvider.GetCurentLanguage());
		}

		public static string GetString(string key, string language)
		{
			return iLanguageProvider.GetString(key, language);
		}

		public static string GetString(string key, CultureInfo cultureInfo)
		{
			return iLanguageProvider.GetString(key, cultureInfo);
		}
	
		public static void SetCurentLanguage(String languageId)
		{
			// Only the current call flow sees this value; other flows keep their own.
			CallContext.SetData("Language", languageId);
		}
		
		public static void Initialize()
		{
			iLanguageProvider.Initialize();
		}
		public static String GetCurentLanguage()
		{
			return (String) CallContext.GetData("Language");
		}
	}
}
