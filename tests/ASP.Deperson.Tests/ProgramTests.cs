/*
 * Runs the built Deperson executable as a separate process, and calls Program.Main directly for
 * the install switches. The tests then check the API, the log files and the database the program
 * created. Settings reach the program through environment variables, where "__" stands for the ':'
 * of nested keys. The start test waits for the app log to report startup before sending requests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ASP.Deperson.App;
using Xunit;
using static ASP.Deperson.Tests.TestService;

namespace ASP.Deperson.Tests
{
    /// <summary>
    /// The program as a user starts it: the console and service modes, and the database install.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The empty argument starts console mode; "-service" goes through RunAsService, which in
        /// the extension shown just calls host.Run().
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("-service")]
        public void Start_CreatesTheSchemaAndLogs_AndServesTheApi(string arguments)
        {
            var folder = Path.Combine(Path.GetTempPath(), "deperson-" + Guid.NewGuid().ToString("N"));
            // Port 0 makes the OS pick a free port. The listener is stopped right away, so the
            // started program can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Deperson"), arguments)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true
            };
            startInfo.Environment["HostUrl"] = url;
            startInfo.Environment["DbSettings__ConnectionStringSQLite"] = $"Data Source={folder}/deperson.db";
            startInfo.Environment["LogSettings__ApplogPath"] = $"{folder}/app.log";
            // In the interpolated string, {{Date}} becomes a literal {Date} in the path; the
            // assertion at the end finds the log file with the pattern traffic-*.log.
            startInfo.Environment["LogSettings__TrafficlogPath"] = $"{folder}/traffic-{{Date}}.log";

            using (var process = Process.Start(startInfo))
            using (var client = new HttpClient())
            {
                try
                {
                    // The database is initialized once the host has started.
                    var appLog = $"{folder}/app.log";
                    // Polls at most 100 times, 300 ms apart, which is about 30 seconds. The loop
                    // only stops waiting; if startup failed, the request below fails instead.
                    for (var i = 0; i < 100 && !(File.Exists(appLog) && File.ReadAllText(appLog).Contains("Application started successfully. DBType: SQLite")); i++)
                    {
                        Thread.Sleep(300);
                    }

                    var version = client.GetStringAsync(url + "/api/v1/version").Result;
                    Assert.Equal($"{{\"versionNumber\":\"{typeof(Startup).Assembly.GetName().Version}\"}}", version);

                    var deperson = client.PostAsync(url + "/api/v1/deperson/start",
                        new StringContent("{\"originalValue\":\"a@b.hu\",\"originalValueType\":\"Email\"}", Encoding.UTF8, "application/json")).Result;
                    // A value seen for the first time is expected to return 201 Created.
                    Assert.Equal(HttpStatusCode.Created, deperson.StatusCode);
                }
                finally
                {
                    // The process is killed in finally, so it does not keep running and holding
                    // the port when an assertion fails.
                    process.Kill();
                    process.WaitForExit();
                }
            }

            // The traffic log is read after the process has exited and must contain the version
            // request made above.
            Assert.Contains("Request: Url: /api/v1/version; Method: GET;", File.ReadAllText(Directory.GetFiles(folder, "traffic-*.log")[0]));
        }

        [Fact]
        public void Install_CreatesThePostgresDatabase_ThatTheServiceUsesAsItsUser()
        {
            var settings = new Dictionary<string, string>
            {
                ["DbSettings:DbType"] = "Postgres",
                ["DbSettings:Database"] = "deperson_test",
                ["DbSettings:User"] = "deperson_test_app"
            };
            foreach (var setting in settings)
            {
                // Configuration keys are turned into environment variable names by replacing ':'
                // with "__".
                Environment.SetEnvironmentVariable(setting.Key.Replace(":", "__"), setting.Value);
            }

            try
            {
                // The -user and -password switches are the credentials used for the install
                // itself; the service's own user and database come from the environment settings
                // above.
                Program.Main(new[] { "-install", "-dbtype=Postgres", "-host=localhost", "-user=postgres", "-password=postgres" });
            }
            finally
            {
                foreach (var setting in settings)
                {
                    // The variables are cleared even when the install fails, so later tests in the
                    // same process do not see them.
                    Environment.SetEnvironmentVariable(setting.Key.Replace(":", "__"), null);
                }
            }

            using (var service = new TestService(settings))
            {
                // A fresh value each run means a new pair is made, so 201 Created is expected even
                // against a database that already exists.
                var value = Guid.NewGuid().ToString("N") + "@example.hu";
                var created = service.Deperson("install", value);
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);
                // "install" is used as the data source code in both requests, so the reperson
                // lookup finds the pair that was just created.
                var reperson = service.Send(HttpMethod.Get, "/api/v1/reperson/install/" + Json(created)["depersonValue"]);
                Assert.Equal(value, (string)Json(reperson)["originalValue"]);
            }
        }

        [Fact]
        public void Install_WithAWrongSwitch_PrintsTheUsage()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured so the usage text can be checked; the original writer is
            // put back in finally.
            Console.SetOut(output);
            try
            {
                Program.Main(new[] { "-install", "-dbtype=Nosuch" });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Használat:", output.ToString());
        }
    }
}
