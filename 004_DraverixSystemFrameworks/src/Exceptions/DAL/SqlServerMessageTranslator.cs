/*
 * Turns SQL Server error messages into Romanian user text. A static constructor fills two maps
 * keyed by the error number's text: the expected English message with {*}/{!} markers, and a
 * composite format for the translation. TranslateMessage extracts the marked values, first asks
 * the XML translations for an entry matching the number and those values, and otherwise fills the
 * built-in format with them.
 */
using System;
using System.Collections.Specialized;

using Draverix.SystemFrameworks.Exceptions;

namespace Draverix.SystemFrameworks.Exceptions.DAL
{
	public class SqlServerMessageTranslator
	{
		private static StringDictionary messageMap;
		private static StringDictionary messageTranslationMap;

		static SqlServerMessageTranslator()
		{
			messageMap = new StringDictionary();
			messageTranslationMap = new StringDictionary();
			AddAllStaticMessages();
		}

		/// <summary>
		/// Delegates to the XML singleton, so it returns null when no XML source is configured.
		/// </summary>
		public static string FindMessage(int noError, StringCollection keys)
		{
			return DbMessagesXmlTranslation.GetInstance().FindMessage(noError,keys);
		}

		/// <summary>
		/// Placeholders index the kept {*} values in order, with {!} values not counted; for 547
		/// the five kept values are statement, constraint kind, constraint name, table and column.
		/// </summary>
		private static void AddAllStaticMessages()
		{
			//primary or unique key violation
			AddToMessageMap("2627","Violation of {*} constraint '{*}'. Cannot insert duplicate key in object '{*}'",
				"Violarea unei constrangeri {0} avand numele '{1}'. Nu se poate insera o cheie duplicat in '{2}'");
			//null violation
			AddToMessageMap("515","Cannot insert the value NULL into column '{*}', table '{*}'; column does not allow nulls. {*} fails.",
				"Nu se poate insera valoarea NULL in coloana {0}, tabela '{1}'. Coloana nu permite valori nule. Operatie de '{2}' esuata");
			
			//foreign key dependancies
			AddToMessageMap("547","The {*} statement conflicted with the {*} constraint \"{*}\". The conflict occurred in database \"{!}\", table \"{*}\"{!}'{*}'.{!}.",
				"Operatie de '{0}' esuata. Detalii: Inregistrarea este referita in tabela {3}, coloana {4}.");

			//unique constraint
			AddToMessageMap("2601","Cannot insert duplicate key row in object '{*}' with unique index '{*}'.",
				"Inregistrarea nu poate fi adaugata in tabela '{0}' intrucat contine valori duplicate; index '{1}'.");
			
			//invalid column name
			AddToMessageMap("207","Invalid column name '{*}'.",
				"Nume de coloana invalid '{0}'.");

			//insert a too big value
			AddToMessageMap("8115","Arithmetic overflow error converting {*} to data type {*}.",
				"Una dintre valorile numerice introduse este prea mare.");
			
			//general network error
			AddToMessageMap("11","General network error.",
				"Eroare la conectarea la serverul de baze de date.");

			//longer than field in DB
			AddToMessageMap("8152","String or binary data would be truncated.",
				"S-a incercat introducerea unui string mai mare decat lungimea rezervata in baza de date.");

			AddToMessageMap("18456","Login failed for user '{*}'.",
				"Eroare de logare pentru utilizatorul '{0}'. Probabil parola este incorecta.");
			
			AddToMessageMap("17","SQL Server does not exist or access denied.",
				"Server SQL nu exista sau accesul este nu este permis.");
			
			AddToMessageMap("170","Line {*}: Incorrect syntax near '{*}'.",
				"Eroare de sintaxa.");
			
			AddToMessageMap("242","The conversion of a char data type to a datetime data type resulted in an out-of-range datetime value.",
				"Eroare de conversie.");
			//AlEngine specific

			AddToMessageMap("4864","Bulk insert data conversion error (type mismatch) for row {*}, column {*} ({*}).",
				"Eroare de conversie pe randul {0}, coloana '{2}'.");

			// Patterns without markers extract no values, so unless the XML has an entry under an
			// empty key, the original message is returned instead of this text.
			AddToMessageMap("4832","Bulk Insert: Unexpected end-of-file (EOF) encountered in data file.",
				"Fisierul nu are structura asteptata.");

			AddToMessageMap("4866","Bulk Insert fails. Column is too long in the data file for row {*}, column {*}. Make sure the field terminator and row terminator are specified correctly.",
				"Pe randul {0}, valoarea din coloana {1} este prea mare. Verificati fisierul.");

		}



		/// <summary>
		/// StringDictionary.Add throws on a repeated id, which inside the static constructor makes
		/// the type unusable.
		/// </summary>
		private static void AddToMessageMap(string id, string sqlServerMessage, string sqlServerMessageTranslation)
		{
			messageMap.Add(id,sqlServerMessage);
			messageTranslationMap.Add(id,sqlServerMessageTranslation);
		}



		public static string TranslateMessage(int noOfError, string errorMessage)
		{
			// special cases - need the entire message
			if( messageMap.ContainsKey(noOfError.ToString()) )
			{
				StringCollection matches = SqlMessageExtractor.Extract(errorMessage, messageMap[noOfError.ToString()]);

				// Example: error 207 with "Invalid column name 'Amount'." extracts {"Amount"};
				// with no XML entry under 207 and key "AMOUNT", the result is "Nume de coloana
				// invalid 'Amount'.".
				string translation = FindMessage(noOfError, matches);
				if( translation != null )
				{
					return translation;
				}
				if(matches.Count == 0)
					return errorMessage;
				//extract portions and replace their markers
				string[] matchedPortions = new string[matches.Count];
				for(int i=0; i<matchedPortions.Length; i++)
					matchedPortions[i] = matches[i];
				// String.Format throws FormatException if the translation uses a placeholder
				// beyond the number of extracted values.
				return String.Format(messageTranslationMap[noOfError.ToString()], matchedPortions);
			}
			else
			{
				// Numbers without a built-in pattern return null, even when the XML holds
				// translations for them.
				return null;
			}
		}

		/// <summary>
		/// Replaces each {i} present with matches[i]; placeholders without a match are left in
		/// place.
		/// </summary>
		private static string GetMessageUsingMatches(string messagePattern, string[] matches)
		{
			for(int i=0;i<matches.Length;i++)
			{
				int indexOfPatParam=messagePattern.IndexOf("{"+i.ToString()+"}");
				if(indexOfPatParam!=-1)
				{
					messagePattern=messagePattern.Replace("{"+i.ToString()+"}",matches[i]);
				}
			}
			return messagePattern;
		}
	}

}
