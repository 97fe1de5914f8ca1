/*
 * Drives the session panels through typed command lines (wait, type, toggle, click, key) against
 * an in-process game server, then checks UIManager panels, GameManager fields and PlayerPrefs.
 * Steps bundles the register and login command sequences and reads the open popup and whether the
 * game view is up. Each test builds its own Game with Game.Online, which is disposed when the test
 * ends. For a second client, a test calls game.Start with a different prefs file: the scene
 * restarts without a stored login, while the same server still holds the first account.
 */
using System.IO;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The steps a player takes through the session panels, as typed commands.</summary>
	static class Steps
	{
		/// <summary>
		/// Fills the register form with the password "secret", which the login test later retypes;
		/// with settle false the caller's checks run without the final half-second wait.
		/// </summary>
		public static void Register(Game game, string name, bool legal = true, bool settle = true)
		{
			game.Run("wait 0.2");
			game.Run("type RegisterUsername " + name);
			game.Run("wait 0.1");
			game.Run("type RegisterPassword secret");
			game.Run("type RegisterConfirm secret");
			game.Run("wait 0.1");
			// The toggle is set on or off explicitly, so a refused registration can be submitted
			// without it.
			game.Run("toggle Legal " + (legal ? "on" : "off"));
			game.Run("click Register");
			if (settle) game.Run("wait 0.5");
		}

		/// <summary>From the register panel of a fresh start to the login panel, then a login.</summary>
		public static void LogIn(Game game, string name, string password)
		{
			// Clicking Show Login assumes the register panel is up, as after a start with a prefs
			// file holding no login.
			game.Run("wait 0.2");
			game.Run("click Show Login");
			game.Run("type username " + name);
			game.Run("type password " + password);
			game.Run("click Log In");
			game.Run("wait 0.5");
		}

		/// <summary>The open popup's text, or null when none is open.</summary>
		public static string Popup()
		{
			GameObject popup = UIManager.instance.popupPanel;
			// Returns null when the popup panel is inactive, so the Assert.Contains checks fail
			// when no popup opened.
			return popup.activeSelf ? popup.GetComponentInChildren<Text>().text : null;
		}

		public static bool InGame()
		{
			// Counts as in the game only when both the menu and info panels are active.
			return UIManager.instance.menuPanel.activeSelf && UIManager.instance.infoPanel.activeSelf;
		}
	}

	public class SessionTests
	{
		[Fact]
		public void RegisteringLogsInAndShowsTheGame()
		{
			using var game = Game.Online();
			game.Run("wait 0.2");
			game.Run("key Tab");	// with nothing selected, Tab selects the form's first field
			// With ?. the check compares against null instead of throwing when nothing is
			// selected.
			Assert.Equal("RegisterUsername", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name);
			Steps.Register(game, "comrade");
			var gm = GameManager.getInstance();
			Assert.False(gm.getOffline());
			Assert.True(gm.userID > 0);
			// Registration stored the same auth token in PlayerPrefs that GameManager holds.
			Assert.Equal(gm.authToken, PlayerPrefs.GetString("authToken"));
			Assert.True(Steps.InGame());
			Assert.False(UIManager.instance.registerPanel.activeSelf);
		}

		[Fact]
		public void LeaderboardsInOptionsShowsThatTheyAreComingSoon()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");	// no popup has been shown yet
			game.Run("click MenuButton Options");
			game.Run("click Leaderboards");
			Assert.Contains("not yet implemented", Steps.Popup());
		}

		[Fact]
		public void RegisteringATakenNameOrWithoutTheLegalToggleIsRefused()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			// A second client with a fresh prefs file, while the server still knows "comrade".
			game.Start(new Example.Options { Prefs = Path.Combine(game.Dir, "other-prefs.json") });

			Steps.Register(game, "comrade");
			Assert.Contains("already taken", Steps.Popup());
			Assert.True(UIManager.instance.registerPanel.activeSelf);
			Assert.Equal(0, GameManager.getInstance().userID);
			Assert.False(Steps.InGame());

			game.Run("click Popup OK");
			// "kulak" is an unused name, so the legal toggle is what differs from a successful
			// registration.
			Steps.Register(game, "kulak", legal: false);
			Assert.Contains("terms of use", Steps.Popup());
			Assert.True(UIManager.instance.registerPanel.activeSelf);
			Assert.False(PlayerPrefs.HasKey("authToken"));
		}

		[Fact]
		public void LoginPanelRefusesABadPasswordThenReturnLogsIn()
		{
			using var game = Game.Online();
			Steps.Register(game, "comrade");
			game.Start(new Example.Options { Prefs = Path.Combine(game.Dir, "other-prefs.json") });

			Steps.LogIn(game, "comrade", "wrong");
			Assert.Contains("Wrong username or password", Steps.Popup());
			Assert.True(UIManager.instance.loginPanel.activeSelf);
			Assert.False(Steps.InGame());

			game.Run("click Popup OK");
			// Only the password is retyped; the username field keeps "comrade" from the failed
			// try.
			game.Run("type password secret");
			game.Run("key Return");	// the form's onReturn button
			game.Run("wait 0.5");
			Assert.False(GameManager.getInstance().getOffline());
			Assert.True(GameManager.getInstance().userID > 0);
			Assert.True(Steps.InGame());
			Assert.False(UIManager.instance.loginPanel.activeSelf);
		}

		[Fact]
		public void AnOutOfDateClientNeverStarts()
		{
			var serverOptions = new ServerOptions();
			// serverOptions is kept so the minimum version can be raised after the server is
			// running.
			using var game = Game.Online(null, serverOptions);
			// One above the scene's build; the server reads MinVersion per request.
			serverOptions.MinVersion[Application.platform.ToString()] = Object.FindObjectOfType<BuildNumber>().buildcount + 1;
			// Restarts the scene so its version check runs against the raised minimum.
			game.Start();
			game.Run("wait 2");
			Assert.Contains("out of date", Steps.Popup());
			Assert.False(UIManager.instance.registerPanel.activeSelf);
			Assert.True(UIManager.instance.loadingPanel.activeSelf);
		}

		[Fact]
		public void AStoredLoginTheServerDoesNotKnowShowsTheLoginPanel()
		{
			using var game = Game.Online();
			// A login kept from an earlier run (before the first frame), for an account this server never had.
			PlayerPrefs.SetString("username", "comrade");
			PlayerPrefs.SetString("authToken", "0123456789abcdef");
			PlayerPrefs.SetInt("userID", 1);
			PlayerPrefs.SetInt("shardID", 1);
			// The wait lets the game try the stored token, which this server never issued.
			game.Run("wait 1");
			Assert.Contains("log in again", Steps.Popup());
			Assert.True(UIManager.instance.loginPanel.activeSelf);
			Assert.False(Steps.InGame());
		}
	}
}
