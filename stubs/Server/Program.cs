// Stand-in for every server the scripts call: one small ASP.NET Core program on 127.0.0.1. It keeps what it is
// sent in its data folder and answers from that. Each Routes/*.cs file maps one server's routes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StandInServer
{
    public static class Server
    {
        /// <summary>Starts the server on 127.0.0.1:port over the data folder; port 0 takes a free port (see the returned app's Urls).</summary>
        public static WebApplication Start(string dataFolder, int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                // Its settings files are read once: a watcher each would outlast the servers that tests start and stop.
                ContentRootPath = AppContext.BaseDirectory, Args = new[] { "--hostBuilder:reloadConfigOnChange=false" },
            });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
            var store = new Store(Path.GetFullPath(dataFolder));
            builder.Services.AddSingleton(store);
            WebApplication app = builder.Build();
            app.UseWebSockets();
            foreach (MethodInfo map in typeof(Server).Assembly.GetTypes()
                         .Where(t => t.Namespace == "StandInServer.Routes")
                         .Select(t => t.GetMethod("Map", BindingFlags.Public | BindingFlags.Static, new[] { typeof(WebApplication), typeof(Store) }))
                         .Where(m => m != null))
                map.Invoke(null, new object[] { app, store });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The base address the started app listens on, e.g. http://127.0.0.1:5123.</summary>
        public static string BaseUrl(WebApplication app) => app.Urls.First().TrimEnd('/');

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            WebApplication app = Start(data, port);
            Console.WriteLine($"Stand-in server on {BaseUrl(app)}, data in {Path.GetFullPath(data)}");
            app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }
    }
}
