/*
 * Holds application-wide settings and fixed values. The static constructor reads every
 * configurable field once from appSettings through ReadConfigValue, falling back to a built-in
 * default when a key is absent. The remaining members are compile-time constants for pages,
 * condition labels and working-time units. Some defaults are built from settings read earlier, so
 * the reads must keep their order. The date helpers measure or shift intervals in working days of
 * MinutesPerDay minutes, optionally skipping Saturdays and Sundays. Because loading happens in the
 * static constructor, a setting that Boolean.Parse or Int32.Parse rejects makes the first use of
 * any member throw a TypeInitializationException.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web.UI;


namespace Draverix.Common 
{
	public class Constants
	{
		/// <summary>
		/// Not readonly: it starts at 200, is then overwritten by the static constructor from the
		/// WebHeaderHeight setting, and other code may still assign it.
		/// </summary>
		public static int WebHeaderHeight = 200;
		public static string ApplicationTitle = null;
	

		// Rolurile si permisiunile utilizatorilor
		public static readonly string RoleAdministrator;
		public static readonly string RoleDistribuitor;
		public static readonly string RoleVanzari;
		public static readonly string RoleLogistica;
		public static readonly string RoleFinanciar;
		public static readonly string RoleForecastAdministrator;
		public static readonly string DomainName;
		
		public static readonly bool ShowPivotInList;

		//Folder pentru folosire BusinessEntity
		public static readonly string Root;
		//Folder unde se gasesc unele controale
		public static readonly string Framework;
		//Virtual folder
		public static readonly string VirtualFolder;

		public static readonly string SelectController;
		public static readonly string SimpleDetailController;
		public static readonly string DetailController;
		public static readonly string MainPage;
		public static readonly string MainPageControl;
		public static readonly string ErrorPage;

		public const string MissingControlPage = "Missing.aspx";
		public const string ControlPageExtension = ".ascx";
		public const string DetailMainControl = "MainControl";

		public const string COLUMN_VISIBILITY = "COLUMN_VISIBILITY";

		public static readonly string AppImageDir;
	
		public const string CallContextVariableNameFromDataGridToDal = "Grid2DALCallContext";		
		public const string CallContextVariableNameFromDataGridToDalSuspend = "Grid2DALCallContextSuspend";

		//Conditionare
		public const string CONDITION_TYPE_EQUAL = "Egal";
		public const string CONDITION_TYPE_DIFFERENT = "Diferit";
		public const string CONDITION_TYPE_LESS_THAN = "Mai mic";
		public const string CONDITION_TYPE_GREATER_THAN = "Mai mare";
		public const string CONDITION_TYPE_EQUAL_OR_LESS_THAN = "Mai mic sau egal";
		public const string CONDITION_TYPE_EQUAL_OR_GREATER_THAN = "Mai mare sau egal";
		public const string CONDITION_TYPE_CONTAINS = "Contine";
		public const string CONDITION_TYPE_STARTS_WITH = "Incepe cu";
		public const string CONDITION_TYPE_ENDS_WITH = "Se termina cu";
		public const string CONDITION_TYPE_BETWEEN = "Intre";
		public const string CONDITION_TYPE_NOT_BETWEEN = "In afara";
		public const string CONDITION_TYPE_IN_MONTH = "In luna";
		public const string CONDITION_TYPE_IN_DAY = "In ziua";
		public const string CONDITION_TYPE_IN_YEAR = "In anul";
		public const string CONDITION_TYPE_ISNULL = "Necompletat";
		public const string CONDITION_TYPE_ISNOTNULL = "Completat";
		public const string CONDITION_TYPE_CURRENTDATE = "Data curenta";

		public const byte DEFAULT_SP_SCALE = 4;
		public const byte DEFAULT_SP_PRECISION = 20;

		public static readonly bool ReleaseMode;

		public static readonly bool LegacyProfile;

		// Should indicate that an entity id that represents "not selected" or "not existing"
		public const int MissingId = -1;

		public static readonly string DefaultProfileUserName;

		public static readonly int WorkflowPanelRefreshSeconds;

		public static readonly string ADBaseForExistingUsers;

		public static readonly bool ManageRolesInAZ;

		public static readonly string AzManADKey;

		public static readonly string SuperUserName;
		public static readonly string SuperUserPassword;
		public static readonly string SuperUserDomain;

		public static readonly string MetadataDirectory; 

		public static readonly string CustomQueryFilePath;
		//Ores
		public const int MinutesPerHour=60;
		public const int HoursPerDay=8;
		/// <summary>
		/// Equals MinutesPerHour times HoursPerDay (60 × 8) but is written as a literal, so
		/// changing either of those does not update it.
		/// </summary>
		public const int MinutesPerDay=480;
		
		static Constants ()
		{

			ManageRolesInAZ = Boolean.Parse ( ReadConfigValue("ManageRolesInAZ", "false") );
			// de abia acum se stie ManageRolesInAZ
			Root = ReadConfigValue("RootWeb", "/EPMWeb");
			// Framework defaults to Root, so Root must be read first; the controller and page
			// defaults below are in turn built from both.
			Framework = ReadConfigValue("FrameworkWeb", Root);
			AppImageDir = ReadConfigValue("ImageDir","");
			VirtualFolder = ReadConfigValue("VirtualFolder", "");
	
			// VirtualFolder is prefixed to a configured value as well as to the default, so a
			// configured path should not repeat it; MainPageControl below gets no prefix.
			SimpleDetailController = VirtualFolder + ReadConfigValue("SimpleDetailController", Framework + "/Controllers/SimpleDetailController.aspx");
			DetailController = VirtualFolder + ReadConfigValue("DetailController", Framework + "/Controllers/DetailController.aspx");
			MainPage = VirtualFolder + ReadConfigValue("MainPage", Root + "/Controllers/Main.aspx");
			MainPageControl = ReadConfigValue("MainPageControl", Root + "/Entities/ViewToday");
			SelectController = VirtualFolder + ReadConfigValue("SelectController", Framework + "/Controllers/SelectControler.aspx");
	
			ShowPivotInList = Boolean.Parse (ReadConfigValue ("ShowPivotInList", "false"));
			ApplicationTitle = ReadConfigValue ( "ApplicationName", "Enterprise Application" );

			ADBaseForExistingUsers = ReadConfigValue ( "ADBaseForExistingUsers", null );
			AzManADKey = ReadConfigValue ("AzManADKey", null);

			SuperUserName = ReadConfigValue ("SuperUserName", null);
			SuperUserPassword = ReadConfigValue ("SuperUserPassword", null);
			SuperUserDomain = ReadConfigValue ("SuperUserDomain", null);
			ReleaseMode = Boolean.Parse(  ReadConfigValue ( "ReleaseMode", "false") );
			LegacyProfile = Boolean.Parse ( ReadConfigValue("LegacyProfile", "false") );
			DomainName = ReadConfigValue ( "ADDomainName", null );
			RoleAdministrator = ReadConfigValue ("RoleAdministrator", "Administrator");
			RoleDistribuitor = ReadConfigValue ("RoleDistribuitor", "Distributor");
			RoleVanzari = ReadConfigValue ("RoleVanzari", "Sales");
			RoleLogistica = ReadConfigValue ("RoleLogistica", "Logistic");
			RoleFinanciar = ReadConfigValue ("RoleFinanciar", "Financial");
			RoleForecastAdministrator = ReadConfigValue ("RoleForecastAdministrator", "ForecastAdministrator");
			WebHeaderHeight = Int32.Parse ( ReadConfigValue ("WebHeaderHeight", "200") );
			MetadataDirectory = ReadConfigValue ("MetadataDirectory", @"C:\Metadata\");
			// Guarantees a trailing separator so file names can be appended directly, for example
			// turning C:\Meta into C:\Meta\ on Windows.
			if (!MetadataDirectory.EndsWith ("" + Path.DirectorySeparatorChar))
			{
				MetadataDirectory = MetadataDirectory + Path.DirectorySeparatorChar;
			}

			CustomQueryFilePath = ReadConfigValue ("CustomQueryFilePath", @"c:\CustomQueryFile.xml");
			DefaultProfileUserName = ReadConfigValue ("DefaultProfileUserName", "Profile");
			WorkflowPanelRefreshSeconds = Int32.Parse ( ReadConfigValue ("WorkflowPanelRefreshSeconds", "300") );
		}
		
		
		/// <summary>
		/// Not cached: every get reads appSettings again, returning MissingControlPage when
		/// DefaultPage is not set.
		/// </summary>
		public static string DefaultPage
		{
			get
			{
				return ReadConfigValue("DefaultPage", MissingControlPage);
			}
		}

		//Returns the difference in minutes, counting MinutesPerDay for each day of the interval
		public static double GetDateDiference(DateTime start, DateTime end,bool includeWeekends)
		{
			// Both ends are reduced to calendar dates and the later one is moved to the next
			// midnight, so whole days are counted inclusively and time of day is ignored: Monday
			// 10:00 to Wednesday 09:00 becomes Monday to Thursday, 3 days, 3 × 480 = 1440 minutes,
			// and two times on the same day give 480.
			DateTime startDate=(start>end?end:start).Date;
			DateTime endDate=(start<end?end:start).Date;
			endDate=endDate.AddDays(1);
			TimeSpan difference=endDate-startDate;
			// Ordering the ends above loses the direction, so the sign is kept separately: a start
			// after the end yields a negative result, such as -1440 for the reversed example.
			int signForStart=start<=end?1:-1;
			if(includeWeekends)
			{
				return difference.Minutes<0?0:signForStart*difference.Days* MinutesPerDay;
			}
			else
			{
				int iDays=0;
				// Counts weekdays from the earlier date up to, but not including, the day after
				// the later one: Friday to Monday visits Friday, Saturday, Sunday and Monday,
				// counts 2, and returns 960.
				while(startDate<endDate)
				{
					if(startDate.DayOfWeek!=DayOfWeek.Saturday && startDate.DayOfWeek!=DayOfWeek.Sunday)
					{
						iDays++;
					}
					startDate=startDate.AddDays(1);
				}
				return signForStart*iDays*MinutesPerDay;
			}

		}

		/// <summary>
		/// Without weekends it moves one calendar day at a time in the direction of days, counting
		/// only days that land on a weekday and keeping the time of day; Friday plus 1 skips
		/// Saturday and Sunday and returns Monday, and days of 0 returns startDate unchanged even
		/// on a weekend.
		/// </summary>
		public static DateTime AddDaysToDate(DateTime startDate,int days,bool includeWeekends)
		{
			if(includeWeekends)
			{
				return startDate.AddDays(days);
			}
			else
			{
				int iCount=0;
				int sign=days<0?-1:1;
				DateTime tempDate=startDate;
				while(iCount!=days)
				{
					tempDate=tempDate.AddDays(sign);
					if(tempDate.DayOfWeek!=DayOfWeek.Saturday && tempDate.DayOfWeek!=DayOfWeek.Sunday)
					{
						iCount+=sign;
					}
				}
				return tempDate; 
			}
		}

		/// <summary>
		/// Same stepping as AddDaysToDate but per minute: only minutes whose new timestamp falls on
		/// a weekday count, so Friday 23:59 plus 2 passes over the weekend and returns Monday
		/// 00:01, and each weekend crossed costs 2880 loop passes.
		/// </summary>
		public static DateTime AddMinutesToDate(DateTime startDate,int minutes,bool includeWeekends)
		{
			if(includeWeekends)
			{
				return startDate.AddMinutes(minutes);
			}
			else
			{
				int iCount=0;
				int sign=minutes<0?-1:1;
				DateTime tempDate=startDate;
				while(iCount!=minutes)
				{
					tempDate=tempDate.AddMinutes(sign);
					if(tempDate.DayOfWeek!=DayOfWeek.Saturday && tempDate.DayOfWeek!=DayOfWeek.Sunday)
					{
						iCount+=sign;
					}
				}
				return tempDate; 
			}
		}

		/// <summary>
		/// A key missing from appSettings yields defaultValue, which may be null; a key that is
		/// present is returned exactly as written.
		/// </summary>
		public static string ReadConfigValue (string name, string defaultValue)
		{
			string strValue = ConfigurationManager.AppSettings[name];
			if (strValue != null)
			{
				return strValue;
			}
			else
			{
				return defaultValue;
			}
		}
	}
}
