/*
 * Checks the options-menu language buttons: German replaces the goal line and the menu captions,
 * English restores them, and a German choice survives a restart. The constructor and Dispose both
 * run NewSession, so each test begins and ends with the static catalog field cleared.
 */
using System;
using System.Reflection;
using Xunit;

namespace Tests
{
	public class LanguageTests : IDisposable
	{
		const string GermanGoal = "Ziel: Verschiebe die Ansicht mit den Pfeiltasten oder W/A/S/D";

		[Fact]
		public void GermanButtonTranslatesGoalAndMenuAndEnglishTurnsThemBack()
		{
			using var game = Game.Offline();
			OpenOptions(game);
			Assert.Equal("clicked German", game.Run("click German").Trim());
			game.Run("wait 1");	// the goal text follows on a later tick
			string screen = game.Run("show");
			Assert.Contains(GermanGoal, screen);
			Assert.Contains("[MenuButton Options] \"Optionen\"", screen);
			Assert.Contains("[Save] \"Speichern\"", screen);
			game.Run("click English");
			game.Run("wait 1");
			screen = game.Run("show");
			Assert.Contains("Goal: Use arrow keys or W/A/S/D to pan screen", screen);
			Assert.Contains("[MenuButton Options] \"Options\"", screen);
			Assert.DoesNotContain("Speichern", screen);
		}

		[Fact]
		public void ChosenLanguageIsStillInForceAfterARestart()
		{
			using var game = Game.Offline();
			OpenOptions(game);
			game.Run("click German");
			// Clearing the field before Start makes the restarted game build its catalog again, so
			// the German text must come from the stored choice and not from this process's memory.
			NewSession();
			game.Start();
			game.Run("wait 2");
			string screen = game.Run("show");
			Assert.Contains(GermanGoal, screen);
			Assert.Contains("[MenuButton Options] \"Optionen\"", screen);
		}

		static void OpenOptions(Game game)
		{
			game.Run("wait 2");
			game.Run("click Popup OK");
			game.Run("click MenuButton Options");
		}

		// S builds its catalog once a process; a restart (and the next test) starts without one.
		static void NewSession()
		{
			typeof(GameManager).Assembly.GetType("S").GetField("__catalog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		public LanguageTests() { NewSession(); }
		public void Dispose() { NewSession(); }
	}
}
