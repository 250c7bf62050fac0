/*
 * Holds the error-handling settings as plain read-write properties with no validation. Mode starts
 * as ErrorManagementMode.On and UserApplicationDataFolder starts false. The other values keep
 * their type defaults, null for the strings and zero for the integers, until they are set.
 */
namespace Draverix.SystemFrameworks.ErrorManagement
{
	public class ErrorManagementSettings
	{
		public ErrorManagementSettings()
		{
		}

		private ErrorManagementMode _Mode = ErrorManagementMode.On;
		private string _OutputFile;
		private int   _MaximumLogSize;
		private int	  _LastErrorLength;
		private string _ReportUrl;

		private bool _userApplicationDataFolder = false;
		public ErrorManagementMode Mode
		{
			get
			{
				return _Mode;
			}
			set
			{
				_Mode = value;
			}
		}
		public string OutputFile
		{
			get	{ return _OutputFile; }
			set { _OutputFile = value; }
		}

		public int MaximumLogSize
		{
			get { return _MaximumLogSize; }
			set { _MaximumLogSize = value; }
		}

		public int LastErrorLength
		{
			get { return _LastErrorLength; }
			set { _LastErrorLength = value; }
		}

		public string ReportUrl
		{
			get { return _ReportUrl; }
			set { _ReportUrl = value; }
		}
		public bool UserApplicationDataFolder
		{

			get { return _userApplicationDataFolder; }
			set { _userApplicationDataFolder = value; }
		}
	}
}
