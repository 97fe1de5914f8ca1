/*
 * Tests local and cloud saves, the saved volume and Save and Quit. Each test saves, restarts with
 * game.Start and compares State strings taken before and after. PlaceAMachine meets the first
 * goals and places one machine so the save has content, and ClickInOptions presses one button in
 * the options menu. The cloud tests register online first because saves upload to the account.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SaveTests
	{
		/// <summary>Meets the first three goals (pan, zoom, buy a machine) by placing a one input machine.</summary>
		static void PlaceAMachine(Game game)
		{
			game.Run("hold Pan Up 1 0.3");
			game.Run("wait 0.5");
			game.Run("scroll 1");
			game.Run("wait 1");
			game.Run("click MenuButton Buy");
			game.Run("click One input machine");
			// The click at (19.2, 19) ends up stored at (19.36, 19.04), as the expected state in
			// ALocalSaveComesBackAfterARestart shows.
			game.Run("mouse 19.2 19");
			game.Run("down 0");
			game.Run("up 0");
			game.Run("click Buy Back");
			game.Run("wait 0.5");
		}

		static void ClickInOptions(Game game, string button)
		{
			game.Run("click MenuButton Options");
			game.Run("click " + button);
			game.Run("wait 0.5");
		}

		/// <summary>Cash, progression level and the placed objects (prefab and floor position).</summary>
		static string State()
		{
			// Sorted so the string does not depend on the order objects are found in; with nothing
			// placed it ends in ", ".
			var placed = Object.FindObjectsOfType<ItemData>().Select(i => i.prefabName + " " + (Vector2)i.transform.position).OrderBy(s => s);
			return (ulong)GameManager.getInstance().cash + " b, level " + Progression.getInstance().progressionLevel + ", " + string.Join("; ", placed);
		}

		[Fact]
		public void ALocalSaveComesBackAfterARestart()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			PlaceAMachine(game);
			string saved = State();
			// Compared with the fresh "1000 b, level 0, " state seen in the next test, this state
			// has 100 less cash, level 3 and the machine.
			Assert.Equal("900 b, level 3, Entities/one input machine (19.36, 19.04)", saved);
			ClickInOptions(game, "Save");

			game.Start();
			game.Run("wait 1");
			Assert.True(Steps.InGame());
			Assert.False(GameManager.getInstance().getOffline());
			Assert.Equal(saved, State());
			// Restarting with the same prefs keeps the local save, and no cloud load is offered.
			Assert.False(UIManager.instance.cloudLoadPanel.activeSelf);
		}

		[Fact]
		public void ACloudSaveLoadsOnAFreshStart()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			PlaceAMachine(game);
			string saved = State();
			ClickInOptions(game, "Save");

			// A separate prefs file means there is no local save, so after login the fresh game
			// shows with the cloud load panel.
			game.Start(new Example.Options { Prefs = Path.Combine(game.Dir, "other-prefs.json") });
			Steps.LogIn(game, "comrade", "secret");
			Assert.True(UIManager.instance.cloudLoadPanel.activeSelf);
			Assert.Equal("1000 b, level 0, ", State());

			game.Run("click Load Cloud Save");
			game.Run("wait 0.5");
			Assert.Equal(saved, State());
			Assert.False(UIManager.instance.cloudLoadPanel.activeSelf);
		}

		[Fact]
		public void ACloudSaveThatFailsToLoadKeepsTheCurrentGame()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			PlaceAMachine(game);
			string saved = State();
			ClickInOptions(game, "Save");
			// A newer cloud save that decompresses but does not load: its cash is not a number.
			string file = LZFCompression.CompressString("{\"playerCash\": \"lots\"}");
			var gm = GameManager.getInstance();
			using (var http = new HttpClient())
				http.Send(new HttpRequestMessage(HttpMethod.Post, gm.GetWebApiUrl()) { Content = new FormUrlEncodedContent(new Dictionary<string, string> {
					["action"] = "saveGame", ["userID"] = gm.userID.ToString(), ["token"] = gm.authToken, ["shardID"] = gm.shardID.ToString(),
					["saveData"] = file, ["checksum"] = GameServer.Server.Crc32(file) }) }).EnsureSuccessStatusCode();

			game.Start();
			game.Run("wait 1");
			game.Run("click Load Cloud Save");
			game.Run("wait 0.5");
			// The failed load leaves the placed machine and cash as they were, shows a popup and
			// keeps the cloud load panel open.
			Assert.Equal(saved, State());
			Assert.Contains("could not be loaded", Steps.Popup());
			Assert.True(UIManager.instance.cloudLoadPanel.activeSelf);
		}

		[Fact]
		public void ASaveMadeOfflineKeepsTheCloudSaveCountSoTheOlderCloudSaveIsNotOffered()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			// The first save runs online and the second runs offline after the server stops; the
			// later online restart must not offer the older cloud save.
			ClickInOptions(game, "Save");
			game.Server.Stop();
			game.Start();
			game.Run("wait 1");
			game.Run("click Popup OK");
			Assert.True(GameManager.getInstance().getOffline());
			ClickInOptions(game, "Save");

			game.Server.Start();
			game.Start();
			game.Run("wait 1");
			Assert.False(GameManager.getInstance().getOffline());
			Assert.False(UIManager.instance.cloudLoadPanel.activeSelf);
		}

		[Fact]
		public void TheVolumeSetInOptionsComesBackFromTheSave()
		{
			using var game = Game.Offline();
			game.Run("wait 2");
			game.Run("click Popup OK");
			game.Run("click MenuButton Options");
			game.Run("type Volume 0.3");
			game.Run("click Save");
			game.Run("wait 0.5");

			game.Start();
			game.Run("wait 2");
			game.Run("click Popup OK");
			game.Run("click MenuButton Options");
			Assert.Contains("Volume: 0.3", game.Run("show"));
			Assert.Equal(0.3f, AudioListener.volume);
		}

		[Fact]
		public void SaveAndQuitQuitsOnlyAfterTheUploadIsConfirmed()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			game.Run("click MenuButton Options");
			game.Run("click Save and Quit");
			game.Run("wait 0.5");
			Assert.True(Application.QuitRequested);
			// The quit is requested, and cloudSaveNum reads 1 for this first upload.
			Assert.Equal(1, PlayerPrefs.GetInt("cloudSaveNum"));
		}

		[Fact]
		public void SaveAndQuitStaysOpenWhenTheUploadFails()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			game.Server.Stop();
			ClickInOptions(game, "Save and Quit");
			// With the server stopped the upload fails, so no quit is requested and the wait panel
			// is closed behind the error popup.
			Assert.False(Application.QuitRequested);
			Assert.Contains("Error during cloud save", Steps.Popup());
			Assert.False(UIManager.instance.waitPanel.activeSelf);
		}
	}
}
