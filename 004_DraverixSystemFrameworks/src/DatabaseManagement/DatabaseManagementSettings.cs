/*
 * Holds the database connection string, provider type, concurrency type and sequence cache size.
 * The public getters are read-only, and because the setters are internal, only code in this
 * assembly can fill the values.
 */
using System;

using Draverix.SystemFrameworks.Definitions;

namespace Draverix.SystemFrameworks.DatabaseManagement
{
	/// <summary>
	/// The database settings that DatabaseSectionHandler reads.
	/// </summary>
	public class DatabaseManagementSettings
	{
		public string ConnectionString
		{
			get{ return connectionString; }
		}

		public ProviderType ProviderType
		{
			get{ return providerType; }
		}

		public ConcurrencyType ConcurrencyType
		{
			get{ return concurrencyType; }
		}

		public int SequenceSizeCached
		{
			get{ return sequenceSizeCached; }
		}

		/// <summary>
		/// A fresh instance has a null connection string, a sequence cache size of zero and the
		/// zero value of each enum until the setters run.
		/// </summary>
		public DatabaseManagementSettings()
		{
		}

		internal void SetConnectionString(string connectionString)
		{
			this.connectionString = connectionString;
		}

		internal void SetProviderType(ProviderType providerType)
		{
			this.providerType = providerType;
		}

		internal void SetConcurrencyType(ConcurrencyType concurrencyType)
		{
			this.concurrencyType = concurrencyType;
		}

		internal void SetSequenceSizeCached(int sequenceSizeCached)
		{
			this.sequenceSizeCached = sequenceSizeCached;
		}

		private string connectionString;
		private ProviderType providerType;
		private ConcurrencyType concurrencyType;
		private int sequenceSizeCached;
	}
}
