/*
 * Converts ADO.NET provider exceptions into DALException subtypes. Translate picks the SQL Server
 * or Oracle path from the configured ProviderType and returns any exception that is not that
 * provider's type unchanged. The SQL Server path first separates user-raised error numbers,
 * timeouts and deadlocks. It then asks SqlServerMessageTranslator for text and lets
 * GetSQLServerDALException choose the subtype by error number. The Oracle path maps codes read
 * through FakeOracleException straight to subtypes with empty messages. ExtractMessage can throw
 * instead of returning, so Translate may raise a DALException rather than hand one back.
 */
using System;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Text;
using Draverix.SystemFrameworks.Definitions;

namespace Draverix.SystemFrameworks.Exceptions.DAL
{
	/// <summary>
	/// Traduceri de exceptii din bazele de date in exceptii proprii DAL.
	/// </summary>
	public class DALExceptionTranslator
	{
		/// <summary>
		/// Private constructor; the class exposes only static members.
		/// </summary>
		private DALExceptionTranslator()
		{
		}

		/// <summary>
		/// Returns e itself when it is not the configured provider's exception type, for example an
		/// InvalidOperationException under SQLServer. Any other ProviderType value throws
		/// DALProviderNotImplementedException, even for exceptions unrelated to the database.
		/// </summary>
		public static Exception Translate(Exception e)
		{
			Exception newException = e;

			switch(ApplicationConfiguration.AppSettings.DbSettings.ProviderType)
			{
				case ProviderType.SQLServer :
                    if (e is SqlException)
                    {
                        newException = TranslateSQLServerException((SqlException) e);
                    }
                    break;
				case ProviderType.Oracle :
					if (e is OracleException)
					{
                        newException = TranslateORACLEException((OracleException)e);
					}
				break;
				default :
					throw new Draverix.SystemFrameworks.Exceptions.DAL.DALProviderNotImplementedException();
			}

			return newException;
		}


        /// <summary>
        /// Traduc exceptiile de SqlServer in exceptii DAL
        /// </summary>
        /// <param name="e">exceptia SqlServer</param>
        /// <returns>exceptia trelata</returns>
        private static DALException TranslateSQLServerException(SqlException e)
        {
            DALException eDal = null;
            // eDal stays null, and null is returned, unless the runtime type is exactly
            // SqlException.
            if (e.GetType() == typeof(SqlException))
            {
                // Error numbers 50000 through 69999 go through two identical branches that take
                // their text from ExtractMessage over all of the exception's errors; for example,
                // Number 50001 yields the joined messages.
                if (e.Number >= 50000 && e.Number < 60000)
                {
                    String message = ExtractMessage(e);
                    eDal = new DALException(message, e);
                }
                else if (e.Number >= 60000 && e.Number < 70000)
                {
                    String message = ExtractMessage(e);
                    eDal = new DALException(message, e);
                }
                else if (e.Message.ToLower().IndexOf("timeout") != -1)
                {
                    // The timeout test runs before the deadlock test, so an error 1205 whose
                    // message contains "timeout" becomes DALTimeoutPerioadElapsed, not
                    // DALDeadlock. This test matches lower-cased message text, not a number.
                    eDal = new DALTimeoutPerioadElapsed("Operatia nu a putut fi efectuata. Resursele necesare sunt folosite de catre alt utilizator. \nIncercati din nou", e);
                }
                else if (e.Number == 1205 || e.Message.ToLower().IndexOf("deadlock") != -1)
                {
                    // Reached for number 1205 or for any message containing "deadlock".
                    eDal = new DALDeadlock(e);
                }
                else
                {
                    // A null result means no translation is known; the fallback text then embeds
                    // the number and the original message, e.g. "...numarul 208:...".
                    String message = SqlServerMessageTranslator.TranslateMessage(e.Number, e.Message);

                    if (message != null)
                    {
                        eDal = GetSQLServerDALException(message, e);
                    }
                    else
                    {
                        eDal = GetSQLServerDALException
                               ("Eroare netratata in translator cu numarul " + e.Number +
                                ":" + e.Message, e);
                    }
                }

            }

            return eDal;
        }

