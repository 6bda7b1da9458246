/*
 * Hosts the application's Startup on an in-memory TestServer, using appsettings.json from the test
 * output folder. Each instance creates its own temp folder, points the SQLite connection string at
 * a database file there and sends the static traffic logger to a file in the same folder. Send
 * builds and sends a request, then blocks on the result; Deperson wraps a JSON body, and Text and
 * Json read responses. Because TrafficLog.Logger is static, the assembly attribute runs tests one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using ASP.Deperson.App;
using ASP.Deperson.Logic.Logging;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASP.Deperson.Tests
{
    /// <summary>
    /// The real Startup on a TestServer, with the shipped appsettings.json, its own SQLite file
    /// and its own traffic log.
    /// </summary>
    public sealed class TestService : IDisposable
    {
        /// <summary>
        /// Loaded once for all tests, so the tests can read salts and HostUrl to compute expected
        /// values.
        /// </summary>
        public static readonly IConfiguration AppSettings = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();

        /// <summary>
        /// A fresh GUID folder per instance, so every instance starts with an empty database and
        /// log.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "deperson-" + Guid.NewGuid().ToString("N"));
        private readonly TestServer _server;
        private readonly HttpClient _client;

        public TestService(IDictionary<string, string> settings = null)
        {
            Directory.CreateDirectory(Folder);
            // Replaces the process-wide logger, so the logger belongs to the newest instance.
            TrafficLog.Logger = new LoggerConfiguration().WriteTo.File(TrafficLogPath).CreateLogger();

            var overrides = new Dictionary<string, string> { ["DbSettings:ConnectionStringSQLite"] = $"Data Source={Folder}/deperson.db" };
            // Caller settings are laid over the default database path, so a caller can also
            // replace the connection string.
            foreach (var setting in settings ?? overrides)
            {
                overrides[setting.Key] = setting.Value;
            }

            // In-memory settings are added last and so override the JSON file's values.
            _server = new TestServer(WebHost.CreateDefaultBuilder()
                .UseContentRoot(AppContext.BaseDirectory)
                .UseStartup<Startup>()
                .ConfigureAppConfiguration(c => c.AddInMemoryCollection(overrides)));
            _client = _server.CreateClient();
        }

        public string TrafficLogPath => Path.Combine(Folder, "traffic.log");

        public HttpResponseMessage Send(HttpMethod method, string url, string body = null, string contentType = "text/csv")
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, contentType);
            }

            // Blocks on the async call, so tests can use plain synchronous assertions.
            return _client.SendAsync(request).Result;
        }

        public HttpResponseMessage Deperson(string dataSource, string value, string type = "email") =>
            Send(HttpMethod.Post, "/api/v1/deperson/" + dataSource,
                new JObject { ["originalValue"] = value, ["originalValueType"] = type }.ToString(), "application/json");

        public static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        public static JObject Json(HttpResponseMessage response) => JObject.Parse(Text(response));

        /// <summary>
        /// Closes the client, then the server, then the logger, which also releases the traffic log
        /// file.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
            (TrafficLog.Logger as IDisposable)?.Dispose();
        }
    }
}
