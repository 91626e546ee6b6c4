/*
 * Wires the UI service: one message queue instance shared through dependency injection, a
 * startup-status singleton, CORS, SignalR hubs, and MVC controllers with a global exception
 * filter. Requests pass through routing, CORS and the hub and controller endpoints; anything those
 * do not match falls through to the static file server for the web app. The queue lives as long as
 * this object and is disposed with it.
 */
using System;
using System.Text.Json;
using IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MessageQueue;
using UIService.Exceptions;
using Models;
using UIService.Utils;
using UIService.Hubs;
using Message = MessageQueue.Messages.Message;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Hosting;
namespace UIService
{
    public class Startup : IDisposable
    {
        private readonly IConfiguration _config;
        private readonly ILogger<IRabbitMessageQueue> _logger;
        private readonly string _serviceCorsPolicy = "CorsPolicy";
        private MessageQueue.MessageQueue rmq;

        public Startup(IConfiguration config, ILogger<IRabbitMessageQueue> logger)
        {
            _config = config;
            _logger = logger;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // The queue is created here so the same instance can be handed to CommonStorage below
            // and disposed by Dispose.
            rmq = new MessageQueue.MessageQueue("UI", _config, _logger);
            services.AddSingleton<IRabbitMessageQueue>(rmq);
            // CommonStorage is built immediately, so configuring services waits on its
            // startup-status query for up to five seconds.
            services.AddSingleton<CommonStorage>(new CommonStorage(rmq));
            // Allows any method and header from the listed local origins, with credentials;
            // credentials require explicit origins rather than a wildcard.
            services.AddCors(options =>
                options.AddPolicy(_serviceCorsPolicy, builder =>
                    builder.AllowAnyMethod().AllowAnyHeader()
                        .WithOrigins("http://localhost:4200")
                        .WithOrigins("http://localhost")
                        .WithOrigins("http://127.0.0.1")
                        .AllowCredentials()
                        .Build()));
            // A null naming policy keeps hub payload property names as declared instead of
            // camel-casing them; the DefaultContractResolver below does the same for controllers.
            services.AddSignalR()
                .AddJsonProtocol(opt => { opt.PayloadSerializerOptions.PropertyNamingPolicy = null; });

            services.AddMvc(option => option.Filters.Add(typeof(ExceptionFilter)))
                    .AddNewtonsoftJson(config =>
                    {
                        // A property that would loop back to an object already being serialized is
                        // skipped instead of throwing.
                        config.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                        config.SerializerSettings.ContractResolver = new DefaultContractResolver();
                    })
                    .SetCompatibilityVersion(CompatibilityVersion.Version_3_0);
            services.Configure<FormOptions>(x =>
            {
                // Raises the form value and multipart body length limits to int.MaxValue;
                // Kestrel's MaxRequestBodySize in Program still caps the whole body.
                x.ValueLengthLimit = int.MaxValue;
                x.MultipartBodyLengthLimit = int.MaxValue;
            });
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
            _logger?.LogInformation("Environment: " + env.EnvironmentName);
            if (env.EnvironmentName == Environments.Development)
            {
                app.UseDeveloperExceptionPage();
            }

            // Routing must come before CORS and endpoints so the policy applies to matched hub and
            // controller routes.
            app.UseRouting();

            app.UseCors(_serviceCorsPolicy);

            app.UseEndpoints(config =>
            {
                config.MapHub<NotificationHub>("/api/notify");
                config.MapHub<PositionHub>("/api/status/position");
                config.MapHub<GnssHub>("/api/status/gnss");
                config.MapHub<CorrectionsHub>("/api/status/corrections");
                config.MapHub<InsHub>("/api/status/ins");
                config.MapHub<MfInfoHub>("/api/status/mfinfo");
                config.MapHub<LBandHub>("/api/status/lband");
                config.MapHub<InterferenceHub>("/api/status/interference");
                config.MapControllers();
            });

            // Registered after the endpoints so it only sees requests they did not handle; the
            // folder comes from Configuration:WebUI.
            app.UseAngularApp(_config.GetSection("Configuration:WebUI").Value);

            _logger?.LogInformation("Starting UI Service v" + _config.GetSection("Version").Value);
        }

        public void Dispose()
        {
            rmq?.Dispose();
        }
    }

    internal static class AngularApp
    {
        /// <summary>
        /// Serves the app folder through AngularFileProvider with index.html as the only default
        /// file name, so a directory-like path returns the app shell.
        /// </summary>
        public static IApplicationBuilder UseAngularApp(
            this IApplicationBuilder app, string path)
        {
            var options = new FileServerOptions
            {
                FileProvider = new AngularFileProvider(path),
            };
            options.DefaultFilesOptions.DefaultFileNames.Clear();
            options.DefaultFilesOptions.DefaultFileNames.Add("index.html");

            app.UseFileServer(options);

            return app;
        }
    }
}
