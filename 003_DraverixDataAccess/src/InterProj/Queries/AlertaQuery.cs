/*
 * Reads alert records by taking statements from SQLStatementFactory and running them through
 * QueryRunner. Results come back either as GenericDataTable objects shaped by a metadata object,
 * or as typed rows built from those tables or from a data reader. The list methods pass
 * this.Filter and an order applied by ApplyOrderByToQueryStatement, and the paging variant also
 * passes StartRecord and NoRecords from BaseQuery. The public array methods first load a table and
 * then map each DataRow through one of two private mappers, in table order. The single-alert
 * lookups read only the first reader row and throw DALRecordNotFound when there is none, while
 * GetAlertaDetails fills a typed DataSet from three result sets sent as one command.
 */
using System;
using System.Data;
using Draverix.Common.Data;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.InterProj.Queries.Definitions ;
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.InterProj.Common.Data.Queries.Row;

namespace Draverix.DataAccess.InterProj.Queries
{
	[Transaction( TransactionOption.Supported )]
    public class AlertaQuery : Draverix.DataAccess.SQLStatements.Queries.BaseQuery
	{

		/// <summary>
		/// Returneaza atributele tabelului sub forma unui nou dataset. Pentru a accesa valorile returnate, se va recurge la unbox
		/// </summary>
		/// <returns></returns>
    	public GenericDataTable GetAllAlerta()
		{
			// The same metadata object is used twice: to build the ordering applied to the
			// statement, and to tell Execute how to shape the returned table.
			AlertaQueryMetadata metadata = new AlertaQueryMetadata();
			GenericDataTable gdt = null;
			// The factory is given a type and its result is cast back to that type, so the cast
			// throws InvalidCastException if the factory returns any other statement class.
			AlertaSQLStatement statement = (AlertaSQLStatement)SQLStatementFactory.GetSelectStatement( typeof( AlertaSQLStatement ) );
			QueryStatement query = statement.GetAllAlerta;

			// The runner is disposed as soon as Execute returns, and the filled table is kept in
			// gdt.
			using ( QueryRunner queryRunner = new QueryRunner( ApplyOrderByToQueryStatement( query, metadata ), this.Filter ) )
			{
				gdt = queryRunner.Execute( metadata );
			}
			return gdt;
		}

        /// <summary>
        /// Returneaza o colectie de randuri specifice pentru detalii
        /// </summary>
        /// <returns>Colectia de randuri</returns>
        public AlertaQueryDataRow[] GetAlertaQueryRowsAll()
        {
            // Builds an array of exactly gdt.Rows.Count elements, so an empty result gives an
            // empty array rather than null.
            GenericDataTable gdt = GetAllAlerta();

            AlertaQueryDataRow[] rows  = new AlertaQueryDataRow[gdt.Rows.Count];
            int i = 0;
            foreach (DataRow currentRow in gdt.Rows)
            {
                // The i++ index fills slots in the order of the table rows, so the array keeps the
                // order applied by ApplyOrderByToQueryStatement.
                rows[i++] = this.TransformToTypedRow(currentRow);
            }

            return rows;
        }

        /// <summary>
		/// Returneaza atributele tabelului sub forma unui nou dataset. Pentru a accesa valorile returnate, se va recurge la unbox
		/// </summary>
		/// <returns></returns>
    	public GenericDataTable GetAllAlertaFull()
		{
			// Uses the full metadata and the AlertaFullSQLStatement, which give the wider column
			// set that TransformToTypedRowFull reads, including NextRunDate and DestinationEmails.
			AlertaFullQueryMetadata metadata = new AlertaFullQueryMetadata();
			GenericDataTable gdt = null;
			AlertaFullSQLStatement statement = (AlertaFullSQLStatement)SQLStatementFactory.GetSelectStatement( typeof( AlertaFullSQLStatement ) );
			QueryStatement query = statement.GetAllAlertaFull;

			using ( QueryRunner queryRunner = new QueryRunner( ApplyOrderByToQueryStatement( query, metadata ), this.Filter ) )
			{
				gdt = queryRunner.Execute( metadata );
			}
			return gdt;
		}

