/*
 * Covers the game's platform hooks by watching what it passes outward through Application.Log, a
 * ConsoleCapture and the requests recorded by the server. Checked are the ticket sent on register,
 * an achievement for a machine-made weapon, Android GIF recording and sharing, the Android licence
 * reply, host checks in the web player, the KongregateAPI connection and its cash stat, and the
 * lock when a new assembly loads. Tests that read the achievement cache or the KongregateAPI
 * connection call NewSession first, because earlier tests in the same process may have set them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Sdcb.SimdCodecs.Gif;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class PlatformTests
	{
		[Fact]
		public void OnlineSteamClientSendsItsTicketToTheServer()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			game.Run("wait 1");
			Assert.False(GameManager.getInstance().getOffline());
			var sync = game.ServerState().Accounts.Single().Records.Single(r => r.Action == "steamSync");
			// The ticket must be a non-empty string of uppercase hex pairs.
			Assert.Matches("^([0-9A-F]{2})+$", sync.Fields["steamTicket"]);
		}

		[Fact]
		public void AWeaponMadeByMachinesReachesSteamAsAnAchievement()
		{
			NewSession();
			// Emptied so that only unlocks from this test are counted.
			Steamworks.SteamUserStats.Achieved.Clear();
			using var game = FloorPlay.Started();
			// Sand -> Glass in the first machine, whose product lands in the second: Glass -> DiskLauncher.
			FloorPlay.Buy(game, "One input machine", 19.2f, 19f, 19.84f, 19f);
			// The machines alone unlock nothing; the achievement must wait until sand flows
			// through them and a DiskLauncher is made.
			Assert.Empty(Steamworks.SteamUserStats.Achieved);
			game.Run("wait 1");	// the next goal unlocks sand
			FloorPlay.Buy(game, "1x Sand", 18.88f, 19f);
			game.Run("wait 3");
			Assert.Contains("DiskLauncher", game.Run("objects"));
			Assert.Contains("ACH_BUILD_WEAPON", Steamworks.SteamUserStats.Achieved);
		}

		[Fact]
		public void AndroidGifRecordingWritesAnAnimatedGifAndSharesIt()
		{
			using var console = new ConsoleCapture();
			using var game = Game.Offline(new Example.Options { Platform = "Android" });
			game.Run("wait 2");
			game.Run("click Popup OK");
			game.Run("click MenuButton Options");
			game.Run("click Record GIF");
			// The first Record click starts the capture and the second, 2 s later, stops it;
			// "clicked" confirms that each click found the button.
			Assert.StartsWith("clicked", game.Run("click Record"));
			game.Run("wait 2");
			Assert.StartsWith("clicked", game.Run("click Record"));
			var status = Scene("GifStatus").GetComponent<UnityEngine.UI.Text>();
			// The file is encoded on a worker thread; the status turns to OK on the frame after.
			for (int i = 0; i < 600 && status.text != "OK"; i++) {
				Thread.Sleep(50);
				game.Run("wait 0.05");
			}
			Assert.Equal("OK", status.text);

			string file = Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*-0.gif"));
			var info = GifDecoder.ReadInfo(File.ReadAllBytes(file));
			Assert.Equal((400, 260), (info.Width, info.Height));
			// 2 s at one frame per 0.1 s is 20 frames; the range allows 5 frames either way.
			Assert.InRange(info.FrameCount, 15, 25);	// a frame every 0.1 s
			Assert.Contains("[Android] startActivity Intent { act=android.intent.action.SEND typ=image/gif", console.Text);
			// The single share-intent line must name the written file.
			Assert.Contains(Path.GetFileName(file), console.Text.Split('\n').Single(l => l.Contains("startActivity")));
		}

		[Fact]
		public void AndroidLicenceCheckIsRefusedAndNothingIsSentToTheServer()
		{
			using var console = new ConsoleCapture();
			using var game = Game.Online(new Example.Options { Platform = "Android" });
			Steps.Register(game, "comrade");
			game.Run("wait 1");
			Assert.False(GameManager.getInstance().getOffline());
			// The game stays online even though the licence reply carries code 1, and no licence
			// sync request reaches the server.
			Assert.Contains("Google Play license server response received - response code: 1 ", console.Text);
			Assert.DoesNotContain(game.ServerState().Accounts.Single().Records, r => r.Action == "googlePlaySync");
		}

		[Fact]
		public void WebPlayerOnAForeignHostIsRedirectedAndOnAListedHostIsNot()
		{
			const string redirect = "[Application.ExternalEval] window.top.location='http://game-site.example';";
			// Each game sits in its own using block, so the first is disposed before the second
			// starts.
			using (var game = Game.Offline(new Example.Options { Host = "http://copycat.example/games/factory" })) {
				game.Run("wait 0.5");
				Assert.Contains(redirect, Application.Log);
			}
			using (var game = Game.Offline(new Example.Options { Host = "http://game-site.example/play/index.html" })) {
				game.Run("wait 0.5");
				Assert.DoesNotContain(redirect, Application.Log);
			}
		}

		[Fact]
		public void OnKongregateTheApiConnectsAndTheCashIsSubmitted()
		{
			NewSession();
			using var game = Game.Offline(new Example.Options { Host = "http://chat.kongregate.com/games/studio/factory" });
			game.Run("wait 1");
			Assert.Contains(Application.Log, l => l.StartsWith("[Application.ExternalEval] ") && l.Contains("kongregateUnitySupport.initAPI('KongregateAPI', 'OnKongregateAPILoaded')"));
			Assert.DoesNotContain(Application.Log, l => l.Contains("window.top.location"));
			// Sends the loaded callback with a payload split by '|', which must become user id 7,
			// the user name and the auth token.
			game.Run("send KongregateAPI OnKongregateAPILoaded 7|name|token");
			Assert.True(KongregateAPI.Connected);
			Assert.Equal((7, "name", "token"), (KongregateAPI.UserId, KongregateAPI.Username, KongregateAPI.GameAuthToken));
			// Nothing is submitted right after connecting; the current cash is submitted after 15
			// s of game time.
			Assert.DoesNotContain(Application.Log, l => l.Contains("kongregate.stats.submit"));
			game.Run("wait 15");
			Assert.Contains("[Application.ExternalCall] kongregate.stats.submit(cash, " + GameManager.getInstance().cash + ")", Application.Log);
		}

		[Fact]
		public void AnAssemblyInjectedAfterStartLocksTheGameWithErr902()
		{
			using var game = Game.Offline();
			game.Run("wait 2");
			game.Run("click Popup OK");
			// Loads a fresh copy of the xUnit assembly from its bytes, so a new assembly appears
			// after start. The game must then show ERR 902, keep the wait and loading panels up
			// and have no camera left.
			Assembly.Load(File.ReadAllBytes(typeof(FactAttribute).Assembly.Location));
			game.Run("wait 0.1");
			Assert.Contains("ERR 902 - DLL Mismatch Error.", game.Run("show"));
			Assert.True(UIManager.instance.waitPanel.activeSelf);
			Assert.True(UIManager.instance.loadingPanel.activeSelf);
			Assert.Null(UnityEngine.Object.FindObjectOfType<Camera>());
		}

		// The game's session-wide statics start fresh in a new process; here earlier tests ran first.
		static void NewSession()
		{
			typeof(AchievementManager).GetField("achievementCache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(KongregateAPI).GetProperty("Connected").SetValue(null, false);
		}

		static GameObject Scene(string name)
		{
			return Engine.SceneObjects.Single(o => o.name == name);
		}
	}
}
