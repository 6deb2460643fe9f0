using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Npgsql;

namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Runs the stored procedures of the VBECS database. Each procedure is a function dbo.[name] whose
	/// parameters are the SqlParameter names without '@', in lower case. Between BeginTransaction and
	/// CommitTransaction (or RollbackTransaction) every procedure the thread runs is part of one transaction.
	/// </summary>
	public class StoredProcedure
	{
		/// <summary>
		/// Used only by the instance methods. The static methods always connect with
		/// VbecsSQLServerDB.
		/// </summary>
		private readonly ConnectionType _connectionType;

		/// <summary>
		/// Per-thread state. Work started on another thread, for example through Task.Run, does not
		/// join this thread's transaction and opens its own connections.
		/// </summary>
		[System.ThreadStatic]
		private static NpgsqlConnection _transactionConnection;

		[System.ThreadStatic]
		private static NpgsqlTransaction _transaction;

		/// <summary>
		/// Starts the thread's transaction
		/// </summary>
		public static void BeginTransaction()
		{
			// The transaction always uses VbecsSQLServerDB, whatever type an instance was created
			// with.
			_transactionConnection = new_connection(ConnectionType.VbecsSQLServerDB);
			_transaction = _transactionConnection.BeginTransaction();
		}

		/// <summary>
		/// Commits the thread's transaction
		/// </summary>
		public static void CommitTransaction()
		{
			try
			{
				// The connection is closed and the fields cleared even when Commit throws.
				_transaction.Commit();
			}
			finally
			{
				end_transaction();
			}
		}

		/// <summary>
		/// Rolls back the thread's transaction, if it has one
		/// </summary>
		public static void RollbackTransaction()
		{
			// With no transaction begun this does nothing, so it may be called from any error
			// path.
			if (_transaction != null)
			{
				_transaction.Rollback();
				end_transaction();
			}
		}

		private static void end_transaction()
		{
			_transactionConnection.Dispose();
			// Cleared so that open_connection goes back to opening a fresh connection per call.
			_transactionConnection = null;
			_transaction = null;
		}

		public StoredProcedure() : this(ConnectionType.VbecsSQLServerDB)
		{
		}

		public StoredProcedure(ConnectionType connectionType)
		{
			_connectionType = connectionType;
		}

		/// <summary>
		/// Makes a parameter of the given type
		/// </summary>
		public static SqlParameter MakeParameter(string name, object value, SqlDbType type)
		{
			return new SqlParameter(name, type) { Value = value };
		}

		/// <summary>
		/// Runs the procedure and returns its rows in the first table of a data set; a procedure of several tables
		/// returns a cursor for each, and each cursor's rows become a table
		/// </summary>
		public static DataSet GetData(string storedProcName, params SqlParameter[] parameters)
		{
			// Outside the thread's transaction a local one is begun. PostgreSQL refcursors last
			// only until their transaction ends, so the FETCHes below need it open.
			using (var connection = open_connection(ConnectionType.VbecsSQLServerDB))
			using (var transaction = _transaction == null ? connection.Connection.BeginTransaction() : null)
			using (var command = make_command(connection, "SELECT * FROM ", storedProcName, parameters))
			{
				var dataSet = new DataSet();
				var cursors = new List<string>();
				using (var reader = command.ExecuteReader())
				{
					// A single refcursor column means a multi-result procedure: each row names one
					// open cursor. Otherwise the rows form one table named after the procedure.
					if (reader.FieldCount == 1 && reader.GetDataTypeName(0) == "refcursor")
					{
						while (reader.Read())
						{
							cursors.Add(reader.GetString(0));
						}
					}
					else
					{
						ReaderAdapter.FillFrom(dataSet.Tables.Add(storedProcName), reader);
					}
				}
				// The cursors are fetched only after the first reader is disposed, because Npgsql
				// allows one open reader per connection. Their tables get default names in cursor
				// order.
				foreach (var cursor in cursors)
				{
					using (var fetch = new NpgsqlCommand("FETCH ALL IN \"" + cursor + "\"", connection.Connection))
					using (var reader = fetch.ExecuteReader())
					{
						ReaderAdapter.FillFrom(dataSet.Tables.Add(), reader);
					}
				}
				// Null inside the thread's transaction; committing is then left to
				// CommitTransaction.
				transaction?.Commit();
				return dataSet;
			}
		}

		/// <summary>
		/// Fills a table from a reader as a data adapter fills it
		/// </summary>
		private sealed class ReaderAdapter : System.Data.Common.DataAdapter
		{
			/// <summary>
			/// DataAdapter.Fill(DataTable, IDataReader) is protected, so this subclass exists only
			/// to reach it.
			/// </summary>
			public static void FillFrom(DataTable table, IDataReader reader)
			{
				new ReaderAdapter().Fill(table, reader);
			}
		}

		/// <summary>
		/// Runs the procedure and returns its rows
		/// </summary>
		public static DataTable GetDataTable(string storedProcName, params SqlParameter[] parameters)
		{
			// No transaction is begun here, so a procedure returning refcursors yields only the
			// cursor names.
			using (var connection = open_connection(ConnectionType.VbecsSQLServerDB))
			using (var command = make_command(connection, "SELECT * FROM ", storedProcName, parameters))
			using (var adapter = new NpgsqlDataAdapter(command))
			{
				var table = new DataTable(storedProcName);
				adapter.Fill(table);
				return table;
			}
		}

		/// <summary>
		/// Runs the procedure and returns its first row, or null when it returns none
		/// </summary>
		public static DataRow GetSingleDataRow(string storedProcName, params SqlParameter[] parameters)
		{
			var table = GetDataTable(storedProcName, parameters);
			return table.Rows.Count == 0 ? null : table.Rows[0];
		}

		/// <summary>
		/// Runs the procedure once for each row of the table, the columns giving the parameters, in one
		/// transaction; stops and rolls back at the first run that does not return 0, and returns what it returned
		/// </summary>
		public int TransactionalGetValue(string storedProcName, DataTable dataTable)
		{
			return TransactionalGetValue(new ArrayList { storedProcName }, new ArrayList { dataTable });
		}

		/// <summary>
		/// Runs each procedure over the rows of the table of the same index, as above, all in one transaction
		/// </summary>
		public int TransactionalGetValue(ArrayList storedProcNames, ArrayList dataTables)
		{
			// An early return disposes the local transaction uncommitted, which rolls it back.
			// Inside the thread's transaction nothing is rolled back here; that is left to
			// RollbackTransaction.
			using (var connection = open_connection(_connectionType))
			using (var transaction = _transaction == null ? connection.Connection.BeginTransaction() : null)
			{
				for (var i = 0; i < storedProcNames.Count; i++)
				{
					var dataTable = (DataTable)dataTables[i];
					foreach (DataRow row in dataTable.Rows)
					{
						// Every column becomes a parameter, e.g. column Id with value 5 becomes
						// @Id = 5. DBNull values are passed as SQL null.
						var parameters = dataTable.Columns.Cast<DataColumn>().Select(column => new SqlParameter("@" + column.ColumnName, row[column])).ToArray();
						using (var command = make_command(connection, "SELECT ", (string)storedProcNames[i], parameters))
						{
							// A procedure returning no row gives null, which Convert.ToInt32 turns
							// into 0, so the loop goes on.
							var result = System.Convert.ToInt32(execute_scalar(command));
							if (result != 0)
							{
								return result;
							}
						}
					}
				}
				transaction?.Commit();
				return 0;
			}
		}

		/// <summary>
		/// Runs the procedure and returns the boolean it returns
		/// </summary>
		public bool GetBoolReturnValue(string storedProcName, SqlParameter[] parameters)
		{
			using (var connection = open_connection(_connectionType))
			using (var command = make_command(connection, "SELECT ", storedProcName, parameters))
			{
				return System.Convert.ToBoolean(execute_scalar(command));
			}
		}

		/// <summary>
		/// Runs the procedure and returns the integer it returns
		/// </summary>
		public int GetIntReturnValue(string storedProcName, SqlParameter[] parameters)
		{
			using (var connection = open_connection(_connectionType))
			using (var command = make_command(connection, "SELECT ", storedProcName, parameters))
			{
				return System.Convert.ToInt32(execute_scalar(command));
			}
		}

		/// <summary>
		/// Runs the command; a broken unique constraint becomes UniqueDatabaseConstraintViolatedException
		/// </summary>
		private static object execute_scalar(NpgsqlCommand command)
		{
			try
			{
				return command.ExecuteScalar();
			}
			catch (PostgresException exception) when (exception.SqlState == "23505")
			{
				throw new UniqueDatabaseConstraintViolatedException(exception.Message, exception);
			}
		}

		/// <summary>
		/// The connection of the thread's transaction, or a new one
		/// </summary>
		private static LeasedConnection open_connection(ConnectionType connectionType)
		{
			// owned is false for the thread's connection, so disposing the lease leaves it open
			// for the rest of the transaction.
			return _transactionConnection != null ? new LeasedConnection(_transactionConnection, false) : new LeasedConnection(new_connection(connectionType), true);
		}

		private static NpgsqlConnection new_connection(ConnectionType connectionType)
		{
			// The connection string is looked up by the enum member's name. A missing entry makes
			// the indexer return null and this line throw.
			var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings[connectionType.ToString()].ConnectionString);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// A connection that is closed after use unless it is the thread's transaction's
		/// </summary>
		private sealed class LeasedConnection : System.IDisposable
		{
			private readonly bool _owned;

			public LeasedConnection(NpgsqlConnection connection, bool owned)
			{
				Connection = connection;
				_owned = owned;
			}

			public NpgsqlConnection Connection { get; }

			public void Dispose()
			{
				if (_owned)
				{
					Connection.Dispose();
				}
			}
		}

		private static NpgsqlCommand make_command(LeasedConnection connection, string select, string storedProcName, SqlParameter[] parameters)
		{
			// Parameters whose Value is null are left out of the call entirely, so the function's
			// default applies. E.g. "Foo" with @Id = 5 becomes "dbo.Foo(id => @id)".
			var given = (parameters ?? new SqlParameter[0]).Where(p => p.Value != null).ToArray();
			// A name already starting with "dbo." is not prefixed again.
			var name = storedProcName.StartsWith("dbo.") ? storedProcName : "dbo." + storedProcName;
			var command = new NpgsqlCommand(select + name + "(" + string.Join(", ", given.Select(p => parameter_name(p) + " => @" + parameter_name(p))) + ")", connection.Connection);
			foreach (var parameter in given)
			{
				var value = parameter.Value is System.Enum ? enum_value(parameter) : parameter.Value;
				var npgsqlParameter = new NpgsqlParameter(parameter_name(parameter), value);
				// The SqlParameter's DbType is copied only for non-null values. For DBNull the
				// Npgsql type is left unset.
				if (value != System.DBNull.Value)
				{
					npgsqlParameter.DbType = parameter.DbType;
				}
				command.Parameters.Add(npgsqlParameter);
			}
			return command;
		}

		/// <summary>
		/// An enumeration value is its name for a text parameter, else its number
		/// </summary>
		private static object enum_value(SqlParameter parameter)
		{
			// E.g. an enum member numbered 2 goes as "its name" for a String parameter and as the
			// integer 2 otherwise.
			var isText = parameter.DbType == DbType.String || parameter.DbType == DbType.AnsiString
				|| parameter.DbType == DbType.StringFixedLength || parameter.DbType == DbType.AnsiStringFixedLength;
			return isText ? parameter.Value.ToString() : (object)System.Convert.ToInt32(parameter.Value);
		}

		private static string parameter_name(SqlParameter parameter)
		{
			// "@LockTimeout" becomes "locktimeout", matching the lower-case function argument
			// names.
			return parameter.ParameterName.TrimStart('@').ToLowerInvariant();
		}
	}
}
