/*
 * Checks small rules directly, without a host: connection string placeholders, the Oracle session
 * factory, shortened database names, error codes and messages, and line reading. Each test calls a
 * static helper or a constructor and compares its result against literal values.
 */
using ASP.Deperson.Logic.DataAccess;
using ASP.Deperson.Logic.Exceptions;
using ASP.Deperson.Logic.Helpers;
using Microsoft.Extensions.Configuration;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace ASP.Deperson.Tests
{
    /// <summary>
    /// The rules the jobs rest on: connection string templates, database names and error codes.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ConnectionString_FillsPlaceholders_FromSettingsOrInstallSwitches()
        {
            var settings = new DbSettings
            {
                DbType = CustomDbType.Postgres,
                Host = "localhost",
                User = "app",
                Password = "secret",
                Database = "deperson",
                ConnectionStringPostgres = "Host={Host};Port={Port:5432};Database={Database:postgres};Username={User};Password={Password}"
            };

            // Port has no value in the settings, so its default of 5432 is used; Database has a
            // value, so "deperson" replaces the default "postgres".
            Assert.Equal("Host=localhost;Port=5432;Database=deperson;Username=app;Password=secret",
                DbHelper.GetConnectionString(settings));

            // Install switches replace the settings; a database not given falls back to the default.
            Assert.Equal("Host=dbhost;Port=6000;Database=postgres;Username=admin;Password=pw",
                DbHelper.GetConnectionString(settings, new DBConnectionParameters { Host = "dbhost", Port = "6000", User = "admin", Password = "pw" }));

            // A placeholder with neither value nor default is removed.
            Assert.Equal("Server=;x", DbHelper.ReplacePlaceHolder("Server={Host};x", "Host", null));
        }

        [Fact]
        public void OracleSessionFactory_FailsOnlyWhenItConnects()
        {
            // The other settings come from the test configuration; only the type and the host are
            // changed.
            var settings = TestService.AppSettings.GetSection("DbSettings").Get<DbSettings>();
            settings.DbType = CustomDbType.Oracle;
            // The ".invalid" top-level domain is reserved and never resolves, so any attempt to
            // connect fails.
            settings.Host = "deperson-test.invalid";
            settings.ConnectionString = DbHelper.GetConnectionString(settings);

            // Building the factory opens a connection, so the Oracle driver's exception comes out
            // of CreateSessionFactory.
            Assert.Throws<OracleException>(() => SessionFactoryCreator.CreateSessionFactory(settings));
        }

        [Fact]
        public void GetDbName_ShortensOnlyNamesLongerThanThirtyCharacters()
        {
            // Thirteen characters, within the limit, so the name is unchanged.
            Assert.Equal("DepersonTable", "DepersonTable".GetDbName());
            // The 34-character name loses the vowels of "depersondatasourcetablenamelong" and
            // becomes 21 characters; the "_id" suffix is kept.
            Assert.Equal("dprsndtsrctblnmlng_id", "depersondatasourcetablenamelong_id".GetDbName());
            // Here only the middle segment loses its vowels, and the result is still 37 characters
            // long.
            Assert.Equal("fk_dprsntblfrgnky_datasourcereference", "fk_depersontableforeignkey_datasourcereference".GetDbName());
        }

        [Fact]
        public void Exceptions_CarryTheJobsErrorCode_AndTheControllersNamesMeanTheSame()
        {
            // Export_InvalidParameter has the value 6001 and ErrorType.Invalid equals
            // ClientDependent, so the alias and the original name give the same code and type.
            var exception = ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.Export_InvalidParameter, "fileName");

            Assert.Equal("6001", exception.ErrorCode);
            Assert.Equal(ErrorType.Invalid, exception.ErrorType);
            Assert.Equal("Hiányzó/hibás paraméter (fileName). Export nem lehetséges.", exception.ErrorMessage);
            // A number argument, here the line number used for the column-count error, still gives
            // the type's own code, 4006.
            Assert.Equal("4006", ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.DepersonFileHibasOszlopszam, 2).ErrorCode);
        }

        [Fact]
        public void CustomReadLineTest_SkipsEmptyLines_AndCutsEachLineOffTheText()
        {
            var text = "\n\nid;email\n\n1;a@b.hu";
            string newLine = null;

            // The leading empty lines are skipped, and each call removes the returned line from
            // text through the ref parameter.
            Assert.Equal("id;email", StringExtensions.CustomReadLineTest(ref text, ref newLine));
            Assert.Equal("1;a@b.hu", StringExtensions.CustomReadLineTest(ref text, ref newLine));
            Assert.Null(StringExtensions.CustomReadLineTest(ref text, ref newLine));
            // After the last line, the call returns null and newLine holds the break it found,
            // "\n".
            Assert.Equal("\n", newLine);
        }
    }
}
