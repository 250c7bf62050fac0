/*
 * Holds how a filter is defined: its kind plus, depending on that kind, a list definition, a
 * lookup definition or a none flag. Each setter stores its value and switches the kind, so the
 * kind always reflects the last property set.
 */
using System;

namespace Draverix.Common.Data
{
	[Serializable()]
	public class FilterDefinition
	{
		public static readonly FilterDefinition NotSupported = new FilterDefinition(FilterDefinitionType.NotSupported);

		private FilterDefinitionType _FilterDefinitionType;
		private ListDefinition _ListDefinition;
		private LookupDefinition _LookupDefinition;
		private bool _NoneDefinition;

		public FilterDefinition(FilterDefinitionType filterDefinitionType)
		{
			this._FilterDefinitionType = filterDefinitionType;
		}

		public FilterDefinitionType FilterDefinitionType
		{
			get
			{
				return this._FilterDefinitionType;
			}
		}

		public ListDefinition ListDefinition
		{
			get
			{
				return this._ListDefinition;
			}

			// The lookup and none values already stored are kept, so a later read of them may not
			// match FilterDefinitionType.
			set
			{
				this._ListDefinition = value;
				this._FilterDefinitionType = FilterDefinitionType.List;
			}
		}

		public LookupDefinition LookupDefinition
		{
			get
			{
				return this._LookupDefinition;
			}

			set
			{
				this._LookupDefinition = value;
				this._FilterDefinitionType = FilterDefinitionType.Lookup;
			}
		}

		public bool NoneDefinition
		{
			get
			{
				return this._NoneDefinition;
			}

			// Setting false still switches the kind to None.
			set
			{
				this._NoneDefinition = value;
				this._FilterDefinitionType = FilterDefinitionType.None;
			}
		}
	}
}
