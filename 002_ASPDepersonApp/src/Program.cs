/*
 * Entry point that picks one of three modes: database installation ("-install" plus switches), a
 * Windows service ("-service" alone), or the web host in the console. It first fixes the content
 * root, builds the static Configuration from appsettings files and environment variables, and sets
 * up the application and traffic loggers. Install and CreateWebHostBuilder both read that static
 * Configuration, so it has to be built before either runs. Both loggers are flushed when Main
 * exits, whether it succeeds or fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ASP.Deperson.App.Wireup;
using ASP.Deperson.Logic.DataAccess;
using ASP.Deperson.Logic.Helpers;
using ASP.Deperson.Logic.Logging;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace ASP.Deperson.App
{
    public class Program
    {
        /// <summary>
        /// Set once in Main; Install and CreateWebHostBuilder read it, so it is null until Main has
        /// built it.
        /// </summary>
        public static IConfiguration Configuration { get; private set; }

        public static void Main(string[] args)
        {
            try
            {
                // Service mode needs exactly one argument; "-service" followed by anything else is
                // not service mode, and it then falls through to Install or the console host.
                var runAsservice = args.Length == 1 && args[0] == "-service";
                string contentRootPath;
                if (runAsservice)
                {
                    // Windows service-ként indításkor a current directory nem a service könyvtára, hanem a rendszer32, ezért módosítjuk
                    var rootPath = Process.GetCurrentProcess().MainModule.FileName;
                    contentRootPath = Path.GetDirectoryName(rootPath);
                }
                else
                {
                    // Console runs read their config files from the directory the program is
                    // started in.
                    contentRootPath = Directory.GetCurrentDirectory();
                }

                // appsettings.json is required and reloads on change. The environment file is
                // optional and defaults to appsettings.Production.json. Environment variables are
                // added last, so they override both files.
                Configuration = new ConfigurationBuilder()
                    .SetBasePath(contentRootPath)
                    .AddJsonFile("appsettings.json", false, true)
                    .AddJsonFile(
                        $"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json",
                        true)
                    .AddEnvironmentVariables()
                    .Build();

                var logSettings = new LogSettings();
                Configuration.GetSection("LogSettings").Bind(logSettings);

                // The application log uses the default template with level and exception. The
                // Debug flag lowers the minimum level from Information to Debug.
                var logger = CreateLoggerConfiguration(logSettings.ApplogPath);
                logger.Enrich.With(new ThreadIdEnricher());
                if (logSettings.Debug)
                {
                    logger.MinimumLevel.Debug();
                }
                else
                {
                    logger.MinimumLevel.Information();
                }

                Log.Logger = logger.CreateLogger();

                // The traffic log template has no level or exception, so each entry is only
                // timestamp, thread id and message.
                TrafficLog.Logger =
                    CreateLoggerConfiguration(
                            logSettings.TrafficlogPath,
                            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} ({ThreadId}) {Message}{NewLine}")
                        .Enrich.With(new ThreadIdEnricher())
                        .CreateLogger();

                // Service mode never installs. Otherwise Install returns true when it handled
                // "-install", and then no host is started.
                if (runAsservice || !Install(args))
                {
                    // The host gets an empty argument list, so the process arguments never reach
                    // its configuration.
                    var hostBuilder = CreateWebHostBuilder(new string[0]);
                    if (runAsservice)
                    {
                        // The host's content root is set separately from the configuration base
                        // path above, so both point at the executable's folder.
                        hostBuilder.UseContentRoot(contentRootPath);
                    }

                    var host = hostBuilder.Build();

                    if (runAsservice)
                    {
                        // RunAsService blocks until the service control manager stops the service.
                        host.RunAsService();
                    }
                    else
                    {
                        host.Run();
                    }
                }
            }
            catch (Exception ex)
            {
                // If the failure happened before Log.Logger was assigned, Serilog's default silent
                // logger drops this entry, leaving only the console output.
                Log.Error(ex.ToString());
                Console.WriteLine($"Ismeretlen eredetű hiba történt: {ex}");
                Wait();
            }
            finally
            {
                // Runs on both normal and failed exits, so buffered log entries are written out.
                Log.CloseAndFlush();
                TrafficLog.CloseAndFlush();
            }
        }

        /// <summary>
        /// The listening URL is taken from HostUrl in the static Configuration, so Main must have
        /// built it first.
        /// </summary>
        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>()
                .UseUrls(Configuration["HostUrl"]);

        /// <summary>
        /// Acts only on "-install" followed by at least one switch; "-install" alone returns false
        /// and the console host starts instead.
        /// </summary>
        private static bool Install(string[] args)
        {
            if (args.Length > 1 && args[0] == "-install")
            {
                DBConnectionParameters dbConnectionParameters = null;

                try
                {
                    // The switches after "-install" are mapped to DBConnectionParameters keys,
                    // e.g. "-port=5432" binds Port to 5432.
                    var installationArgsConfiguration = new ConfigurationBuilder()
                        .AddCommandLine(
                            args.Skip(1).ToArray(),
                            CommandLineArguments.SwitchMappings)
                        .Build();

                    dbConnectionParameters = new DBConnectionParameters();
                    installationArgsConfiguration.GetSection("DBConnectionParameters")
                        .Bind(dbConnectionParameters);

                    // Database settings come from the application configuration, while the
                    // connection details come from the command line.
                    var dbSettings = new DbSettings();
                    Configuration.GetSection("DbSettings")
                        .Bind(dbSettings);

                    Console.WriteLine("DB telepítés folyamatban...");

                    DbInstaller.CreateDb(
                        dbSettings,
                        dbConnectionParameters);

                    Console.WriteLine("DB telepítés sikeresen befejeződött.");
                }
                catch (Exception ex)
                {
                    // Any failure, including a bad switch or a failed install, is logged and
                    // answered with the usage text instead of being rethrown; Install still
                    // returns true, so no host starts.
                    Log.Error(ex.ToString());
                    Console.WriteLine(CommandLineArguments.GetUsage());
                }

                Wait();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Empty, so the error paths that call it carry on at once.
        /// </summary>
        public static void Wait()
        {
        }

        private static LoggerConfiguration CreateLoggerConfiguration(
            string path,
            string template = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level}] ({ThreadId}) {Message}{NewLine}{Exception}")
        {
            var loggerConfiguration = new LoggerConfiguration();

            path = PathHelper.ResolvePath(path);

            // A "{Date}" placeholder selects a rolling file sink that puts the date into each file
            // name, e.g. logs/app-{Date}.txt; any other path is written as one fixed file.
            if (path.Contains("{Date}"))
            {
                return loggerConfiguration.WriteTo.RollingFile(path, outputTemplate: template);
            }

            return loggerConfiguration.WriteTo.File(path, outputTemplate: template);
        }
    }
}
