// MSF: the module's MySQL (MariaDB) database; SQL is written with the placeholders :0, :1 ...
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace AppComHelper
{
	public static partial class MSF
	{
		private static string connectionString;
		private static readonly Regex placeholder = new Regex(@"(?<![\w:]):(\d+)");

		/// <summary>
		/// The database answered the last call.
		/// </summary>
		public static bool IsConnect { get; private set; }

		/// <summary>
		/// The database stopped answering after it had answered.
		/// </summary>
		public static bool LostConnection { get; private set; }

		/// <summary>
		/// Rosreestr reference books, one table (CODE, NAME) per book of tdict.
		/// </summary>
		public static DataSet Tables = new DataSet();

		/// <summary>
		/// Connects with the settings HOST (localhost without one), PORT, DBNAME, DBUSER and DBPASSWORD.
		/// </summary>
		public static bool TestMySqlConnection()
		{
			int port = ConvertToInt32(GetSetting("PORT"));
			connectionString = new MySqlConnectionStringBuilder
			{
				Server = ConvertToString(GetSetting("HOST")).Length > 0 ? ConvertToString(GetSetting("HOST")) : "localhost",
				Port = port > 0 ? (uint)port : 3306,
				Database = ConvertToString(GetSetting("DBNAME")),
				UserID = ConvertToString(GetSetting("DBUSER")),
				Password = ConvertToString(GetSetting("DBPASSWORD")),
				CharacterSet = "utf8mb4",
				ConnectionTimeout = 10
			}.ConnectionString;
			return Run("TestMySqlConnection", "select 1", new object[0], cmd => true, false);
		}

		private static T Run<T>(string where, string sql, object[] args, Func<MySqlCommand, T> query, T fail)
		{
			if (connectionString == null)
				return TestMySqlConnection() ? Run(where, sql, args, query, fail) : fail;
			using (MySqlConnection connection = new MySqlConnection(connectionString))
			{
				try
				{
					connection.Open();
				}
				catch (Exception ex)
				{
					LostConnection |= IsConnect;
					IsConnect = false;
					WriteError(where, ex);
					return fail;
				}
				IsConnect = true;
				LostConnection = false;
				try
				{
					using (MySqlCommand cmd = new MySqlCommand(placeholder.Replace(sql, "@p$1"), connection))
					{
						for (int i = 0; args != null && i < args.Length; i++)
							cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
						return query(cmd);
					}
				}
				catch (Exception ex)
				{
					WriteError(string.Format("{0}: {1}", where, sql), ex);
					return fail;
				}
			}
		}

		private static object Value(object value)
		{
			return value is DBNull ? null : value;
		}

		/// <summary>
		/// The number of rows changed, -1 on error.
		/// </summary>
		public static int ExecNonQuery(string sql, params object[] args)
		{
			return Run("ExecNonQuery", sql, args, cmd => cmd.ExecuteNonQuery(), -1);
		}

		/// <summary>
		/// Runs an insert and returns the new row's id, 0 on error.
		/// </summary>
		public static int SelectSeq(string sql, params object[] args)
		{
			return Run("SelectSeq", sql, args, cmd =>
			{
				cmd.ExecuteNonQuery();
				return (int)cmd.LastInsertedId;
			}, 0);
		}

		public static int SelectInt32(string sql, params object[] args)
		{
			return Run("SelectInt32", sql, args, cmd => ConvertToInt32(cmd.ExecuteScalar()), 0);
		}

		/// <summary>
		/// The first value of the first row; null without one.
		/// </summary>
		public static object SelectObj(string sql, params object[] args)
		{
			return Run("SelectObj", sql, args, cmd => Value(cmd.ExecuteScalar()), null);
		}

		/// <summary>
		/// The values of the first row (DBNull as null); null without one.
		/// </summary>
		public static object[] SelectColums(string sql, params object[] args)
		{
			return Run("SelectColums", sql, args, cmd =>
			{
				using (MySqlDataReader reader = cmd.ExecuteReader())
				{
					if (!reader.Read())
						return null;
					object[] row = new object[reader.FieldCount];
					for (int i = 0; i < row.Length; i++)
						row[i] = Value(reader.GetValue(i));
					return row;
				}
			}, null);
		}

		public static object SelectObjByID(string field, string table, int id)
		{
			return SelectObj(string.Format("select {0} from {1} where ID = :0", field, table), id);
		}

		/// <summary>
		/// Writes the tfile row name into the folder; the file's path, or null without the row.
		/// </summary>
		public static string SaveFileFromBD(string dir, string name)
		{
			string path = Path.Combine(dir, name);
			return SaveFile(path, ConvertToBytes(SelectObj("select BODY from tfile where NAME = :0", name))) ? path : null;
		}

		/// <summary>
		/// Stores a point of the geodesic base.
		/// </summary>
		public static bool Insert2Base(string pname, string punktType, string center, DOUBLEPOINT point)
		{
			return ExecNonQuery("insert into tgeobase (PNAME, PTYPE, CENTER, X, Y) values (:0, :1, :2, :3, :4)", pname, punktType, center, point.X, point.Y) > 0;
		}

		/// <summary>
		/// True when the database holds a version newer than AssemblyVersion, given back in version.
		/// </summary>
		public static bool NewVersion(ref string version)
		{
			string last = ConvertToString(SelectObj("select VERSION from tversion order by ID desc limit 1"));
			Version db, own;
			if (Version.TryParse(last, out db) && Version.TryParse(AssemblyVersion, out own) && db > own)
			{
				version = last;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Makes an empty table for every reference book of tdict.
		/// </summary>
		public static void TableRosreestr()
		{
			Tables = new DataSet();
			foreach (DataRow row in Select("select distinct DICT from tdict").Rows)
			{
				DataTable table = Tables.Tables.Add(ConvertToString(row[0]));
				table.Columns.Add("CODE", typeof(string));
				table.Columns.Add("NAME", typeof(string));
			}
		}

		/// <summary>
		/// Loads the reference books whose names contain s (all of them for an empty s).
		/// </summary>
		public static void fillByTables(string s)
		{
			foreach (DataTable table in Tables.Tables)
			{
				if (!table.TableName.Contains(s))
					continue;
				table.Clear();
				foreach (DataRow row in Select("select CODE, NAME from tdict where DICT = :0 order by CODE", table.TableName).Rows)
					table.Rows.Add(ConvertToString(row[0]), ConvertToString(row[1]));
			}
		}

		private static DataTable Select(string sql, params object[] args)
		{
			return Run("Select", sql, args, cmd =>
			{
				DataTable table = new DataTable();
				using (MySqlDataReader reader = cmd.ExecuteReader())
					table.Load(reader);
				return table;
			}, new DataTable());
		}
	}
}
