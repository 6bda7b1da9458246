namespace ASP.Deperson.Logic.DataAccess
{
	/// <summary>
	/// Támogatott adatbázis típusok
	/// </summary>
	public enum CustomDbType
	{
		Postgres,
		MSSql,
		MySql,
		SQLite,
		Oracle
	}
}
