/*
 * Table metadata whose indexer resolves a member name through its own member definition
 * collection, created per instance and exposed read-only.
 */
using System;

namespace Draverix.Common.Data
{
	[Serializable]
	public class TableMetadata : BaseMetadata
	{
		public TableMemberDefinitionCollection MemberDefinitions
		{
			get { return memberDefinitions; }
		}

		public override MemberDefinitionBase this[String memberName]
		{
			get
			{
				return memberDefinitions[memberName];
			}
		}

		TableMemberDefinitionCollection memberDefinitions = new TableMemberDefinitionCollection();
	}
}
