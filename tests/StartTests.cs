/*
 * Starts the game without a server and checks the screen reports offline and the panning hint.
 */
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void OfflineStartShowsTheNewGamesFirstGoal()
		{
			using var game = Game.Offline();
			game.Run("wait 2");
			string screen = game.Run("show");
			Assert.Contains("offline", screen);
			Assert.Contains("Use arrow keys or W/A/S/D to pan screen", screen);
		}
	}
}
