/*
 * Describes a command parameter by name, type, size, value, scale and precision, and stores these
 * descriptions in a string-keyed dictionary. Type is an object, so it can hold values of either
 * provider's type enum, such as SqlDbType or OracleType.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace Draverix.DataAccess.SQLStatements
{
	public class ParameterDefinition
	{
		public string Name;
		public object Type;
		public int Size;
		public object Value;

		public byte Scale;

		/// <summary>
		/// Specifies the maximum number of digits to be stored for the value. Only used as output paramter.
		/// </summary>
		public byte Precision;

		public ParameterDefinition()
		{
		}

		/// <summary>
		/// Delegates with size 0 and a null value; the name check runs only in debug builds, after
		/// the fields are set.
		/// </summary>
		public ParameterDefinition( string parameterName, object parameterType): this(parameterName, parameterType, 0, null)
		{
			Debug.Assert( parameterName != null && parameterName.Length > 0, "Invalid parameter name in QueryStatement.");
		}

		public ParameterDefinition( string parameterName, object parameterType, int size, object value)
		{
			Name = parameterName;
			Type = parameterType;
			Size = size;
			Value = value;
		}
	}

	public class ParameterDefinitionDictionary : DictionaryBase
	{
		public void Add( string key, ParameterDefinition pi)
		{
			// The inner Hashtable throws ArgumentException on a duplicate key.
			Dictionary.Add( key, pi);
		}

		public void Remove( string key)
		{
			Dictionary.Remove( key);
		}

		public ParameterDefinition this[ string key]
		{
			get
			{
				// A missing key returns null instead of throwing.
				return (ParameterDefinition)Dictionary[ key];
			}
			set
			{
				Dictionary[ key] = value;
			}
		}

		public bool Contains( string key)
		{
			return Dictionary.Contains( key);
		}

		/// <summary>
		/// Gives the same answer as Contains, since both query the same inner Hashtable.
		/// </summary>
		public bool ContainsKey( string key)
		{
			return InnerHashtable.ContainsKey( key);
		}

		public bool ContainsValue( ParameterDefinition pi)
		{
			return InnerHashtable.ContainsValue( pi);
		}

		/// <summary>
		/// Returns a copy in Hashtable order, not insertion order; later changes to the dictionary
		/// do not affect the array.
		/// </summary>
		public string[] Keys
		{
			get
			{
				string[] keys = new string[ this.Count];
				InnerHashtable.Keys.CopyTo( keys, 0);
				return keys;
			}
		}

		public ParameterDefinition[] Values
		{
			get
			{
				ParameterDefinition[] values = new ParameterDefinition[ this.Count];
				InnerHashtable.Values.CopyTo( values, 0);
				return values;
			}
		}

		/// <summary>
		/// DictionaryBase calls this before it changes entries, so a null or
		/// non-ParameterDefinition value, or a non-string key, throws ArgumentException and nothing
		/// is stored.
		/// </summary>
		protected override void OnValidate( object key, object value)
		{
			if (!typeof( ParameterDefinition).IsInstanceOfType( value))
				throw new ArgumentException( "Invalid value type. Expected 'ParameterDefinition' type.");

			if (key.GetType() != typeof( string))
				throw new ArgumentException( "Invalid non-number key.");
		}
	}
}
