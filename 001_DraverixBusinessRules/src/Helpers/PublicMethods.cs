/*
 * Declares an empty class with only a public parameterless constructor.
 */
namespace Draverix.BusinessRules.Helpers
{
	public class PublicMethods
	{
		public PublicMethods()
		{}
	}
}
