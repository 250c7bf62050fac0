namespace Draverix.SystemFrameworks.EmailManagement
{
	/// <summary>
	/// The authentication type for the mail client: Anonymous or NTLM
	/// </summary>
	public enum AuthenticationType
	{
		/// <summary>
		/// The values are explicit and 1 is unused. Keep these numbers fixed.
		/// </summary>
		Anonymous = 0, NTLM = 2
	}
}
