using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using NLog;

namespace Sellano.Common.Database
{
	public static class SqlUtil
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		///     The various providers that can connect to Ms Sql Server.
		/// </summary>
		private enum MsSqlProvider
		{
			/// <summary>
			///     Fallback provider.
			/// </summary>
			None = 0,

			/// <summary>
			///     OLE DB Provider for Sql Server.
			/// </summary>
			SQLOLEDB = -1,

			/// <summary>
			///     Connects to Ms SQL Server 2005.
			/// </summary>
			SQLNCLI = 1,

			/// <summary>
			///     Connects to Ms SQL Server 2008.
			/// </summary>
			SQLNCLI10 = 2,

			/// <summary>
			///     Connects to MS Sql Server 2012.
			/// </summary>
			SQLNCLI11 = 3
		}

		/// <summary>
		///     Creates the server address, appending the port when one is given.
		/// </summary>
		/// <param name="host"></param>
		/// <param name="portNumber"></param>
		/// <returns></returns>
		public static string ComposeServerUri(string host, string portNumber)
		{
			// E.g. host db1 and port 1433 give "db1,1433"; a null or empty port gives the host
			// alone.
			if ( !String.IsNullOrEmpty( portNumber ) )
			{
				return string.Format( "{0},{1}", host, portNumber );
			}

			return host;
		}

		/// <summary>
		///     Test a Sql connection with the connection information passed via parameters.
		/// </summary>
		/// <param name="server">SQL Server to connect, can be an IP address or a host name</param>
		/// <param name="db">SQL Database name i.e. SuperAdmin</param>
		/// <param name="user">SQL login username</param>
		/// <param name="pass">Password</param>
		/// <returns>Connection status to database</returns>
		public static bool TestConnection(string server, string db, string user, string pass)
		{
			// Uses SQL Server authentication.
			return TestConnection(server, db, user, pass, false);
		}

		/// <summary>
		///     Test a Sql connection with the connection information passed via parameters.
		/// </summary>
		/// <param name="server">SQL Server to connect, can be an IP address or a host name</param>
		/// <param name="db">SQL Database name i.e. SuperAdmin</param>
		/// <param name="user">SQL login username</param>
		/// <param name="pass">Password</param>
		/// <param name="windowsAuth">True: Use Windows Auth,  False: Use SQL Auth</param>
		/// <returns>Connection status to database</returns>
		public static bool TestConnection(string server, string db, string user, string pass, bool windowsAuth)
		{
			return TestConnection(ConstructConnectionString(server, db, user, pass, windowsAuth));
		}

		/// <summary>
		///     Test the Ms Sql connection string if it can successfully establish a connection.
		/// </summary>
		/// <param name="connectionString">Ms Sql connection string i.e. Data Source=host,1433;Initial Catalog=SuperAdmin;Connection Timeout=3;</param>
		/// <returns>Connection status to database</returns>
		public static bool TestConnection(string connectionString)
		{
			// Returns false on any failure; exceptions are logged, never thrown. The mask pattern
			// expects the quoted Password='...' form that ConstructConnectionString writes.
			bool status = false;
			try
			{
				// Open a connection to the sql server
				using ( var sqlcnn = new SqlConnection( connectionString ) )
				{
					// Open throws when it cannot connect, so reaching the State check already
					// means success.
					sqlcnn.Open();

					// Successfully opened a connection to the sql server
					status = ( sqlcnn.State == ConnectionState.Open );
				}
			}

				// Failed to open a connection to the sql server
			catch (Exception ex)
			{
				Logger.Error( ex, "Failed to connect to SQL DB with connection string: {0}", StringUtil.CensorValue(connectionString, "(Password=')(.*)(')"));
			}

			// Connection test status
			return status;
		}

