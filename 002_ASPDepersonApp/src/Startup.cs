/*
 * Configures the web host's services and request pipeline. ConfigureServices registers MVC with
 * Newtonsoft JSON, Swagger generation with the custom operation filters, and the settings
 * bindings, then moves everything into an Autofac container that becomes the service provider.
 * Configure builds the pipeline so the error middleware wraps the synchronous-IO step, MVC and
 * Swagger, and it hooks the lifetime events. The database context is initialized only after the
 * application has started, and a failure there stops the application.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using ASP.Deperson.App.MiddleWare;
using ASP.Deperson.App.Swagger;
using ASP.Deperson.App.Wireup;
using ASP.Deperson.Logic.BusinessLogic;
using ASP.Deperson.Logic.DataAccess;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using ASP.Deperson.Logic.Types;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.OpenApi.Models;

namespace ASP.Deperson.App
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public IServiceProvider ConfigureServices(IServiceCollection services)
        {
            // UseMvc in Configure requires endpoint routing to be turned off.
            services.AddMvc(options => options.EnableEndpointRouting = false).AddNewtonsoftJson();

            services.AddSwaggerGen(
                c =>
                {
                    c.SwaggerDoc(
                        "v1",
                        new OpenApiInfo
                        {
                            Version = "v1",
                            Title = "Deperson API",
                            Description = "Deperszon alkalmazás REST interfész"
                        });

                    // "Dto" is removed from schema ids, e.g. ErrorDto appears as Error and
                    // DepersonResponseDto as DepersonResponse.
                    c.CustomSchemaIds(t => t.Name.Replace("Dto", ""));
                    // Filters run in registration order: ConsumesFilter sets the body content
                    // types first, BinaryPayloadFilter then replaces their schemas with binary,
                    // and RequiredParametersFilter runs last.
                    c.OperationFilter<ConsumesFilter>();
                    c.OperationFilter<ProducesFilter>();
                    c.OperationFilter<BinaryPayloadFilter>();
                    c.OperationFilter<RequiredParametersFilter>();
                });

            // Log categories starting with Microsoft are limited to Critical.
            services.AddLogging(options => { options.AddFilter("Microsoft", LogLevel.Critical); });

            // The binding runs when the options are first resolved, not at this call.
            services.Configure<FileSettings>(options => Configuration.GetSection("FileSettings").Bind(options));
            services.Configure<List<DepersonTypeInfo>>(options => Configuration.GetSection("DepersonTypes").Bind(options));

            // The module's registrations come first and Populate adds the framework services
            // afterwards; for any shared service type the later registration wins in Autofac.
            var builder = new ContainerBuilder();
            builder.RegisterModule(new DepersonAppModule());
            builder.Populate(services);
            var container = builder.Build();

            return new AutofacServiceProvider(container);
        }

        /// <summary>
        /// Kept so that OnStarted can stop the application after a failed database initialization.
        /// </summary>
        private IApplicationLifetime _applicationLifetime;

        public void Configure(IApplicationBuilder app, IHostingEnvironment env, IApplicationLifetime applicationLifetime)
        {
            this._applicationLifetime = applicationLifetime;

            // OnStarted runs once the host has fully started, so database initialization happens
            // after the server is already listening.
            applicationLifetime.ApplicationStarted.Register(OnStarted);
            applicationLifetime.ApplicationStopped.Register(OnStopped);

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Placed before MVC so exceptions thrown by actions and by the synchronous-IO step
            // reach its catch.
            app.UseMiddleware<ErrorHandlingMiddleware>();

            // The file actions read and write the bodies synchronously.
            app.Use((context, next) =>
            {
                // Some servers don't offer this feature; the flag is then left unchanged.
                var bodyControl = context.Features.Get<IHttpBodyControlFeature>();
                if (bodyControl != null)
                {
                    bodyControl.AllowSynchronousIO = true;
                }

                return next();
            });

            app.UseMvc();

            app.UseSwagger();
            app.UseSwaggerUI(
                c => { c.SwaggerEndpoint("/swagger/v1/swagger.json", "Deperson API V1"); });
        }

        private void OnStarted()
        {
            try
            {
                var dbSettings = new DbSettings();
                Configuration.GetSection("DbSettings").Bind(dbSettings);

                // Any failure here, e.g. an unreachable database, stops the application rather
                // than letting it serve without a database.
                DbContext.Initialize(dbSettings);

                Log.Information($"Application started successfully. DBType: {dbSettings.DbType}");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Alkalmazás inicializációs hiba: adatbázis nem elérhető!");
                Log.Error($"Application starting failed. {ex}");
                _applicationLifetime.StopApplication();
                Program.Wait();
            }
        }

        private void OnStopped()
        {
            Log.Information("Application stopped");
        }
    }
}
