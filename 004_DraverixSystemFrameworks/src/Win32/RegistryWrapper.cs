using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Draverix.SystemFrameworks.Win32
{	
	/// <summary>
	/// Summary description for RegistryWrapper.
	/// </summary>
	public class RegistryWrapper
	{
		private RegistryWrapper()
		{
		}

		/// <summary>
		/// Static method for writing value in registry
		/// </summary>
		/// <param name="parentKey">Super key from where the subkey step on.</param>
		/// <param name="subKey">Subkey where the data has to be updated.</param>
		/// <param name="valueName">The name of the valued in registry under subkey</param>
		/// <param name="value">Value that has to be updated in registry</param>
		public static void WriteRegistry(RegistryKey parentKey,string subKey,string valueName,object value)
		{
			// Opens the subkey for writing and creates it, including any missing parent keys, when
			// absent.
			try
			{
				//method signature:OpenSubKey(<string key>,<boolean writable>) throws ArgumentException
				RegistryKey rkSubKey = parentKey.OpenSubKey(subKey,true);
				
				//on the app locally does not exist such a path.
				if (rkSubKey == null)
					rkSubKey = parentKey.CreateSubKey(subKey);
				
				// The registry value kind follows the runtime type: int is stored as DWord, string
				// as String.
				rkSubKey.SetValue(valueName,value);
				Trace.WriteLine(String.Format("Value:{0} for {1} is successfully written.",value,valueName));
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error occurs in writeRegistry" + ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// Static method for reading a specific value in registry
		/// </summary>
		/// <param name="parentKey">Super key from where the subkey step on.</param>
		/// <param name="subKey">Subkey where the data has to be updated.</param>
		/// <param name="valueName">The name of the valued in registry under subkey</param>
		public static object ReadRegistry(RegistryKey parentKey,string subKey,string valueName)
		{
			try
			{
				
				//method signature:OpenSubKey(<string key>,<boolean writable>) throws ArgumentException
				RegistryKey rkSubKey = parentKey.OpenSubKey(subKey,false);
				
				// A missing subkey raises RegistryKeyNotExistent. A missing value under an
				// existing subkey returns null.
				if (rkSubKey == null)
					throw new RegistryKeyNotExistent("The registry key doesn't exist");

				return rkSubKey.GetValue(valueName);
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error occurs in ReadRegistry" + ex.Message);
				throw ex;
			}
		}
	}

	/// <summary>
	/// Thrown by ReadRegistry when the subkey does not exist. It is also caught and traced there
	/// before being rethrown.
	/// </summary>
	public class RegistryKeyNotExistent:ApplicationException
	{
		public RegistryKeyNotExistent(String message):base(message)
		{}

	} 
}