		/// <summary>
		///     Creates connection string.
		/// </summary>
		/// <param name="server">SQL Server to connect, can be an IP address or a host name.</param>
		/// <param name="db">SQL Database name i.e. SuperAdmin</param>
		/// <param name="user">SQL login username.</param>
		/// <param name="pass">Password</param>
		public static string ConstructConnectionString(string server, string db, string user, string pass, bool windowsAuth)
		{
			if ( windowsAuth )
			{
				// Tries the enum values above None from the highest down and takes the first whose
				// registry key exists. SQLOLEDB is negative, so it is never searched and only
				// serves as the fallback.
				MsSqlProvider provider = GetInstalledProvider();
				// The managed SqlClient needs no native driver: use default OLE DB if none is registered
				if ( provider == MsSqlProvider.None )
				{
					provider = MsSqlProvider.SQLOLEDB;
				}
				return ConstructConnectionString( provider, server, db );
			}
			// Any other case uses user name and password.
			return ConstructConnectionString( server, db, user, pass );
		}
		
		/// <summary>
		///     Creates connection string.
		/// </summary>
		/// <param name="server">SQL Server to connect, can be an IP address or a host name.</param>
		/// <param name="db">SQL Database name i.e. SuperAdmin</param>
		/// <param name="user">SQL login username.</param>
		/// <param name="pass">Password</param>
		private static string ConstructConnectionString(string server, string db, string user, string pass)
		{
			var sb = new StringBuilder();
			using ( var sw = new System.IO.StringWriter( sb ) )
			{
				MsSqlProvider provider = GetInstalledProvider();
				// Use default OLE DB if cannot resolve/determine the Ms SQL driver being used
				if ( provider == MsSqlProvider.None )
				{
					provider = MsSqlProvider.SQLOLEDB;
				}

				// Values go through QuoteValue, so a ';' or '=' in a server, database or user name
				// cannot start a new keyword.
				sw.Write( "Data Source={0};", QuoteValue( server ) );
				sw.Write( "Initial Catalog={0};", QuoteValue( db ) );
				// Connect Timeout is given in seconds.
				sw.Write( "Connect Timeout=3;" );
				// Sql using normal username/password authentication
				sw.Write( "User ID={0};", QuoteValue( user ) );
				// The password is always single-quoted with inner quotes doubled. E.g. ab'c
				// becomes Password='ab''c', and null becomes Password=''.
				sw.Write( "Password='{0}'", ( pass ?? "" ).Replace( "'", "''" ) );
				return sw.ToString();
			}
		}

		/// <summary>
		///     Creates Windows authenticated connection string
		/// </summary>
		/// <param name="server">SQL Server to connect, can be an IP address or a host name.</param>
		/// <param name="db">SQL Database name i.e. SuperAdmin</param>
		private static string ConstructConnectionString(MsSqlProvider provider, string server, string db)
		{
			var sb = new StringBuilder();
			using ( var sw = new System.IO.StringWriter( sb ) )
			{
				sw.Write( "Data Source={0};", QuoteValue( server ) );
				sw.Write( "Initial Catalog={0};", QuoteValue( db ) );
				sw.Write( "Connect Timeout=3;" );
				// Windows Authentication SQL server
				sw.Write( "Integrated Security=SSPI" );
				return sw.ToString();
			}
		}

		/// <summary>
		///     Quotes a connection string value, as the connection string syntax asks, where it holds a separator or a quote.
		/// </summary>
		/// <param name="value">Server, database or user name.</param>
		private static string QuoteValue(string value)
		{
			var pair = new StringBuilder();
			// AppendKeyValuePair writes "v=" and the value, quoted when needed, and dropping the
			// first two characters leaves the value. E.g. db1 gives "v=db1" and then "db1". Null
			// is treated as empty.
			DbConnectionStringBuilder.AppendKeyValuePair( pair, "v", value ?? "" );
			return pair.ToString( 2, pair.Length - 2 );
		}

