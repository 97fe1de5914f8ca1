/*
 * Walks the tutorial goal chain and the promotion reset with text commands and FloorPlay helpers
 * that place machines, drop resources and sell them. The first test checks that each goal appears
 * in turn. The second checks that promotion clears the floor and grants National Spirit, and that
 * spending the spirit raises a weapon's sale price.
 */
using Xunit;

namespace Tests
{
	public class ProgressionTests
	{
		[Fact]
		public void PanZoomBuyingAMachineAndSellingWeaponsWalkTheGoalChain()
		{
			using var game = Game.Offline();
			game.Run("wait 2");
			game.Run("click Popup OK");
			game.Run("hold Pan Up 1 0.3");
			game.Run("wait 1");
			Assert.Contains("goal: Use mouse wheel or Q/E keys to zoom", game.Run("show"));
			game.Run("scroll 1");
			game.Run("wait 1");
			string screen = game.Run("show");
			Assert.Contains("goal: Buy a machine", screen);
			Assert.Contains("[MenuButton Buy]", screen);

			FloorPlay.Buy(game, "One input machine", 19.36f, 17.44f);
			game.Run("wait 1");
			Assert.Contains("goal: Make & sell 3 weapons", game.Run("show"));
			// Selling one dropped DiskLauncher lowers the goal count from 3 weapons to 2.
			FloorPlay.Drop(Resource.ResourceType.DiskLauncher, 18.72f, 17.44f);
			FloorPlay.Sell(game, 18.72f, 17.44f);
			game.Run("wait 1");
			Assert.Contains("goal: Make & sell 2 weapons", game.Run("show"));
		}

		[Fact]
		public void PromotionGrantsNationalSpiritThatBoostsWeaponSales()
		{
			using var game = FloorPlay.Started();
			FloorPlay.Buy(game, "One input machine", 19.36f, 17.44f);
			// Level 10 and 100,000,000 cash are set so the Promote button can be used. Afterwards
			// the floor is empty and 10 National Spirit is granted.
			Progression.getInstance().progressionLevel = 10;
			FloorPlay.Cash = 100_000_000;
			game.Run("wait 1");
			game.Run("click MenuButton Promote");
			Assert.StartsWith("clicked", game.Run("click Promote"));
			game.Run("wait 1");
			Assert.Contains("cash 1,000 b | National Spirit 10 | goal: Buy a machine", game.Run("show"));
			Assert.Empty(FloorPlay.Placed<Machine>());

			// The new game resumes at "Buy a machine"; after three weapons the copper boost is for sale.
			FloorPlay.Buy(game, "One input machine", 19.36f, 17.44f);
			game.Run("wait 1");
			FloorPlay.Drop(Resource.ResourceType.DiskLauncher, 18.72f, 17.12f);
			FloorPlay.Drop(Resource.ResourceType.DiskLauncher, 18.72f, 17.44f);
			FloorPlay.Drop(Resource.ResourceType.DiskLauncher, 18.72f, 17.76f);
			FloorPlay.Sell(game, 18.72f, 17.12f, 18.72f, 17.44f, 18.72f, 17.76f);
			game.Run("wait 1");
			// The boost costs one National Spirit: 10 before, 9 after.
			FloorPlay.Buy(game, "Inc Copper Wpn Value");
			Assert.Equal(9UL, (ulong)NationalSpirit.GetInstance().nationalSpirit);

			ulong cash = FloorPlay.Cash;
			FloorPlay.Drop(Resource.ResourceType.DiskLauncher, 18.72f, 17.44f);
			FloorPlay.Sell(game, 18.72f, 17.44f);
			// With the boost, one DiskLauncher sells for exactly 26 more cash.
			Assert.Equal(cash + 26, FloorPlay.Cash);
		}
	}
}