        /// <summary>
        /// Follows the same pipeline as GetAllAlertaFull with the same full metadata but a
        /// different statement, so its rows can go through the same full mapper.
        /// </summary>
        public GenericDataTable GetAllMissedAlerts()
        {
            AlertaFullQueryMetadata metadata = new AlertaFullQueryMetadata();
            GenericDataTable gdt = null;
            AlertaFullSQLStatement statement = (AlertaFullSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaFullSQLStatement));
            QueryStatement query = statement.GetAllMissedAlerts;

            using (QueryRunner queryRunner = new QueryRunner(ApplyOrderByToQueryStatement(query, metadata), this.Filter))
            {
                gdt = queryRunner.Execute(metadata);
            }
            return gdt;            
        }

        /// <summary>
        /// Loads the missed alerts and maps every row to a FullAlertaRow, giving an empty array
        /// when none are returned.
        /// </summary>
        public FullAlertaRow[] GetMissedAlerts()
        {
            return this.TransformDataTable(GetAllMissedAlerts());
        }


        /// <summary>
        /// Returneaza o colectie de randuri specifice pentru detalii
        /// </summary>
        /// <returns>Colectia de randuri</returns>
        public FullAlertaRow[] GetAlertaDetailsQueryRowsAll()
        {
            // Same mapping as GetMissedAlerts, applied to every alert from GetAllAlertaFull.
            return this.TransformDataTable(GetAllAlertaFull());
        }

        /// <summary>
        /// Shared by both full-row public methods, this allocates one slot per table row and fills
        /// them in row order.
        /// </summary>
        private FullAlertaRow[] TransformDataTable(GenericDataTable gdt)
        {
            FullAlertaRow[] rows = new FullAlertaRow[gdt.Rows.Count];
            int i = 0;
            foreach (DataRow currentRow in gdt.Rows)
            {
                rows[i++] = this.TransformToTypedRowFull(currentRow);
            }
            return rows;
        }

        /// <summary>
        /// Maps one row from the full query, choosing between two column groups by whether
        /// IdPOperation is DBNull. Convert.ToInt32 and Convert.ToDateTime throw
        /// InvalidCastException on DBNull, so every column read here without a null check must hold
        /// a value for the branch that reads it.
        /// </summary>
        private FullAlertaRow TransformToTypedRowFull(DataRow currentRow)
        {
            FullAlertaRow row = new FullAlertaRow();
            row.IdPK = Convert.ToInt32(currentRow[AlertaQueryMetadata.IdPK]);
            row.Nume = currentRow[AlertaQueryMetadata.Nume].ToString();
            row.Text = currentRow[AlertaQueryMetadata.Text].ToString();
            row.Tip = (AlertType)Convert.ToInt32(currentRow[AlertaQueryMetadata.Tip]);
            // The XML parameters are optional, so HasParameterXML and ParameterXML are assigned
            // only when the column holds a value and are otherwise left as the row object sets
            // them.
            if (DBNull.Value != currentRow[AlertaQueryMetadata.ParametersXML])
            {
                row.HasParameterXML = true;
                row.ParameterXML = currentRow[AlertaQueryMetadata.ParametersXML].ToString();
            }

            // When an operation id is present, the operation and entity ids and names are all read
            // and must be non-null. The scheduling columns are not read in that case.
            if (DBNull.Value != currentRow[AlertaQueryMetadata.IdPOperation])
            {
                row.HasIdPOperation = true;
                row.IdPOperation = Convert.ToInt32(currentRow[AlertaQueryMetadata.IdPOperation]);
                row.NumeOperatie = currentRow[AlertaQueryMetadata.NumeOperatie].ToString();
                row.IdPEntity = Convert.ToInt32(currentRow[AlertaQueryMetadata.IdPEntity]);
                row.NumeEntitate = currentRow[AlertaQueryMetadata.NumeEntitate].ToString();
            }
            else
            {
                // When there is no operation, the row is filled from MinutesInterval, StartDate
                // and NextRunDate instead, and all three must be non-null here.
                row.MinutesInterval = Convert.ToInt32(currentRow[AlertaQueryMetadata.MinutesInterval]);
                row.StartDate = Convert.ToDateTime(currentRow[AlertaQueryMetadata.StartDate]);
                // Only NextRunDate is converted to UTC, while StartDate is kept as read.
                // ToUniversalTime treats a value whose Kind is Unspecified or Local as local time,
                // so on a server at UTC+2 a stored 10:00 becomes 08:00.
                row.NextRunDate = Convert.ToDateTime(currentRow[AlertaFullQueryMetadata.NextRunDate]).ToUniversalTime();
                row.HasIdPOperation = false;
            }

            // The assembly and type names are copied independently, so a row may carry either one,
            // both or neither.
            if (DBNull.Value != currentRow[AlertaQueryMetadata.FullAssemblyName])
            {
                row.FullAssemblyName = currentRow[AlertaQueryMetadata.FullAssemblyName].ToString();
            }
            if (DBNull.Value != currentRow[AlertaQueryMetadata.FullTypeName])
            {
                row.FullTypeName = currentRow[AlertaQueryMetadata.FullTypeName].ToString();
            }
            
            // Unlike the neighbouring columns, this one is not checked for DBNull first. The
            // string form is handed to SetDestinationEmailAsString to split into addresses.
            row.SetDestinationEmailAsString(currentRow[AlertaFullQueryMetadata.DestinationEmails].ToString());
            
            // The filter id, name and text are taken together: once IdFiltru has a value,
            // NumeFiltru and Filtru are read as well.
            if (DBNull.Value != currentRow[AlertaQueryMetadata.IdFiltru])
            {
                row.HasFiltru = true;
                row.IdFiltru = Convert.ToInt32(currentRow[AlertaQueryMetadata.IdFiltru]);
                row.NumeFiltru = currentRow[AlertaQueryMetadata.NumeFiltru].ToString();
                row.Filtru = currentRow[AlertaQueryMetadata.Filtru].ToString();
            }
            else
            {               
                // HasFiltru is set explicitly in both branches, so callers can rely on it to tell
                // whether the filter fields were filled.
                row.HasFiltru = false;
            }

            return row;
        }
        
