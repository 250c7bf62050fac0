/*
 * Carries a signed-in user's ids, names and language as settable properties, and reads the current
 * user's language id from the ASP.NET session. GetLanguageIdForCurrentUser needs an active HTTP
 * request and a UserSession stored in the session under Constants.USER_SESSION_KEY. It throws
 * InvalidOperationException when either is missing and returns IdLanguage, not LanguageCode.
 */
using System;
using System.Web;
using Draverix.SystemFrameworks;

namespace Draverix.SystemFrameworks.Web.Session
{
    public class UserSession
    {
        private long _nIdUser;
        private long _nIdGroup;
        private string _strUserName;
        private string _strGroupName;
        private string _strLanguageCode;
        private long _idLanguage;

        #region PROPERTIES
        public long IdUser
        {
            get { return _nIdUser; }
            set { _nIdUser = value; }
        }
        public long IdGroup
        {
            get { return _nIdGroup; }
            set { _nIdGroup = value; }
        }


        public string UserName
        {
            get { return _strUserName; }
            set { _strUserName = value; }
        }
        public string GroupName
        {
            get { return _strGroupName; }
            set { _strGroupName = value; }
        }

        public string LanguageCode
        {
            get { return _strLanguageCode; }
            set { _strLanguageCode = value; }
        }
        public long IdLanguage
        {
            get { return _idLanguage; }
            set { _idLanguage = value; }
        }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// The user name comes before the group name in the parameters; each maps to its same-named
        /// property whatever the assignment order.
        /// </summary>
        public UserSession(
            long nIdUser,
            long nIdGroup,
            string strUserName,
            string strGroupName,
            string strLanguageCode,
            long idLanguage)
        {
            _nIdUser = nIdUser;
            _nIdGroup = nIdGroup;
            _strGroupName = strGroupName;
            _strUserName = strUserName;
            _idLanguage = idLanguage;
            _strLanguageCode = strLanguageCode;
        }

        /// <summary>
        /// User and group ids start at -1, while IdLanguage stays 0 and the strings stay null until
        /// set.
        /// </summary>
        public UserSession()
        {
            _nIdUser = -1;
            _nIdGroup = -1;
        }
        #endregion

        public static long GetLanguageIdForCurrentUser()
        {
            System.Web.HttpContext ctx =
                System.Web.HttpContext.Current;

            if (ctx == null)
            {
                throw new InvalidOperationException("You aren't in a http request");
            }

            // A missing entry yields null and reaches the check below; an entry of another type
            // makes the cast throw InvalidCastException.
            UserSession sessionUser =
                (UserSession)ctx.Session[Constants.USER_SESSION_KEY];

            if (sessionUser == null)
            {
                throw new InvalidOperationException("User session not found");
            }

            // Return the id language
            return sessionUser.IdLanguage;
        }
    }
}