        /// <summary>
        /// Determina exceptia corespunzatoare
        /// </summary>
        /// <param name="newMessage">textul erorii</param>
        /// <param name="e">exceptia intoarsa de baza de date</param>
        /// <returns>exceptia</returns>
        private static DALException GetSQLServerDALException(String newMessage, SqlException e)
        {
            DALException dalException;

            // Only the three numbers below get a specific subtype. Both translated and fallback
            // messages pass through this switch, so 2627 becomes DALUniqueConstraintException
            // whichever text was found.
            switch (e.Number)
            {
                case 2627:
                    dalException = new DALUniqueConstraintException(newMessage, e);
                    break;
                case 515:
                    dalException = new DALNotNullAllowedException(newMessage, e);
                    break;
                case 547:
                    dalException = new DALIntegrityConstraintException(newMessage, e);
                    break;
                default:
                    dalException = new DALException(newMessage, e);
                    break;
            }

            return dalException;
        }

        /// <summary>
        /// Traduce exceptiile de ORACLE in exceptii DAL
        /// </summary>
        /// <param name="e">exceptia de ORACLE</param>
        /// <returns>exceptia DAL</returns>
        private static DALException TranslateORACLEException(OracleException e)
        {
            DALException eDal = null;

            // As in the SQL Server path, null is returned unless the type is exactly
            // OracleException.
            if (e.GetType() == typeof(OracleException))
            {
                // Codes are read from the FakeOracleException instance, and that instance, not the
                // original OracleException, is kept as the inner exception of the DAL exception.
                FakeOracleException fOe = FakeOracleException.CreateInstanceFrom(e);

                // Every branch passes an empty message. 2291 and 2292 both map to
                // DALIntegrityConstraintException, and 1400 and 1407 both map to
                // DALNotNullAllowedException.
                switch (fOe.Code)
                {
                        case 1 :
                            eDal = new DALUniqueConstraintException("", fOe);
                            break;
                        case 942 :
                            eDal = new DALInvalidTableOrViewNameException("", fOe);
                            break;
                        case 1400 :
                        case 1407 :
                            eDal = new DALNotNullAllowedException("", fOe);
                            break;
                        case 1401 :
                            eDal = new DALTooLargeColumnValueException("", fOe);
                            break;
                        case 2290 :
                            eDal = new DALCheckConstraintException("", fOe);
                            break;
                        case 2291 :
                            eDal = new DALIntegrityConstraintException("", fOe);
                            break;
                        case 2292 :
                            eDal = new DALIntegrityConstraintException("", fOe);
                            break;
                    default:
                            eDal = new DALException("", fOe);
                            break;
                }
            }
            return eDal;
        }

        private static string ExtractMessage(SqlException se)
        {
            StringBuilder build = new StringBuilder("");
            int numberOfMinorErrors = 0;
            bool hasMajorError = false;

            //first testing if the errors are caused by too many open connections
            //if yes -> return this message without extracting
            for (int i = 0; i < se.Errors.Count; i++)
            {
                // The message of every error is appended whatever its class; the branches differ
                // only in the counters. Each error with a nonzero Class is counted, and
                // hasMajorError records one numbered 266.
                if (se.Errors[i].Class != 0 && se.Errors[i].Number != 266)
                {
                    build.Append(se.Errors[i].Message + "\n");
                    numberOfMinorErrors++;
                }

                if (se.Errors[i].Class != 0 && se.Errors[i].Number == 266)
                {
                    build.Append(se.Errors[i].Message + "\n");
                    hasMajorError = true;
                    numberOfMinorErrors++;
                }

                if (se.Errors[i].Class == 0)
                {
                    build.Append(se.Errors[i].Message + "\n");
                }
            }

            // Throws only when exactly one error has a nonzero class and that error is 266, e.g. a
            // lone class-16 error 266. A 50001 error plus a 266 error counts two, so both messages
            // are returned.
            if (numberOfMinorErrors == 1 && hasMajorError == true)
            {
                throw new DALException("Eroare in gestionarea tranzactiilor", se);
            }
            return build.ToString();
        }
    }
}
