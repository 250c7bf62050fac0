namespace Draverix.SystemFrameworks.Security
{
	/// <summary>
	/// A component which needs data activation will need an implementation of this interface.
	/// </summary>
	public interface IActivation
	{
		/// <summary>
		/// Maps the raw bytes of an installation code to the raw bytes of an activation code.
		/// </summary>
		byte[] GetActivationCode( byte[] installationCode );
	}
}