		/// <summary>
		///     Selects all rows from sql table that matches the provided sql select query command.
		/// </summary>
		/// <param name="connectionString">Sql connection string.</param>
		/// <param name="selectCommand">A valid and supported select SQL statement of the relevant Sql provider</param>
		/// <returns></returns>
		public static DataTable SelectFromTable(string connectionString, string selectCommand)
		{
			using ( var sqlcnn = new SqlConnection( connectionString ) )
			using ( var resultDataTable = new DataTable() )
			using ( var adapter = new SqlDataAdapter() )
			{
				// Open Connection to specified db
				sqlcnn.Open();

				// Fill datatable with rows defined by the select sql statement
				var selectcomm = new SqlCommand( selectCommand, sqlcnn );
				// The command text is sent as given, with no parameters.
				adapter.SelectCommand = selectcomm;
				adapter.Fill( resultDataTable );
				return resultDataTable;
			}
		}
		
		/// <summary>
		///     Executes an sql query.
		/// </summary>
		/// <param name="connectionString">Sql connection string.</param>
		/// <param name="sql">A valid and supported select SQL statement of the relevant Sql provider</param>
		/// <returns></returns>
		public static DataTable ExecuteQuery(string connectionString, string sql, params object[] parameters)
		{
			using ( var sqlcnn = new SqlConnection( connectionString ) )
			using ( var resultDataTable = new DataTable() )
			using ( var adapter = new SqlDataAdapter() )
			{
				// Open Connection to specified db
				sqlcnn.Open();

				// Fill datatable with rows defined by the select sql statement
				var sqlcomm = new SqlCommand( sql, sqlcnn );
				if ( parameters != null)
				{
					var i = 0;
					foreach ( var p in parameters )
					{
						// Parameters are named by position from 0, so the first value is "0" and
						// the second "1".
						sqlcomm.Parameters.AddWithValue(i++.ToString(), p);
					}
				}	
				adapter.SelectCommand = sqlcomm;
				adapter.Fill( resultDataTable );
				return resultDataTable;
			}
		}
		
		/// <summary>
		///     Executes an sql query.
		/// </summary>
		/// <param name="connectionString">Sql connection string.</param>
		/// <param name="sql">A valid and supported select SQL statement of the relevant Sql provider</param>
		/// <returns></returns>
		public static Object ExecuteScalar(string connectionString, string sql, params object[] parameters)
		{
			using ( var sqlcnn = new SqlConnection( connectionString ) )
			using ( var adapter = new SqlDataAdapter() )
			{
				// Open Connection to specified db
				sqlcnn.Open();

				// Fill datatable with rows defined by the select sql statement
				var sqlcomm = new SqlCommand( sql, sqlcnn );
				if ( parameters != null )
				{
					int i = 0;
					foreach ( var p in parameters )
					{
						sqlcomm.Parameters.AddWithValue( i++.ToString(), p );
					}
				}


				// Returns the first column of the first row. It returns null when there are no
				// rows and DBNull for a SQL NULL.
				return sqlcomm.ExecuteScalar();
			}
		}

		/// <summary>
		///     Executes an sql query.
		/// </summary>
		/// <param name="connectionString">Sql connection string.</param>
		/// <param name="sql">A valid and supported select SQL statement of the relevant Sql provider</param>
		/// <returns></returns>
		public static DataTable ExecuteQuery(string connectionString, string sql, IDictionary<string, object> parameters)
		{
			using ( var sqlcnn = new SqlConnection( connectionString ) )
			using ( var resultDataTable = new DataTable() )
			using ( var adapter = new SqlDataAdapter() )
			{
				// Open Connection to specified db
				sqlcnn.Open();

				// Fill datatable with rows defined by the select sql statement
				var sqlcomm = new SqlCommand( sql, sqlcnn );
				if ( parameters != null )
				{
					foreach ( var p in parameters )
					{
						sqlcomm.Parameters.AddWithValue( p.Key, OleDbType.VarChar ).Value = p.Value;
					}
				}
				adapter.SelectCommand = sqlcomm;
				adapter.Fill( resultDataTable );
				return resultDataTable;
			}
		}

