/*
 * Ways a member's filter can be defined, with explicit codes from NotSupported (0) to Lookup (3).
 */
namespace Draverix.Common.Data
{
	public enum FilterDefinitionType
	{
		NotSupported = 0,
        None = 1,
        List = 2,
        Lookup = 3
	}
}
