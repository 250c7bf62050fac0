/*
 * Tells whether a value is a null marker: an id of zero, or a DateTime equal to DateTime.MinValue.
 */
using System;
using Draverix.DataAccess.InterProj.Queries.Definitions;

namespace Draverix.DataAccess
{
	public class DbTypes
	{
		public DbTypes()
		{
			
		}
		public static bool IdIsNull(int id)
		{
			return id == 0;
		}

        public static bool IsNull(DateTime dateTime)
        {
            return dateTime == DateTime.MinValue;
        }
    }
}
