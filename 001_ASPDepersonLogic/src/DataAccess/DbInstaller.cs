/*
 * Creates a database on a server engine and installs the NHibernate schema into it. CreateDb runs
 * the engine's create script from the DB folder, points the connection at the new database, and
 * calls InstallDb to create and update tables from the mappings. It then runs an optional post
 * script. Every statement goes through RunCommand, which tolerates objects that already exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MySql.Data.MySqlClient;
using NHibernate.Dialect;
using NHibernate.Tool.hbm2ddl;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Serilog;
using System.Data.SqlClient;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace ASP.Deperson.Logic.DataAccess
{
	public static class DbInstaller
	{
		public static void CreateDb(DbSettings settings, DBConnectionParameters parameters)
		{
			// DbType is copied first because every later step switches on settings.DbType; SQLite
			// returns here without running scripts or InstallDb.
			settings.DbType = parameters.DbType;
			if (settings.DbType == CustomDbType.SQLite)
			{
				return;
			}

			settings.ConnectionString = DbHelper.GetConnectionString(settings, parameters);

			// Scripts are read from a DB folder next to the assembly.
			var path = Assembly.GetExecutingAssembly().Location.Replace("ASP.Deperson.Logic.dll", "") + "DB" + Path.DirectorySeparatorChar;

			switch (settings.DbType)
			{
				case CustomDbType.MSSql:
					path += "create_DB_MSSQL.sql";
					break;
				case CustomDbType.MySql:
					path += "create_DB_MySQL.sql";
					break;
				case CustomDbType.Oracle:
					path += "create_DB_Oracle.sql";
					break;
				case CustomDbType.Postgres:
					path += "create_DB_Postgres.sql";
					break;
				default:
					break;
			}

			ExecuteScript(path, settings);

			// After the script, the connection targets settings.Database, and for Oracle it logs
			// in as the user of that same name, matching the default schema GetConfigurer sets.
			parameters.Database = settings.Database;

			if (settings.DbType == CustomDbType.Oracle)
			{
				parameters.User = settings.Database;
				parameters.Password = settings.Password;
			}

			settings.ConnectionString = DbHelper.GetConnectionString(settings, parameters);

			InstallDb(settings, true);

			// create_DB_MSSQL.sql becomes create_DB_MSSQL_post.sql; the post script is optional.
			path = path.Replace(".sql", "_post.sql");

			if (File.Exists(path))
			{
				ExecuteScript(path, settings);
			}
		}

		public static void InstallDb(DbSettings settings, bool createDb = false)
		{
			// Does nothing unless createDb is set or the engine is SQLite. Creation statements run
			// first on one connection; for the other engines, a second pass reads live metadata
			// and runs the update script for anything still missing.
			if (createDb || settings.DbType == CustomDbType.SQLite)
			{
				var config = SessionFactoryCreator.BuildConfiguration(settings);

				var dialect = Dialect.GetDialect(config.Properties);

				var commandList = config.GenerateSchemaCreationScript(dialect).ToList();

				using (var connection = DbHelper.CreateConnection(settings))
				{
					connection.Open();
					foreach (var script in commandList)
					{
						RunCommand(script, connection);
					}
				}

				if (settings.DbType != CustomDbType.SQLite)
				{
					var dialect1 = Dialect.GetDialect(config.Properties);

					using (var connection = DbHelper.CreateConnection(settings))
					{
						connection.Open();
						foreach (var script in config.GenerateSchemaUpdateScript(dialect1, new DatabaseMetadata(connection, dialect1)))
						{
							RunCommand(script, connection);
						}
					}
				}
			}
		}

		private static void ExecuteScript(string scriptPath, DbSettings settings)
		{
			// Lines accumulate until one equals GO or ends with ';'. That batch runs on its own
			// new connection, with GO lines dropped and placeholders filled from settings only.
			// Lines after the last terminator never run.
			var sb = new StringBuilder();

			foreach (var line in File.ReadAllLines(scriptPath))
			{
				sb.AppendLine(line);

				if (line == "GO" || line.EndsWith(";"))
				{
					var command = sb.ToString();

					if (line == "GO")
					{
						command = command.Replace("GO" + Environment.NewLine, "");
					}

					command = DbHelper.ReplacePlaceHolders(command, settings);

					if (settings.DbType == CustomDbType.Oracle)
					{
						// Oracle commands are sent with the final ";" and line break (AppendLine's
						// Environment.NewLine) removed.
						command = command.Replace(";" + Environment.NewLine, "");
					}

					using (var connection = DbHelper.CreateConnection(settings))
					{
						connection.Open();
						RunCommand(command, connection);
					}

					sb.Clear();
				}
			}
		}

		/// <summary>
		/// Errors are logged at Debug level and swallowed only when the message shows an existing
		/// object: MySQL also accepts duplicate key, SQL Server any "already", and Oracle the two
		/// listed codes. This lets install steps be rerun; all other errors propagate.
		/// </summary>
		private static void RunCommand(string command, DbConnection connection)
		{
			using (var cmd = connection.CreateCommand())
			{
				try
				{
					cmd.CommandText = command;
					cmd.ExecuteNonQuery();
				}
				catch (MySqlException ex)
				{
					Log.Debug(ex.Message);

					if (!ex.Message.Contains("already exists")
						&& !ex.Message.Contains("duplicate key")
					)
					{
						throw;
					}
				}
				catch (PostgresException ex)
				{
					Log.Debug(ex.Message);

					if (!ex.MessageText.Contains("already exists"))
					{
						throw;
					}
				}
				catch (SqlException ex)
				{
					Log.Debug(ex.Message);

					if (!ex.Message.Contains("already"))
					{
						throw;
					}
				}
				catch (SqliteException ex)
				{
					Log.Debug(ex.Message);

					if (!ex.Message.Contains("already exists"))
					{
						throw;
					}
				}
				catch (OracleException ex)
				{
					Log.Debug(ex.Message);

					if (!ex.Message.Contains("ORA-00955")
						&& !ex.Message.Contains("ORA-02275"))
					{
						throw;
					}
				}

			}
		}
	}
}