        /// <summary>
        /// Maps a row from the basic query for GetAlertaQueryRowsAll. Entity and operation ids are
        /// converted without null checks, so every row must have both, and only the filter columns
        /// are optional.
        /// </summary>
        private AlertaQueryDataRow TransformToTypedRow(DataRow currentRow)
        {
            AlertaQueryDataRow row = new AlertaQueryDataRow();
            row.IdPK = Convert.ToInt32(currentRow[AlertaQueryMetadata.IdPK]);
            row.IdPEntity = Convert.ToInt32(currentRow[AlertaQueryMetadata.IdPEntity]);
            row.NumeEntitate = currentRow[AlertaQueryMetadata.NumeEntitate].ToString();
            row.IdPOperation = Convert.ToInt32(currentRow[AlertaQueryMetadata.IdPOperation]);
            row.NumeOperatie = currentRow[AlertaQueryMetadata.NumeOperatie].ToString();
            if (DBNull.Value != currentRow[AlertaQueryMetadata.IdFiltru])
            {
                row.HasFiltru = true;
                row.IdFiltru = Convert.ToInt32(currentRow[AlertaQueryMetadata.IdFiltru]);
                row.NumeFiltru = currentRow[AlertaQueryMetadata.NumeFiltru].ToString();
                row.Filtru = currentRow[AlertaQueryMetadata.Filtru].ToString();
            }
            else
            {
                row.HasFiltru = false;
            }
            row.Nume = currentRow[AlertaQueryMetadata.Nume].ToString();
            row.Text = currentRow[AlertaQueryMetadata.Text].ToString();
            row.Tip = (AlertType)Convert.ToInt32(currentRow[AlertaQueryMetadata.Tip]);
            return row;
        }

        /// <summary>
        /// Returneaza atributele tabelului sub forma unui nou dataset. Pentru a accesa valorile returnate, se va recurge la unbox
        /// </summary>
        /// <returns></returns>
        public GenericDataTable GetAllAlertaWithPaging()
        {
            // Same statement and metadata as GetAllAlerta. The difference is that the runner also
            // receives StartRecord and NoRecords, so the returned table holds only that window of
            // the ordered and filtered result.
            AlertaQueryMetadata metadata = new AlertaQueryMetadata();
            GenericDataTable gdt = null;
            AlertaSQLStatement statement = (AlertaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaSQLStatement));
            QueryStatement query = statement.GetAllAlerta;

