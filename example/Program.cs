// The start of the game as a console program: it does the engine's part (builds the scene and the
// prefabs, runs frames) and takes the player's input as typed commands, one a line (Commands.cs).
using System;
using UnityEngine;

namespace Example
{
	/// <summary>The settings a player or test can give; null leaves the default.</summary>
	public class Options
	{
		/// <summary>GameManager.clientConfigURL, the client config the game fetches first.</summary>
		public string Config;
		/// <summary>PlayerPrefs file; null keeps them in memory only.</summary>
		public string Prefs;
		/// <summary>A RuntimePlatform name, e.g. WindowsPlayer, Android, WindowsWebPlayer.</summary>
		public string Platform;
		/// <summary>The web page a web player runs on (Application.webSecurityHostUrl).</summary>
		public string Host;
		/// <summary>A SystemLanguage name, e.g. German.</summary>
		public string Language;
	}

	public static class Host
	{
		/// <summary>Empties the engine, builds the scene, runs its first frame and returns the command runner.</summary>
		public static Commands Start(Options options)
		{
			Engine.Reset();
			Scene.Build(options ?? new Options());
			Engine.Step();
			return new Commands();
		}
	}

	public static class Program
	{
		const string Usage = "usage: Example [--config URL] [--prefs FILE] [--platform NAME] [--host URL] [--language NAME]";

		public static int Main(string[] args)
		{
			var options = new Options();
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--help" || args[i] == "-h") {
					Console.WriteLine(Usage);
					return 0;
				}
				if (i + 1 >= args.Length) {
					Console.Error.WriteLine("missing value for " + args[i] + "\n" + Usage);
					return 2;
				}
				string value = args[++i];
				switch (args[i - 1]) {
				case "--config": options.Config = value; break;
				case "--prefs": options.Prefs = value; break;
				case "--platform": options.Platform = value; break;
				case "--host": options.Host = value; break;
				case "--language": options.Language = value; break;
				default:
					Console.Error.WriteLine("unknown option " + args[i - 1] + "\n" + Usage);
					return 2;
				}
			}

			// The user's desktop, where the game saves GIFs on a desktop platform.
			System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify));
			Commands game;
			try {
				game = Host.Start(options);
			} catch (ArgumentException e) {
				Console.Error.WriteLine(e.Message + "\n" + Usage);
				return 2;
			}
			bool echo = Console.IsInputRedirected;
			string line;
			while (!game.Quit && !Application.QuitRequested && (line = Console.ReadLine()) != null) {
				if (echo && line.Trim().Length > 0)
					Console.WriteLine("> " + line);
				game.Run(line);
			}
			return 0;
		}
	}
}
