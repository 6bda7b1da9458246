/*
 * Holds the selected engine, credentials and one connection string template per engine;
 * ConnectionString holds the resolved string that DbHelper.GetConfigurer and CreateConnection
 * read.
 */
namespace ASP.Deperson.Logic.DataAccess
{
	public class DbSettings
	{
		public CustomDbType DbType { get; set; }

		public string Host { get; set; }

		public string User { get; set; }

		public string Password { get; set; }

		public string Database { get; set; }

		public string ConnectionStringPostgres { get; set; }

		public string ConnectionStringMSSql { get; set; }

		public string ConnectionStringMySql { get; set; }

		public string ConnectionStringSQLite { get; set; }

		public string ConnectionStringOracle { get; set; }

		public string ConnectionString { get; set; }

	}
}
