// Test support: starts the program's scene (example/) as the start does, optionally against the
// game server stand-in in-process on a free loopback port, with its own temporary folders.
using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public sealed class Game : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		public GameServer.Server Server { get; private set; }
		public Commands Commands { get; private set; }
		string statePath;

		Game() { Directory.CreateDirectory(Dir); }

		/// <summary>The game with no server: the config host does not resolve, so it starts offline.</summary>
		public static Game Offline(Options options = null) { var g = new Game(); g.Start(options); return g; }

		/// <summary>The game pointed at a fresh server stand-in.</summary>
		public static Game Online(Options options = null, GameServer.ServerOptions serverOptions = null)
		{
			var g = new Game();
			g.StartServer(serverOptions ?? new GameServer.ServerOptions());
			g.Start(options);
			return g;
		}

		public void StartServer(GameServer.ServerOptions serverOptions)
		{
			serverOptions.Port = 0;
			serverOptions.StatePath ??= Path.Combine(Dir, "server-state.json");
			statePath = serverOptions.StatePath;
			Server = new GameServer.Server(serverOptions);
			Server.Start();
		}

		/// <summary>(Re)starts the program's scene, keeping the prefs file: a restart of the game.</summary>
		public void Start(Options options = null)
		{
			options ??= new Options();
			options.Prefs ??= Path.Combine(Dir, "prefs.json");
			if (Server != null) options.Config ??= Server.BaseUrl + "clientConfig.txt";
			Application.persistentDataPath = Path.Combine(Dir, "persistent");
			Application.temporaryCachePath = Path.Combine(Dir, "cache");
			Commands = Host.Start(options);
			Commands.Out = null;
		}

		public string Run(string line) { return Commands.Run(line); }

		/// <summary>The server stand-in's state as last written to its file.</summary>
		public GameServer.ServerState ServerState() { return GameServer.ServerState.Load(statePath); }

		public void Dispose()
		{
			Server?.Stop();
			Engine.Reset();
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}

	/// <summary>Collects what the game logs (Debug.Log writes to the console) while it lives.</summary>
	sealed class ConsoleCapture : IDisposable
	{
		readonly TextWriter saved = Console.Out;
		readonly StringWriter writer = new StringWriter();
		public ConsoleCapture() { Console.SetOut(TextWriter.Synchronized(writer)); }
		public string Text => writer.ToString();
		public void Dispose() { Console.SetOut(saved); }
	}
}