		/// <summary>
		///     Inserts a row into the specified database table.
		/// </summary>
		/// <param name="connectionString">Sql connection string.</param>
		/// <param name="tableName">Name of the database table.</param>
		/// <param name="columns">Columns of the table to be targeted.</param>
		/// <param name="values">Values of respective columns.</param>
		/// <returns></returns>
		public static bool InsertRowToDbTable(string connectionString, string tableName, ICollection<string> columns, ICollection<string> values)
		{
			// Returns false when the collections are empty or differ in size, and on any
			// exception, which is logged. Table and column names go into the SQL text unquoted,
			// and only the values are bound. E.g. table T with columns a, b gives INSERT INTO T
			// (a,b) VALUES (@1,@2).
			try
			{
				// No columns or no column values
				if ( columns.Count <= 0 || values.Count <= 0 )
				{
					return false;
				}

				// Columns and column values cardinality mismatch
				if ( columns.Count != values.Count )
				{
					return false;
				}

				using ( var sqlcnn = new SqlConnection( connectionString ) )
				using ( var resultDataTable = new DataTable() )
				using ( var adapter = new SqlDataAdapter() )
				{
					var sqlcmd = "";
					try
					{
						// Open Connection to specified db
						sqlcnn.Open();

						// Insert statement
						sqlcmd = "INSERT INTO " + tableName + " (";

						// Append columns
						var j = 0;
						foreach (string column in columns)
						{
							sqlcmd += column;
							// j counts the columns written, so the last one closes the list.
							if ( ++j < columns.Count)
							{
								sqlcmd += ",";
							}
							else
							{
								sqlcmd += ")";
							}
						}
						sqlcmd += " VALUES (";

						// Append values
						for ( j = 0; j < values.Count; j++ )
						{
							// Placeholders count from 1 to match the parameter names added below.
							sqlcmd += "@" + ( j + 1 );
							if ( j < values.Count - 1 )
							{
								sqlcmd += ",";
							}
							else
							{
								sqlcmd += ")";
							}
						}

						// Create insert adapter
						adapter.InsertCommand = new SqlCommand( sqlcmd, sqlcnn );

						// Indexer for each parameter
						j = 0;

						// Add each column value as parameters
						foreach (string value in values)
						{
							// j is incremented first, so names run from @1. Values pair with
							// columns by enumeration order, so both collections must enumerate in
							// matching order.
							j++;
							adapter.InsertCommand.Parameters.AddWithValue( "@" + j, value );
						}

						var rowsAffected = adapter.InsertCommand.ExecuteNonQuery();
						// True only when the server reports an inserted row.
						return (rowsAffected > 0);
					}
					catch ( Exception ex )
					{
						Logger.Error( ex, "{0} caught Exception on command: {1}", "SqlUtil.InsertRowToDbTable", sqlcmd );
						return false;
					}
				}
			}
			catch ( Exception ex )
			{
				Logger.Error( ex, "{0} failed", "SqlUtil.InsertRowToDbTable" );
				return false;
			}
		}

		/// <summary>
		///     Truncates a database table.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public static bool TruncateTable(string connectionString, string tableName)
		{
			try
			{
				using ( var sqlcnn = new SqlConnection( connectionString ) )
				{
					// tableName goes into the SQL text as given, unquoted.
					var truncateSql = string.Format( "TRUNCATE TABLE {0}", tableName );
					var cmd = new SqlCommand( truncateSql ) { Connection = sqlcnn };
					try
					{
						sqlcnn.Open();
						cmd.ExecuteNonQuery();
						return true;
					}
					catch ( Exception ex )
					{
						Logger.Error( ex, "{0} failed on command: {1}", "SqlUtil.TruncateTable", truncateSql );
						return false;
					}
					finally
					{
						sqlcnn.Dispose();
					}
				}
			}
			catch ( Exception ex )
			{
				Logger.Error( ex, "{0} failed", "SqlUtil.TruncateTable" );
				return false;
			}
		}

