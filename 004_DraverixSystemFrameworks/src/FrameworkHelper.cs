/*
 * Reads the SP value under the .NET Framework 1.1 setup key in the local machine registry and
 * reports whether it equals 1; when the key is reported missing, the method throws an
 * ApplicationException instead.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

using Draverix.SystemFrameworks.Win32;

namespace Draverix.SystemFrameworks
{
	public class FrameworkHelper
	{
		//this is a utility class and there is no need to instanciate it
		private FrameworkHelper()
		{
		}

		#region SERVICE_PACK_1_DETECTION

		//detecting if service pack 1 is installed
		public static bool IsNetFramework_1_1_ServicePack_1_Installed()
		{
			try 
			{
				Object oValue = RegistryWrapper.ReadRegistry(
					Microsoft.Win32.Registry.LocalMachine,
					@"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322",
					@"SP");

				if( null != oValue  )
				{
					try
					{
						// Only a value whose text parses to 1 gives true; any other integer, a
						// null value, or non-numeric text (logged by the catch below) falls
						// through to false.
						if( 1 == int.Parse(oValue.ToString()) )
						{
							return true;
						}
					}
					catch( FormatException )
					{
						Trace.WriteLine( "Expected value for SP is int : current value : " 
							+ oValue.ToString());
					}				
				}
			}
			catch( RegistryKeyNotExistent )
			{
				throw new ApplicationException( "Current framework version is not 1.1" );
			}
			return false;
		}
		#endregion

    }
	
}
