// Stand-in for the game's web server (clientConfig.txt and api.php), which can't be had: the command
// line. It serves on 127.0.0.1 until Ctrl+C or a kill; it never reads stdin, so it can run in the background.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		const string Usage = "usage: GameServer [--port N] [--state FILE] [--items FILE] [--mods DIR] [--min-version Platform=N]... [--drop-interval SECONDS]";

		public static int Main(string[] args)
		{
			var options = new ServerOptions();
			try {
				for (int i = 0; i < args.Length; i++) {
					string name = args[i];
					if (name == "--help" || name == "-h") {
						Console.WriteLine(Usage);
						return 0;
					}
					if (i + 1 >= args.Length)
						throw new FormatException("missing value for " + name);
					string value = args[++i];
					switch (name) {
					case "--port": options.Port = int.Parse(value, CultureInfo.InvariantCulture); break;
					case "--state": options.StatePath = value; break;
					case "--items": options.ItemsPath = value; break;
					case "--mods": options.ModsFolder = value; break;
					case "--drop-interval": options.DropIntervalSeconds = double.Parse(value, CultureInfo.InvariantCulture); break;
					case "--min-version":
						int eq = value.IndexOf('=');
						if (eq <= 0)
							throw new FormatException("--min-version wants Platform=N");
						options.MinVersion[value.Substring(0, eq)] = int.Parse(value.Substring(eq + 1), CultureInfo.InvariantCulture);
						break;
					default: throw new FormatException("unknown option " + name);
					}
				}
			} catch (FormatException e) {
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}

			Server server;
			try {
				server = new Server(options);
				server.Start();
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException || e is HttpListenerException) {
				Console.Error.WriteLine("GameServer: " + e.Message);
				return 1;
			}
			Console.WriteLine("GameServer listening on " + server.BaseUrl);

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();	// SIGTERM; the state is already on disk
			stop.Wait();
			server.Stop();
			return 0;
		}
	}
}
