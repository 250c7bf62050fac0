/*
 * Converts between DateTime and the JavaScript date string form shown in the parameter example,
 * and formats a short display string. Parsing reads fixed positions after splitting on spaces and
 * colons. Formatting builds the same layout back and derives the offset by comparing the value
 * with its universal time.
 */
namespace Draverix.SystemFrameworks.Web.Util 
{
	using System;

	public class DateTimeUtils
	{
		public DateTimeUtils ()
		{}
		/// <param name="jsDateTime">date in JS format - e.g. Sun Feb 26 18:24:27 UTC+0200 2006</param>
		public static DateTime ParseJSDateTime(string jsDateTime)
		{
			DateTime dt = DateTime.MinValue;
			try
			{
				// "Sun Feb 26 18:24:27 UTC+0200 2006" splits into Sun, Feb, 26, 18, 24, 27,
				// UTC+0200, 2006, so index 7 is the year. The offset token at index 6 is not read,
				// so the result keeps the clock time as written.
				string[] arrDateComps = jsDateTime.Split(new char[]{' ' , ':'});
				int iYear = int.Parse(arrDateComps[7]);
				int iDay = int.Parse(arrDateComps[2]);
				int iHour = int.Parse(arrDateComps[3]);
				int iMinute = int.Parse(arrDateComps[4]);
				int iSecond = int.Parse(arrDateComps[5]);
				int iMonth; 
				switch (arrDateComps[1])
				{
					case "Jan" : iMonth=1;break;
					case "Feb" : iMonth=2;break;
					case "Mar" : iMonth=3;break;
					case "Apr" : iMonth=4;break;
					case "May" : iMonth=5;break;
					case "Jun" : iMonth=6;break;
					case "Jul" : iMonth=7;break;
					case "Aug" : iMonth=8;break;
					case "Sep" : iMonth=9;break;
					case "Oct" : iMonth=10;break;
					case "Nov" : iMonth=11;break;
					case "Dec" : iMonth=12;break;
					default : throw new ApplicationException("Invalid date format");
				}

				dt = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
			}
			catch (Exception)
			{
				throw new ApplicationException("Invalid date format: '" + jsDateTime + "'");
			}
			return dt; 
		}
		public static string DateTimeToJSDateTime(DateTime dt)
		{
			string retDate ="" ;
			switch (dt.DayOfWeek)
			{
				case DayOfWeek.Monday :
					retDate += "Mon ";
					break;
				case DayOfWeek.Tuesday :
					retDate += "Tue ";
					break;
				case DayOfWeek.Wednesday :
					retDate += "Wed ";
					break;
				case DayOfWeek.Thursday :
					retDate += "Thu ";
					break;
				case DayOfWeek.Friday :
					retDate += "Fri ";
					break;
				case DayOfWeek.Saturday :
					retDate += "Sat ";
					break;
				case DayOfWeek.Sunday :
					retDate += "Sun ";
					break;
				default :
					throw new ApplicationException("Invaslid date format");
			}
			
			string[] arrMonths = new string[] 
				{
					"Jan",
					"Feb",
					"Mar",
					"Apr",
					"May",
					"Jun",
					"Jul",
					"Aug",
					"Sep",
					"Oct",
					"Nov",
					"Dec",
				};
			
			retDate += arrMonths[dt.Month-1] + " ";
			retDate += dt.Day + " ";
			// Parts are not zero-padded: 9:05:03 becomes "9:5:3", which the parser's int.Parse
			// still accepts.
			retDate += dt.Hour + ":" + dt.Minute + ":" + dt.Second + " " ;
			retDate += "UTC";

			// For a Utc-kind value, ToUniversalTime returns the same instant, so no offset is
			// added; other kinds are converted as local time.
			DateTime utcTime = dt.ToUniversalTime();
						
			if (dt != utcTime)
			{
				TimeSpan ts;
				if (dt < utcTime)
				{
					ts = utcTime - dt;
					retDate += "-";
				}
				else
				{
					// For example, on a machine at UTC+2, 18:24 local is 16:24 UTC; dt is later,
					// so "+" is appended.
					ts = dt - utcTime;
					retDate += "+";
				}
				// Only the hours and minutes of the difference are written, each as two digits, so
				// a two-hour difference gives "0200".
				retDate += ts.Hours.ToString("00") + ts.Minutes.ToString("00"); 
			}

			// The year comes last, so a parse of this output finds it at index 7 whether or not an
			// offset was appended.
			retDate += " " + dt.Year;

			return retDate;
		}
		/// <summary>
		/// No padding, and two spaces before the time, e.g. "5/3/2006  9:7".
		/// </summary>
		public static string DateTimeToShowFormat(DateTime dt)
		{
			return dt.Day + "/" + dt.Month + "/" + dt.Year + "  "
						+ dt.Hour + ":" + dt.Minute; 
		}
	}
}
