// Stand-in for the host framework's data tier (Topos.TPDataTier). The SqlCommands that the
// add-in builds run, text and parameters as given, on SQLite through Mono.Data.Sqlite instead of
// SQL Server: the SqlConnection's Data Source names the SQLite file, which is attached as "dia"
// so that dia.TABLE resolves. "SELECT TOP n ..." becomes "SELECT ... LIMIT n".
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Topos.TPDataTier
{
	public abstract class Provider
	{
	}

	public class ProviderSQLServer : Provider
	{
		/// <summary>
		/// The setting that points every provider made from now on at its database, for example
		/// "Data Source=/tmp/dia.db". The host sets it from its command line, tests to their file.
		/// </summary>
		public static string ConnectionString;

		private SqlConnection mConnection;

		public ProviderSQLServer()
		{
			mConnection = new SqlConnection(ConnectionString);
		}

		public SqlConnection Connection
		{
			get { return mConnection; }
		}

		public bool IsCriticalEncryption
		{
			get { return false; }
		}
	}

	public class DataTierException : Exception
	{
		public DataTierException(string message) : base(message)
		{
		}

		public DataTierException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public interface IGenPurpose
	{
		void TestConnection();
		bool RestrictConnectionErrorMsg { get; set; }
	}

	public class MSSQLServer
	{
		private static Regex mSelectTop = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private SqlConnection mConnection;

		public MSSQLServer(SqlConnection connection)
		{
			mConnection = connection;
		}

		public string TableName { get; set; }
		public string PrimaryKey { get; set; }
		public bool RestrictConnectionErrorMsg { get; set; }

		public SqlConnection Connection
		{
			get { return mConnection; }
		}

		/// <summary>
		/// Adds the rows of the command to the table TableName of the data set, creating the table
		/// and any missing columns. Returns the number of rows loaded.
		/// </summary>
		public int LoadDataSet(DataSet dataSet, SqlCommand command)
		{
			DataTable table = dataSet.Tables.Contains(TableName) ? dataSet.Tables[TableName] : dataSet.Tables.Add(TableName);
			return LoadDataTable(table, command);
		}

		public int LoadDataTable(DataTable table, SqlCommand command)
		{
			try
			{
				using (SqliteConnection connection = OpenDatabase())
				using (SqliteCommand sqliteCommand = new SqliteCommand(mSelectTop.Replace(command.CommandText, "SELECT $2 LIMIT $1"), connection))
				{
					foreach (SqlParameter param in command.Parameters)
					{
						sqliteCommand.Parameters.Add(new SqliteParameter(param.ParameterName, param.Value));
					}
					using (SqliteDataAdapter adapter = new SqliteDataAdapter(sqliteCommand))
					{
						return adapter.Fill(table);
					}
				}
			}
			catch (SqliteException ex)
			{
				throw new DataTierException(ex.Message, ex);
			}
		}

		/// <summary>
		/// An in-memory main database with the file attached as "dia". A missing file is not
		/// created: it fails with DataTierException.
		/// </summary>
		private SqliteConnection OpenDatabase()
		{
			string file = mConnection.DataSource;
			if (!File.Exists(file))
			{
				throw new DataTierException("Cannot open database '" + file + "'");
			}
			SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
			connection.Open();
			using (SqliteCommand attach = new SqliteCommand("ATTACH DATABASE @File AS dia", connection))
			{
				attach.Parameters.Add(new SqliteParameter("@File", file));
				attach.ExecuteNonQuery();
			}
			return connection;
		}
	}

	public class GenPurposeSQL : MSSQLServer, IGenPurpose
	{
		public GenPurposeSQL(SqlConnection connection) : base(connection)
		{
		}

		/// <summary>
		/// Throws DataTierException unless the file is there and reads as a database.
		/// </summary>
		public void TestConnection()
		{
			LoadDataTable(new DataTable(), new SqlCommand("SELECT COUNT(*) FROM dia.sqlite_master", Connection));
		}
	}
}
