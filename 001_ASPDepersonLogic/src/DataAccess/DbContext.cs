using System;
using NHibernate;

namespace ASP.Deperson.Logic.DataAccess
{
	/// <summary>
	/// Adatbázis környezet: induláskor felépíti a session factory-t, kérésenként egy NHibernate
	/// session-t ad.
	/// </summary>
	public class DbContext : IDisposable
	{
		private static ISessionFactory _sessionFactory;

		private ISession _session;

		/// <summary>
		/// A DbSettings sablonjaiból összeállítja a kapcsolódási karakterláncot, SQLite esetén
		/// létrehozza a sémát, majd felépíti a session factory-t.
		/// </summary>
		/// <param name="settings">Adatbázis beállítások</param>
		public static void Initialize(DbSettings settings)
		{
			settings.ConnectionString = DbHelper.GetConnectionString(settings);

			DbInstaller.InstallDb(settings);

			_sessionFactory = SessionFactoryCreator.CreateSessionFactory(settings);
		}

		/// <summary>
		/// A kéréshez tartozó session, első használatkor nyílik meg
		/// </summary>
		public ISession Session => _session ?? (_session = _sessionFactory.OpenSession());

		/// <inheritdoc />
		public void Dispose()
		{
			_session?.Dispose();
		}
	}
}