            using (QueryRunner queryRunner = new QueryRunner(ApplyOrderByToQueryStatement(query, metadata), this.Filter, this.StartRecord, this.NoRecords))
            {
                gdt = queryRunner.Execute(metadata);
            }
            return gdt;
        }

        /// <summary>
        /// obtine datele unei alerte dupa id
        /// </summary>
        /// <param name="alertaID">id-ul alertei</param>
        /// <returns>un obiect cu datele alertei</returns>
        public AlertaQueryDataRow GetAlertaById(int alertaID)
        {
            // The metadata is used here only to look up column names, both for the parameter name
            // and for the reader ordinals.
            AlertaQueryMetadata metadata = new AlertaQueryMetadata();

            AlertaQueryDataRow alertaRow = null;
            AlertaSQLStatement statement = (AlertaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaSQLStatement));

            // The filter argument is null, so only the id parameter restricts the rows.
            using (QueryRunner queryRunner = new QueryRunner(statement.GetAlertaById, null))
            {
                // The parameter is named after the IdPK column, so the GetAlertaById statement
                // must use that same name for its placeholder.
                queryRunner.SetParameter(metadata[AlertaQueryMetadata.IdPK].ColumnName, alertaID);

                IDataReader dr = queryRunner.Execute();

                // All ordinals are looked up before Read. GetOrdinal throws
                // IndexOutOfRangeException if the statement does not return one of these columns,
                // even on an empty result.
                int idAlertaOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.IdPK].ColumnName);
                int NumeOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.Nume].ColumnName);
                int TipOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.Tip].ColumnName);
                int AutorOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.Autor].ColumnName);
                int TextOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.Text].ColumnName);
                int IdEntityOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.IdPEntity].ColumnName);
                int NumeEntitateOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.NumeEntitate].ColumnName);
                int IdOperationOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.IdPOperation].ColumnName);
                int NumeOperatieOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.NumeOperatie].ColumnName);

                int IdFiltruOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.IdFiltru].ColumnName);
                int NumeFiltruOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.NumeFiltru].ColumnName);
                int MinutesIntervalOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.MinutesInterval].ColumnName);
                int StartDateOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.StartDate].ColumnName);
                int AssemblyNameOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.FullAssemblyName].ColumnName);
                int TypeNameOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.FullTypeName].ColumnName);
                

                // Only the first row is read and any further rows are ignored. If there is no row
                // at all, DALRecordNotFound is thrown, so a successful call never returns null.
                if (dr.Read())
                {
                    alertaRow = new AlertaQueryDataRow();
                    // The typed getters throw on DBNull, so id, name, type, author, text, entity
                    // and operation values are all required for this statement.
                    alertaRow.IdPK = dr.GetInt32(idAlertaOrdinal);
                    alertaRow.Nume = dr.GetString(NumeOrdinal);
                    alertaRow.Tip = (AlertType)dr.GetInt32(TipOrdinal);
                    alertaRow.Autor = dr.GetInt32(AutorOrdinal);
                    alertaRow.Text = dr.GetString(TextOrdinal);
                    alertaRow.IdPEntity = dr.GetInt32(IdEntityOrdinal);
                    alertaRow.NumeEntitate = dr.GetString(NumeEntitateOrdinal);
                    alertaRow.IdPOperation = dr.GetInt32(IdOperationOrdinal);
                    alertaRow.NumeOperatie = dr.GetString(NumeOperatieOrdinal);
                    // The schedule, assembly and type columns are optional. When they are null the
                    // matching properties are simply left unassigned.
                    if (!dr.IsDBNull(MinutesIntervalOrdinal))
                        alertaRow.MinutesInterval = dr.GetInt32(MinutesIntervalOrdinal);
                    if (!dr.IsDBNull(StartDateOrdinal))
                        alertaRow.StartDate = dr.GetDateTime(StartDateOrdinal);
                    if (!dr.IsDBNull(AssemblyNameOrdinal))
                        alertaRow.FullAssemblyName = dr.GetString(AssemblyNameOrdinal);
                    if (!dr.IsDBNull(TypeNameOrdinal))
                        alertaRow.FullTypeName = dr.GetString(TypeNameOrdinal);
                   
                    // NumeFiltru is read only when IdFiltru has a value, and in that case it is
                    // expected to be non-null. The Filtru text is not read by this method.
                    if (!dr.IsDBNull(IdFiltruOrdinal))
                    {
                        alertaRow.IdFiltru = dr.GetInt32(IdFiltruOrdinal);
                        alertaRow.NumeFiltru = dr.GetString(NumeFiltruOrdinal);
                        alertaRow.HasFiltru = true;
                    }
                    else
                        alertaRow.HasFiltru = false;


                }
                else
                    throw new DALRecordNotFound("Inregistrarea nu a fost gasita in baza de date, tabela Alerta.");
            }

            return alertaRow;
        }



        /// <summary>
        /// Returneaza id-ul alertei asociata operatiei si entitatii primite
        /// </summary>
        /// <param name="idPEntity">id-ul entitatii</param>
        /// <param name="idPOperation">id-ul operatiei</param>
        /// <returns></returns>
        public int GetIdAlertaByOperationAndEntity(int idPEntity, int idPOperation)
        {
            // Looks up a single alert id through a scalar query, with both parameters named after
            // their metadata columns.
            Object result;
            AlertaQueryMetadata metadata = new AlertaQueryMetadata();
            AlertaSQLStatement statement = (AlertaSQLStatement)SQLStatementFactory.GetSelectStatement( typeof( AlertaSQLStatement ) );
            QueryStatement query = statement.GetIdAlertaByOperationAndEntity;
            using ( QueryRunner queryRunner = new QueryRunner( query ) )
            {
                queryRunner.SetParameter(metadata[AlertaQueryMetadata.IdPEntity].ColumnName, idPEntity);
                queryRunner.SetParameter(metadata[AlertaQueryMetadata.IdPOperation].ColumnName, idPOperation);
                result = queryRunner.ExecuteScalar();
            }
            // The scalar is converted by parsing its string form, so a boxed 42 becomes "42" and
            // then 42. A result whose text is not an integer throws FormatException.
            return int.Parse(result.ToString());
        }



        /// <summary>
        /// obtine datele unei alerte dupa id
        /// </summary>
        /// <param name="alertaID">id-ul alertei</param>
        /// <returns>un obiect cu datele alertei</returns>
        public AlertaQueryDataRow GetAlertaByIdFromTable(int alertaID)
        {
            // Runs a separate statement that returns fewer columns than GetAlertaById. No entity
            // or operation names and no filter name are read, so those properties stay unassigned
            // here.
            AlertaQueryMetadata metadata = new AlertaQueryMetadata();

            AlertaQueryDataRow alertaRow = null;
            AlertaSQLStatement statement = (AlertaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaSQLStatement));

            using (QueryRunner queryRunner = new QueryRunner(statement.GetAlertaByIdFromTable, null))
            {
                queryRunner.SetParameter(metadata[AlertaQueryMetadata.IdPK].ColumnName, alertaID);

                IDataReader dr = queryRunner.Execute();

                int idAlertaOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.IdPK].ColumnName);
                int NumeOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.Nume].ColumnName);
                int TipOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.Tip].ColumnName);
                int AutorOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.Autor].ColumnName);
                int TextOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.Text].ColumnName);                
                int IdOperationOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.IdPOperation].ColumnName);

                int IdFiltruOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.IdFiltru].ColumnName);
                int MinutesIntervalOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.MinutesInterval].ColumnName);
                int StartDateOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.StartDate].ColumnName);
                int TypeNameOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.FullTypeName].ColumnName);
                int AssemblyNameOrdinal = dr.GetOrdinal(metadata[AlertaQueryMetadata.FullAssemblyName].ColumnName);                

                // As in GetAlertaById, only the first row counts, and a missing row throws
                // DALRecordNotFound instead of returning null.
                if (dr.Read())
                {
                    alertaRow = new AlertaQueryDataRow();
                    alertaRow.IdPK = dr.GetInt32(idAlertaOrdinal);

                    alertaRow.Nume = dr.GetString(NumeOrdinal);
                    alertaRow.Tip = (AlertType)dr.GetInt32(TipOrdinal);
                    alertaRow.Autor = dr.GetInt32(AutorOrdinal);
                    alertaRow.Text = dr.GetString(TextOrdinal);

                    // Unlike GetAlertaById, the operation id is optional here and is assigned only
                    // when present, while IdPEntity is never read.
                    if (!dr.IsDBNull(IdOperationOrdinal))
                    {
                        alertaRow.IdPOperation = dr.GetInt32(IdOperationOrdinal);                       
                    }                    
                    if (!dr.IsDBNull(MinutesIntervalOrdinal))
                    {
                        alertaRow.MinutesInterval = dr.GetInt32(MinutesIntervalOrdinal);
                    }
                    if (!dr.IsDBNull(StartDateOrdinal))
                    {
                        alertaRow.StartDate = dr.GetDateTime(StartDateOrdinal);
                    }
                    if (!dr.IsDBNull(TypeNameOrdinal))
                    {
                        alertaRow.FullTypeName = dr.GetString(TypeNameOrdinal);
                    }
                    if (!dr.IsDBNull(AssemblyNameOrdinal))
                    {
                        alertaRow.FullAssemblyName = dr.GetString(AssemblyNameOrdinal);
                    }
                    if (!dr.IsDBNull(IdFiltruOrdinal))
                    {
                        alertaRow.IdFiltru = dr.GetInt32(IdFiltruOrdinal);
                        alertaRow.HasFiltru = true;
                    }
                    else
                        alertaRow.HasFiltru = false;

                    
                }
                else
                    throw new DALRecordNotFound("Inregistrarea nu a fost gasita in baza de date, tabela Alerta.");
            }

            return alertaRow;
        }
        /// <summary>
        /// Returns the recipient rows of one alert, shaped by AlertaDestinatarQueryMetadata. There
        /// is no ordering and no filter, and the IdAlerta column name serves as the parameter name.
        /// </summary>
        public GenericDataTable GetAllDestinatarAlertaByAlertaId(int alertaId)
        {
            AlertaDestinatarQueryMetadata metadata = new AlertaDestinatarQueryMetadata();

            GenericDataTable gdt = null;
            AlertaSQLStatement statement = (AlertaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaSQLStatement));


            using (QueryRunner queryRunner = new QueryRunner(statement.GetDestinatarByAlertaId, null))
            {
                queryRunner.SetParameter(metadata[AlertaDestinatarQueryMetadata.IdAlerta].ColumnName, alertaId);
                gdt = queryRunner.Execute(metadata);
            }

            return gdt;
        }


        /// <summary>
        /// Returneaza alertele si toate datele asociate lor
        /// </summary>
        /// <returns></returns>
        public Draverix.InterProj.Common.Data.Queries.Row.Alerte GetAlertaDetails()
        {
            // Builds the typed Alerte DataSet directly, bypassing QueryRunner, and returns it even
            // when every table is empty.
            Alerte dsAlerta = new Alerte();
            // The connection is disposed when the block ends. It is never opened here, because
            // DbDataAdapter.Fill opens a closed connection itself and closes it again afterwards.
            using (IDbConnection conn = Database.GetConnection())
            {
                IDbCommand cmd = conn.CreateCommand();
                // Three SELECTs are sent as one batch, and the adapter reads them as consecutive
                // result sets. The recipient query keeps only rows whose IdPOperation is not null.
                cmd.CommandText = "Select IdAlerta, sNume, nTip, Autor, sText, IdPOperation, IdFiltru, IdPEntity, NumeOperatie, NumeEntitate, NumeFiltru, Filtru From V_Alerta" +
                                ";" + "Select IdAlertaDestinatar, IdAlerta, IdUSerOrGroup, NumeUserOrGroup From V_AlertaDestinatar Where IdPOperation IS NOT NULL" +
                                ";" + "Select IdPOperation, sName, IdPEntity, bForAlerts, sFullMethodName From V_EntityOperation ";

                System.Data.Common.DbDataAdapter adapter = Database.GetDbDataAdapter(cmd);
                // Fill names the extra result sets after the source table name plus a counter:
                // V_Alerta, V_Alerta1, V_Alerta2. These mappings route the second and third sets
                // into the DataSet's V_AlertaDestinatar and V_EntityOperation tables. Without
                // them, the rows would land in tables named V_Alerta1 and V_Alerta2.
                adapter.TableMappings.Add("V_Alerta1", "V_AlertaDestinatar");
                adapter.TableMappings.Add("V_Alerta2", "V_EntityOperation");
                // The first result set fills the V_Alerta table directly, since it carries the
                // source table name passed here.
                adapter.Fill(dsAlerta, "V_Alerta");                
            }

           
            return dsAlerta;
        }
    }

}
