/*
 * Builds the NHibernate configuration from DbSettings through DbHelper.GetConfigurer, adding every
 * Fluent map in this assembly plus the shared conventions. DbInstaller.InstallDb uses
 * BuildConfiguration for schema scripts, while CreateSessionFactory turns it into a session
 * factory.
 */
using System;
using System.Data.Common;
using System.Net.Sockets;
using System.Reflection;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using Npgsql;
using NHibernate;
using ASP.Deperson.Logic.Exceptions;
using ASP.Deperson.Logic.Helpers;

namespace ASP.Deperson.Logic.DataAccess
{
	public class SessionFactoryCreator
	{
		public static ISessionFactory CreateSessionFactory(DbSettings settings)
		{
			var config = BuildConfiguration(settings);
			// Sessions from this factory keep their ADO.NET connection until the session is
			// closed.
			config.SetProperty("connection.release_mode", "on_close");

			try
			{
				return config.BuildSessionFactory();
			}
			catch (Exception ex)
			{
				// Socket and Postgres failures become business exceptions; every other exception
				// is rethrown unchanged.
				if (ex is SocketException)
				{
					throw ExceptionHelper.CreateException(ErrorType.BusinessError, 
						ExceptionTypes.AppinditasAdatbeleres);
				}

				if (ex is PostgresException)
				{
					throw ExceptionHelper.CreateException(ErrorType.BusinessError, 
						ExceptionTypes.AppinditasHianyzoadatb);
				}

				throw;
			}
		}

		public static global::NHibernate.Cfg.Configuration BuildConfiguration(DbSettings settings)
		{
			var configurer = DbHelper.GetConfigurer(settings);

			var result = Fluently.Configure()
				.Database(configurer)
				.Database(configurer)
				.Mappings(m =>
				{
					m.FluentMappings.AddFromAssembly(Assembly.GetExecutingAssembly());
					Conventions.SetupConventions(m, 50);
				}).BuildConfiguration();

			return result;
		}
	}
}
