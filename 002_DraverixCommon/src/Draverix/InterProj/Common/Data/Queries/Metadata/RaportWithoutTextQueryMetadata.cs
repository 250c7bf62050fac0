using System;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_Raport view, as RaportQueryMetadata has them: the statements select every member
	/// but Text and Available, which they use only to filter.
	/// </summary>
	[Serializable]
	public class RaportWithoutTextQueryMetadata : RaportQueryMetadata
	{
	}
}