		/// <summary>
		///     Executes a store procedure in the database.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="storedProcedureName"></param>
		/// <param name="parameters"></param>
		/// <param name="values"></param>
		/// <returns></returns>
		public static bool ExecuteStoredProcedure(string connectionString, string storedProcedureName, ICollection<string> parameters, ICollection<string> values)
		{
			try
			{
				// Verify that there are an equal number of parameters and values
				if (parameters.Count != values.Count)
				{
					Logger.Error("{0} received parameters and values collections with different cardinalities; parameters.Count = {1}, values.Count = {2}", "SqlUtil.ExecuteStoredProcedure", parameters.Count, values.Count);
				}

				using ( var sqlcnn = new SqlConnection( connectionString ) )
				{
					var parametersEnumerator = parameters.GetEnumerator();
					var valuesEnumerator = values.GetEnumerator();
					try
					{
						// Open Connection to specified db
						sqlcnn.Open();

						// Set up the stored procedure
						var cmd = new SqlCommand( storedProcedureName ) { Connection = sqlcnn, CommandType = CommandType.StoredProcedure };

						// Add parameters and values
						while (parametersEnumerator.MoveNext() && valuesEnumerator.MoveNext())
						{
							// Every value is passed as a string.
							cmd.Parameters.Add( new SqlParameter( parametersEnumerator.Current, valuesEnumerator.Current ) );
						}

						// Execute the stored procedure
						cmd.ExecuteNonQuery();
						// True whenever no exception occurs, whatever the procedure did.
						return true;
					}
					catch ( Exception ex )
					{
						Logger.Error( ex, "{0} caught Exception on stored procedure: {1}", "SqlUtil.ExecuteStoredProcedure", storedProcedureName );
						return false;
					}
					finally
					{
						// The enumerators are not in a using block, so they are disposed here.
						parametersEnumerator.Dispose();
						valuesEnumerator.Dispose();
						sqlcnn.Dispose();
					}
				}
			}
			catch ( Exception ex )
			{
				Logger.Error( ex, "{0} failed", "SqlUtil.ExecuteStoredProcedure" );
				return false;
			}
		}

		/// <summary>
		///     Get the most compatible Ms SQL driver that are currently installed on the local system
		/// </summary>
		/// <returns></returns>
		private static MsSqlProvider GetInstalledProvider()
		{
			// Get all supported providers in MS SQL and then reverse the order to start from most compatible a.k.a MS SQL 2012
			IEnumerable<MsSqlProvider> providers =
				Enum.GetValues( typeof( MsSqlProvider ) )
			    	.Cast<MsSqlProvider>()
			    	.Where( providerIndex => (int)providerIndex > (int)MsSqlProvider.None )
			    	.Reverse();

			// Loop through the most compatible providers
			foreach (MsSqlProvider providerIndex in providers)
			{
				// Check if the current provider is installed
				if ( IsProviderInstalled( providerIndex ) )
				{
					// This is the most compatible driver on the system
					return providerIndex;
				}
			}
			// Driver not identified
			return MsSqlProvider.None;
		}

		/// <summary>
		///     Accesses the Windows registry to see if Ms SQL native driver is installed
		/// </summary>
		/// <param name="provider">The provider to check on the Windows registry</param>
		/// <returns>Currently installed status of the provider</returns>
		private static bool IsProviderInstalled(MsSqlProvider provider)
		{
			// A provider counts as installed when HKEY_CLASSES_ROOT has a key named after the enum
			// value, e.g. SQLNCLI11, with a non-empty default value.
			return ( !string.IsNullOrEmpty( GetRegistryKeyValue( provider.ToString(), null ) ) );
		}

		/// <summary>
		///     Fetches the value of the registry key if found.
		/// </summary>
		/// <param name="path">Registry key path to be checked</param>
		/// <param name="key">Value of the registry key</param>
		/// <returns></returns>
		private static string GetRegistryKeyValue(string path, string key)
		{
			// Any failure, including a default value that is not a string, yields empty, meaning
			// not installed.
			try
			{
				RegistryKey registryKeyPath = Registry.ClassesRoot.OpenSubKey( path );

				// Path not found
				if ( registryKeyPath == null )
				{
					return string.Empty;
				}
				// A null name reads the key's default value; a missing default gives null.
				return (string)registryKeyPath.GetValue( key );
			}
			catch
			{
				return string.Empty;
			}
		}
	}
}
