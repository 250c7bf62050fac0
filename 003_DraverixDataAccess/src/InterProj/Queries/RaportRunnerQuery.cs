/*
 * Runs a caller-supplied QueryStatement against the database and returns the rows as a
 * GenericDataTable, optionally binding named report parameters. Callers must set QueryStatement
 * and Metadata before calling any Get method, because each method reads them at call time. Each
 * Get method first validates the name and value lists with CheckParameters, then opens a
 * QueryRunner in a using block, binds the parameters by index and executes with the metadata. The
 * paging variants apply the metadata's ordering and pass a filter and the StartRecord and
 * NoRecords range. The unpaged variant passes a null filter and no range.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Draverix.DataAccess;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.Common.Data;


using Draverix.DataAccess.Transactions;
using Draverix.SystemFrameworks;
using Draverix.DataAccess.InterProj.Queries.Definitions;

namespace Draverix.DataAccess.InterProj.Queries {
	[Transaction(TransactionOption.Supported)]
	public class RaportRunnerQuery : BaseQuery {
		/// <summary>
		/// Set from outside and read unchecked; it is passed both to the ordering step and to
		/// QueryRunner.Execute.
		/// </summary>
		QueryMetadata metadata;
		QueryStatement queryStatement;

		public QueryMetadata Metadata
		{
			get {return metadata;}
			set {metadata = value;}
		}

		public QueryStatement QueryStatement
		{
			get {return queryStatement;}
			set {queryStatement = value;}
		}


		/// <summary>
		/// Setam parametrii querry-ului;
		/// </summary>
		/// <param name="qr">QueryRunner</param>
		/// <param name="reportParametersNames">Numele parametrilor</param>
		/// <param name="reportParametersValues">Valoarea parametrilor</param>
		private void SetReportParameters(QueryRunner qr, StringCollection reportParametersNames, ArrayList reportParametersValues)
		{
			// A null or empty names list binds nothing. The values list is indexed in step with
			// it, which relies on CheckParameters having already matched the two counts.
			if(reportParametersNames != null && reportParametersNames.Count > 0)
			{
				for(int i = 0; i < reportParametersNames.Count; i++)
				{
					// Pairs names and values by position: names ["a","b"] with values [1,2] bind
					// a=1 and b=2.
					qr.SetParameter(reportParametersNames[i], reportParametersValues[i]);
				}
			}
		}

		/// <summary>
		/// Verifica numele si valorile parametrilor;
		/// </summary>
		/// <param name="reportParametersNames"></param>
		/// <param name="reportParametersValues"></param>
		private void CheckParameters(StringCollection reportParametersNames, ArrayList reportParametersValues)
		{
			// Rejects the case where exactly one of the two lists is null.
			if((reportParametersNames != null && reportParametersValues == null) ||
				(reportParametersNames == null && reportParametersValues != null))
			{
				throw new ArgumentException("Parameters values and names must be both null or both different than null");
			}

			// A null list counts as zero, so two null lists pass the count check and skip the
			// loop.
			int countParamNames	= (reportParametersNames  != null ? reportParametersNames.Count : 0);
			int countParamValues = (reportParametersValues != null ? reportParametersValues.Count : 0);

			if(countParamNames != countParamValues)
			{
				throw new ArgumentException ("The number of parameters names is different than the number of values");
			}

			// Every name must be non-empty and every value non-null.
			for(int i = 0; i < countParamNames; i++)
			{
				Validate.NotNullAndNotEmpty("Parameter name is null or empty", reportParametersNames[i]);
				Validate.NotNull			("Parameter value is null", reportParametersValues[i]);
			}

		}


		public GenericDataTable GetAllDataForRaport(int idReport)
		{
			// Null lists mean no parameters are bound.
			return GetAllDataForRaport(idReport, null, null);
		}

		public GenericDataTable GetAllDataForRaportWithPaging(int idReport)
		{
			return GetAllDataForRaportWithPaging(idReport, null, null);
		}

        /// <summary>
        /// Used to return all the data corresponding to a Raport, using the filter, interval and ordering of the query.
        /// </summary>
        /// <param name="idReport">Reportul ce trebuie apelat.</param>
        /// <param name="reportParametersNames">Numele parametrilor</param>
        /// <param name="reportParametersValues">Valoarea parametrilor</param>
        /// <returns></returns>
        public GenericDataTable GetAllDataForRaportWithPaging(int idReport, StringCollection reportParametersNames, ArrayList reportParametersValues)
        {
            // Validation runs before the runner is created, so mismatched lists throw before any
            // query executes.
            CheckParameters(reportParametersNames, reportParametersValues);

            QueryMetadata metadata = this.Metadata;
            GenericDataTable gdt = null;

            RaportSQLStatement rqs = RaportSQLStatementFactory.GetSelectStatement();
            // Takes the filter from the Filter property and the page bounds from StartRecord and
            // NoRecords. The using block disposes the runner once Execute returns.
            using (QueryRunner qr = new QueryRunner(ApplyOrderByToQueryStatement(QueryStatement, metadata), Filter, StartRecord, NoRecords))
            {
                SetReportParameters(qr, reportParametersNames, reportParametersValues);
                gdt = qr.Execute(metadata);
            }
            return gdt;
        }


		public GenericDataTable GetAllDataForRaport(int idReport, StringCollection reportParametersNames, ArrayList reportParametersValues)
		{
			CheckParameters(reportParametersNames, reportParametersValues);

			QueryMetadata metadata		= this.Metadata;
			GenericDataTable gdt		= null;

			// Uses no filter and no paging range, and unlike the paging variants it runs the
			// statement without applying ordering.
			using(QueryRunner qr		= new QueryRunner(QueryStatement, null))
			{
				SetReportParameters(qr, reportParametersNames, reportParametersValues);
				gdt						= qr.Execute(metadata);
			}

			return gdt;
		}

		/// <summary>
		/// Same flow as the three-argument paging overload, except that the filter comes from the
		/// caller instead of the Filter property.
		/// </summary>
		public GenericDataTable GetAllDataForRaportWithPaging(int idReport, StringCollection reportParametersNames, ArrayList reportParametersValues, Filter filter)
		{
			CheckParameters(reportParametersNames, reportParametersValues);

			QueryMetadata metadata		= this.Metadata;
			GenericDataTable gdt		= null;

			QueryStatement qs			= QueryStatement;
			RaportSQLStatement rqs		= RaportSQLStatementFactory.GetSelectStatement();

			using(QueryRunner qr		= new QueryRunner(ApplyOrderByToQueryStatement(qs, metadata), filter, StartRecord, NoRecords))
			{
				SetReportParameters(qr, reportParametersNames, reportParametersValues);

				gdt					= qr.Execute(metadata);
			}

			return gdt;
		}



		/// <summary>
		/// Metadata and QueryStatement start out null and must be assigned before use.
		/// </summary>
		public RaportRunnerQuery()
		{
		}
	}
}
