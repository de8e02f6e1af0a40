/*
 * Boots the service in a fixed order: the database first, then the caches, then one instance of
 * each concrete BaseRoute subclass in that assembly, then the background servers, and last the
 * HTTP listener, which is handed the cancellation token.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Routes.V1;
using ralnoTia.Service;
using SimpleHttp;

namespace ralnoTia
{
    /// <summary>
    /// Console start: database, caches, routes, servers, then HTTP on client_address:client_port until stopped.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            CancellationTokenSource stop = new CancellationTokenSource();
            // Setting e.Cancel keeps Ctrl+C from killing the process, so the cancelled token can
            // end the listener instead.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };
            // Wait blocks Main until listening ends; a failure comes back wrapped in an
            // AggregateException.
            Start(stop.Token).Wait();
        }

        public static Task Start(CancellationToken token)
        {
            new DatabaseService().InitializeDatabaseIfNeeded();
            InitCacheList.InitCache();
            //each route class registers its routes in its constructor
            foreach (Type type in typeof(BaseRoute).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseRoute)) && !t.IsAbstract))
            {
                // The true argument also allows a non-public parameterless constructor.
                Activator.CreateInstance(type, true);
            }
            ServiceSetup.InitServer();
            string prefix = "http://" + ConfigurationManager.AppSettings["client_address"] + ":" + ConfigurationManager.AppSettings["client_port"] + "/";
            Console.WriteLine("Listening on " + prefix);
            return HttpServer.ListenAsync(prefix, token);
        }
    }
}
