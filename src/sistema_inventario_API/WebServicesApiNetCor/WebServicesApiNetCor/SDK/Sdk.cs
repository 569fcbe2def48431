/*
 * Sets up logging, services and the request pipeline for the host. The Startup constructor creates
 * the log4net repository that every controller and repository fetches loggers from, so it must run
 * before any of them log. ConfigureServices registers MVC and Swagger. Configure enables Swagger
 * in development, logs host details and then turns on MVC routing. SDKProperties hands the same
 * repository to Base.
 */
using Microsoft.AspNetCore.Http;

using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

using log4net;
using log4net.Config;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Swashbuckle.AspNetCore.Swagger;

using log4net.Repository;
using System.Reflection;

namespace WebServicesApiNetCor
{
    public class SDKProperties
    {
        public static ILoggerRepository LogRepository { get; set; }
    }
    /// <summary>
    /// The static logger reads SDKProperties.LogRepository.Name when Base is first used. Touching
    /// Base before Startup's constructor has run therefore throws a TypeInitializationException.
    /// </summary>
    public class Base
    {
        //declaración del logger
        public static readonly ILog log = LogManager.GetLogger(SDKProperties.LogRepository.Name, typeof(Base));
        public static void LogTest()
        {
            log.Info("Info test");
            log.Warn("Warn test");
            log.Error("Error test");
        }

    }

    public class Startup
    {
        //configuración de log4net.
        public static ILoggerRepository repository { get; set; }

        public Startup(IConfiguration configuration)
        {

            try
            {
                Configuration = configuration;
                // The repository name is fixed. log4net.config is read relative to the process's
                // current directory, because this runs before Configure changes that directory.
                repository = LogManager.CreateRepository("NETCoreRepository");
                XmlConfigurator.Configure(repository, new FileInfo("log4net.config"));
                SDKProperties.LogRepository = repository;
            }
            catch (System.Exception e)
            {
                Console.WriteLine("Hubo error al inicar aplicativo: " + e.Message, "ERROR");
            }


        }

        public IConfiguration Configuration { get; set; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // UseMvc in Configure requires endpoint routing to be turned off on newer ASP.NET Core
            // versions.
            services.AddMvc(options => options.EnableEndpointRouting = false).SetCompatibilityVersion(CompatibilityVersion.Version_2_1);

            // Register the Swagger generator, defining 1 or more Swagger documents
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "My API", Version = "v1" });
            });

            // Registers the configuration instance Startup received, so anything resolving
            // IConfiguration sees the same values.
            services.AddSingleton<IConfiguration>(_ => Configuration);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            ILog log = LogManager.GetLogger(repository.Name, typeof(Startup));
            try
            {
                log.Info("EJECUTANDOSE");
                // Relative paths opened after this point resolve against the content root, which
                // Program set to the launch directory.
                Directory.SetCurrentDirectory(env.ContentRootPath);

                if (env.IsDevelopment())
                {

                    app.UseDeveloperExceptionPage();

                    // Enable middleware to serve generated Swagger as a JSON endpoint.
                    app.UseSwagger();

                    // Enable middleware to serve swagger-ui (HTML, JS, CSS, etc.), specifying the Swagger JSON endpoint.
                    app.UseSwaggerUI(c =>
                    {
                        c.SwaggerEndpoint("/swagger/v1/swagger.json", "My API V1");
                        // An empty prefix serves the Swagger UI at the site root.
                        c.RoutePrefix = string.Empty;
                    });
                }
                else
                {
                    app.UseHsts();
                }


                log.Info("APP: " + Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title);
                string version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
                log.Info("VERSION: " + version);
                string sO = RuntimeInformation.OSDescription;
                log.Info("SISTEMA OPERATIVO: " + sO);

                // Only the host's first IPv4 address is logged; a DNS failure lands in the catch
                // below.
                var host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        log.Info("IP LOCAL: " + ip.ToString());
                        break;
                    }
                }
                // Everything sits in one try, so these two registrations happen only if the
                // logging steps above succeed. UseMvc attaches the controllers' attribute routes.
                app.UseHttpsRedirection();

                app.UseMvc();
            }
            catch (System.Exception e)
            {
                log.Info("Hubo el siguiente error:" + e.Message);
            }
        }


    }

}
