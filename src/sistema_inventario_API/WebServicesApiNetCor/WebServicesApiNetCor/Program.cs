/*
 * Starts the API. It reads appsettings.json and then the command-line arguments, so command-line
 * values override the file. It stores the connection string in Modulo for the repositories and
 * runs a Kestrel host with Startup on the configured URL. Any startup exception is printed to the
 * console, and Main then returns.
 */
using System;
using System.IO;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using WebServicesApiNetCor.Util;

namespace WebServicesApiNetCor
{
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                var config = new ConfigurationBuilder()
                       .SetBasePath(Directory.GetCurrentDirectory())
                       .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                       .AddCommandLine(args).Build();

                Modulo.connectionString = config["DefaultConnection:ConnectionString"];
                var puerto = config["Kestrel:EndPoints:Http:Url"];
                // A missing or empty Kestrel:EndPoints:Http:Url falls back to the fixed URL below.
                // A --Kestrel:EndPoints:Http:Url=... command-line argument overrides the file.
                if(string.IsNullOrEmpty(puerto))
                    puerto = "http://192.168.80.33:8000";
                var host = new WebHostBuilder()
                .UseKestrel()
                .UseUrls(puerto)
                .UseContentRoot(Directory.GetCurrentDirectory())
                .UseIISIntegration()
                .UseStartup<Startup>()
                .UseConfiguration(config)
                .Build();

                host.Run();
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>();
    }
}
