// Stand-in for the Dash backend: the command line (dotnet run --project stubs/DashServer -- --urls http://127.0.0.1:5080 --data stubs/DashServer/data.json).
using System;
using System.IO;

namespace DashServer
{
    public static class Program
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        public static int Main(string[] args)
        {
            string url = DefaultUrl;
            string data = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if ((arg == "--urls" || arg == "--data") && i + 1 < args.Length)
                {
                    if (arg == "--urls")
                    {
                        // Keeps only the first of several semicolon-separated addresses, while
                        // ASP.NET's --urls listens on every one of them.
                        url = args[++i].Split(';')[0];
                    }
                    else
                    {
                        data = args[++i];
                    }
                }
                else if (arg == "--help" || arg == "-h")
                {
                    Console.WriteLine("DashServer [--urls http://127.0.0.1:PORT] [--data data.json]");
                    return 0;
                }
                else
                {
                    Console.Error.WriteLine($"Unknown argument '{arg}'. Use --urls and --data.");
                    return 2;
                }
            }

            RunningServer server;
            try
            {
                server = Server.Start(url, data, Console.Out);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is InvalidDataException || ex is UriFormatException)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }

            using (server)
            {
                Console.WriteLine($"Dash stand-in backend on {server.BaseUrl} (API {server.BaseUrl}api/, chat {server.ChatHubUrl}, Google Maps {server.BaseUrl}maps/api/) with {Path.GetFullPath(data)}. Ctrl+C stops it.");
                server.WaitForShutdownAsync().GetAwaiter().GetResult();
            }

            return 0;
        }
    }
}
