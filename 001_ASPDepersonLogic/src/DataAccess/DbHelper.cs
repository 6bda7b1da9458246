/*
 * Maps the CustomDbType chosen in DbSettings onto the matching NHibernate dialect,
 * FluentNHibernate configurer, ADO.NET connection and connection string. Connection strings come
 * from per-engine templates whose {Name} or {Name:default} placeholders are filled from
 * DBConnectionParameters first and DbSettings second. GetConfigurer and CreateConnection read
 * settings.ConnectionString, so GetConnectionString's result must be stored there before either is
 * called. In both of those methods SQLite strings pass through PathHelper.ResolvePath.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using FluentNHibernate.Cfg.Db;
using Microsoft.Data.Sqlite;
using MySql.Data.MySqlClient;
using Npgsql;
using NHibernate.Dialect;
using NHibernate.Driver;
using Oracle.ManagedDataAccess.Client;
using ASP.Deperson.Logic.Helpers;

namespace ASP.Deperson.Logic.DataAccess
{
	public static class DbHelper
	{
		/// <summary>
		/// Returns a new dialect instance for the engine; any enum value outside the five cases
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public static Dialect GetDialect(CustomDbType dbType)
		{
			switch (dbType)
			{
				case CustomDbType.Postgres:
					return new PostgreSQLDialect();
				case CustomDbType.MSSql:
					return new MsSql2000Dialect();
				case CustomDbType.MySql:
					return new MySQL57Dialect();
				case CustomDbType.SQLite:
					return new SQLiteDialect();
				case CustomDbType.Oracle:
					return new Oracle10gDialect();
			}

			throw new ArgumentOutOfRangeException("dbType", dbType, null);
		}

		/// <summary>
		/// Builds the configurer from settings.ConnectionString, so that string must already be
		/// resolved; every engine batches up to 100 statements, and Oracle also uses the managed
		/// driver with settings.Database as its default schema.
		/// </summary>
		public static IPersistenceConfigurer GetConfigurer(DbSettings settings)
		{
			switch (settings.DbType)
			{
				case CustomDbType.Postgres:
					return PostgreSQLConfiguration.Standard.ConnectionString(settings.ConnectionString).Dialect<PostgreSQLDialect>().AdoNetBatchSize(100);
				case CustomDbType.MSSql:
					return MsSqlConfiguration.MsSql2000.ConnectionString(settings.ConnectionString).Dialect<MsSql2000Dialect>().AdoNetBatchSize(100);
				case CustomDbType.MySql:
					return MySQLConfiguration.Standard.ConnectionString(settings.ConnectionString).Dialect<MySQL57Dialect>().AdoNetBatchSize(100);
				case CustomDbType.SQLite:
					// SQLite connection strings go through PathHelper so that relative file paths
					// resolve the same way as in CreateConnection. Keywords are not read from the
					// database metadata, which Microsoft.Data.Sqlite does not provide.
					return MsSqliteConfiguration.Standard.ConnectionString(PathHelper.ResolvePath(settings.ConnectionString)).Dialect<SQLiteDialect>().AdoNetBatchSize(100).Raw("hbm2ddl.keywords", "none");
				case CustomDbType.Oracle:
					return OracleDataClientConfiguration.Oracle10.Driver<OracleManagedDataClientDriver>().ConnectionString(settings.ConnectionString).Dialect<Oracle10gDialect>().AdoNetBatchSize(100).DefaultSchema(settings.Database);
			}

			throw new ArgumentOutOfRangeException("DbType", settings.DbType, null);
		}

		/// <summary>
		/// Returns an unopened provider connection built from settings.ConnectionString;
		/// DbInstaller opens it and disposes of it with using.
		/// </summary>
		public static DbConnection CreateConnection(DbSettings settings)
		{
			switch (settings.DbType)
			{
				case CustomDbType.Postgres:
					return new NpgsqlConnection(settings.ConnectionString);
				case CustomDbType.MSSql:
					return new SqlConnection(settings.ConnectionString);
				case CustomDbType.MySql:
					return new MySqlConnection(settings.ConnectionString);
				case CustomDbType.SQLite:
					return new SqliteConnection(PathHelper.ResolvePath(settings.ConnectionString));
				case CustomDbType.Oracle:
					return new OracleConnection(settings.ConnectionString);
			}

			throw new ArgumentOutOfRangeException("DbType", settings.DbType, null);
		}

		/// <summary>
		/// Fills the engine's own template with ReplacePlaceHolders; for Oracle, a template whose
		/// user is SYS gets the sysdba clause appended to the end.
		/// </summary>
		public static string GetConnectionString(DbSettings settings, DBConnectionParameters parameters = null)
		{
			string result;
			switch (settings.DbType)
			{
				case CustomDbType.Postgres:
					result = ReplacePlaceHolders(settings.ConnectionStringPostgres, settings, parameters);
					break;
				case CustomDbType.MSSql:
					result = ReplacePlaceHolders(settings.ConnectionStringMSSql, settings, parameters);
					break;
				case CustomDbType.MySql:
					result = ReplacePlaceHolders(settings.ConnectionStringMySql, settings, parameters);
					break;
				case CustomDbType.SQLite:
					result = ReplacePlaceHolders(settings.ConnectionStringSQLite, settings, parameters);
					break;
				case CustomDbType.Oracle:
					result = ReplacePlaceHolders(settings.ConnectionStringOracle, settings, parameters);
					if (result.IndexOf("User Id=SYS", StringComparison.InvariantCultureIgnoreCase) > 0)
					{
						result += "DBA PRIVILEGE = sysdba";
					}

					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}

		/// <summary>
		/// Applies six placeholders in a fixed order. Host and Password fall back to settings when
		/// the parameter value is null. Database and User come from parameters whenever parameters
		/// is given, even if that value is null. Port and ServiceName come only from parameters, so
		/// without them the template's default is used.
		/// </summary>
		public static string ReplacePlaceHolders(string inputString, DbSettings settings, DBConnectionParameters parameters = null)
		{
			return
				//Host
				ReplacePlaceHolder(
					ReplacePlaceHolder(
						ReplacePlaceHolder(
							ReplacePlaceHolder(
								ReplacePlaceHolder(
									ReplacePlaceHolder(inputString, 
										"Host", 
										parameters?.Host ?? settings.Host), 
									"Port", 
									parameters?.Port), 
								"Database", 
								parameters == null ? settings.Database : parameters.Database), 
							"User", 
							parameters == null ? settings.User : parameters.User), 
						"Password", 
						parameters?.Password ?? settings.Password), 
					"ServiceName", 
					parameters?.ServiceName);
		}

		/// <summary>
		/// Replaces every {Name...} occurrence, rescanning from the start after each substitution.
		/// A non-null value replaces the whole brace group; with a null value, {Name:default}
		/// yields its default and a bare {Name} is removed. Example: "Port={Port:5432};" with null
		/// gives "Port=5432;".
		/// </summary>
		public static string ReplacePlaceHolder(string inputString, string placeHolderName, string placeHolderValue)
		{
			var retVal = inputString;

			var pos = retVal.IndexOf("{" + placeHolderName, StringComparison.Ordinal);
			while (pos > 0)
			{
				if (pos > 0)
				{
					var endPos = retVal.IndexOf("}", pos, StringComparison.Ordinal);
					if (endPos > 0)
					{
						var value = placeHolderValue;

						if (value == null)
						{
							var nameEndPos = pos + placeHolderName.Length + 1;

							if (retVal.Substring(nameEndPos++, 1) == ":")
							{
								value = retVal.Substring(nameEndPos, endPos - nameEndPos);
							}
						}

						if (endPos + 1 < retVal.Length)
						{
							retVal = retVal.Substring(0, pos) + value + retVal.Substring(endPos + 1);
						}
						else
						{
							retVal = retVal.Substring(0, pos) + value;
						}

					}
				}
				pos = retVal.IndexOf("{" + placeHolderName, StringComparison.Ordinal);
			}

			return retVal;
		}
	}
}
