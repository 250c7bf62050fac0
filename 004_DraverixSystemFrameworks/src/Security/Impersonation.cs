/*
 * Runs code under another Windows account for the lifetime of an instance. The constructor logs
 * the user on interactively through LogonUser, duplicates the token at impersonation level and
 * impersonates it through WindowsIdentity, and throws if any step fails. Dispose, typically from a
 * using block, undoes the impersonation and closes both token handles. The finalizer closes the
 * handles but does not undo the impersonation.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Draverix.SystemFrameworks.Security
{
	public class Impersonation : IDisposable
	{

		private bool IsImpersonated = false;
		private IntPtr token = IntPtr.Zero;
		private IntPtr tokenDuplicate = IntPtr.Zero;
		private WindowsImpersonationContext impersonationContext;

		private enum LogonTypes: int
		{
			LOGON32_PROVIDER_DEFAULT	  = 0,
			LOGON32_LOGON_INTERACTIVE     = 2,
			LOGON32_LOGON_NETWORK         = 3,
			LOGON32_LOGON_BATCH           = 4,
			LOGON32_LOGON_SERVICE         = 5,
			LOGON32_LOGON_UNLOCK          = 7,
			LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
			LOGON32_LOGON_NEW_CREDENTIALS   = 9,
		}

		private enum SecurityImpersonationLevel: int
		{
			SecurityAnonymous	  = 0,
			SecurityIdentification= 1,
			SecurityImpersonation = 2,
			SecurityDelegation    = 3, 
		}

		public const int LOGON32_LOGON_INTERACTIVE = 2;
		public const int LOGON32_LOGON_BATCH = 4;
		public const int LOGON32_LOGON_NEWCREDENTIALS = 9;
	
		public const int LOGON32_PROVIDER_DEFAULT = 0; 


		[DllImport("Kernel32.dll")]
		public static extern int GetLastError(); 
  
		[DllImport("advapi32.dll", CharSet=CharSet.Auto)]
		public static extern int LogonUser(
			string lpszUserName, 
			string lpszDomain, 
			string lpszPassword,
			int dwLogonType, 
			int dwLogonProvider, 
			ref IntPtr phToken 
			);

		[DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)] 
		public extern static int DuplicateToken(
			IntPtr hToken,
			int impersonationLevel,  
			ref IntPtr hNewToken
			);  

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]  
		public static extern bool CloseHandle(IntPtr handle);
  
		/// <summary>
		/// All three arguments must be non-empty, or ApplicationException is thrown. LogonUser and
		/// DuplicateToken return nonzero on success, and a zero from either makes this method
		/// return false, which the constructor turns into an exception.
		/// </summary>
		private bool impersonateValidUser(String userName, String domain, String password)
		{
			if(userName == null || userName.Length == 0)
				throw new ApplicationException("Unable to impersonate, no username provided !");

			if(password == null || password.Length == 0)
				throw new ApplicationException("Unable to impersonate, no password provided !");

			if(domain == null || domain.Length == 0)
				throw new ApplicationException("Unable to impersonate, no domain provided !");

			token = new IntPtr(0);
			tokenDuplicate = new IntPtr(0);

			if(LogonUser(userName,
				domain, 
				password, 
				LOGON32_LOGON_INTERACTIVE, 
				LOGON32_PROVIDER_DEFAULT,
				ref token)!=0)
			{
				if(DuplicateToken(token, (int) SecurityImpersonationLevel.SecurityImpersonation, ref tokenDuplicate)!=0)
				{  
					// The identity wraps the duplicated token, and Impersonate switches the
					// current thread to that account until impersonationContext.Undo is called.
					WindowsIdentity tempWindowsIdentity = new WindowsIdentity(tokenDuplicate,null,WindowsAccountType.System,false);
					impersonationContext = tempWindowsIdentity.Impersonate(); 
    
					if(impersonationContext!=null)
						return true;
					else
						return false; 
				}
				else
					return false;
			}
			else
			{
				int ret = GetLastError();
				return false;
			}
		}

		private void undoImpersonation()
		{
			impersonationContext.Undo();
			IsImpersonated = false; 
		}

		public Impersonation(string username, string domain, string password)
		{
			if(impersonateValidUser(username,domain,password))
			{
				IsImpersonated = true;
			}
			else
			{
				// The message names the user and domain but shows stars in place of the password.
				throw new Exception("Cannot impersonate user [" + username + "] in domain [" + domain + "] using password [**********]" );
			}
		}


		/// <summary>
		/// IDisposable Implementation
		/// </summary>
		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// With disposing true the impersonation is undone first. The token handles are closed on
		/// both paths, from Dispose and from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing) 
		{
			if(disposing)
			{
				if (IsImpersonated) 
				{
					undoImpersonation(); 
				}
			}  
			CloseHandle(token); 
			CloseHandle(tokenDuplicate);    
		}

		~Impersonation()
		{
			Dispose(false);
		}
 	}
}
