using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>Plays the factory floor through the start's commands. Grid cells are centred on 0.16 + 0.32k.</summary>
	static class FloorPlay
	{
		/// <summary>An offline new game after pan and zoom: the goal is "Buy a machine" and the buy menu is shown.</summary>
		public static Game Started()
		{
			var game = Game.Offline();
			game.Run("wait 2");
			game.Run("click Popup OK");
			game.Run("hold Pan Up 1 0.3");
			game.Run("wait 0.5");	// the zoom goal comes after the pan goal
			game.Run("scroll 1");
			game.Run("wait 1");
			return game;
		}

		/// <summary>Picks an item in the buy window and clicks the floor at each (x, y), then goes back.</summary>
		public static void Buy(Game game, string item, params float[] xy)
		{
			game.Run("click MenuButton Buy");
			Assert.StartsWith("clicked", game.Run("click " + item));
			for (int i = 0; i < xy.Length; i += 2)
				Click(game, xy[i], xy[i + 1]);
			game.Run("click Buy Back");
		}

		/// <summary>In sell mode, clicks the floor at each (x, y).</summary>
		public static void Sell(Game game, params float[] xy)
		{
			game.Run("click MenuButton Sell");
			for (int i = 0; i < xy.Length; i += 2)
				Click(game, xy[i], xy[i + 1]);
			game.Run("click MenuButton Sell");
		}

		public static void Click(Game game, float x, float y)
		{
			game.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", x, y));
			game.Run("down 0");
			game.Run("up 0");
		}

		/// <summary>A resource made by the game's own code (as a machine makes its product), lying at (x, y).</summary>
		public static Resource Drop(Resource.ResourceType type, float x, float y)
		{
			var go = (GameObject)Object.Instantiate(Resources.Load("resource"), new Vector3(x, y, 0), Quaternion.identity);
			var resource = go.GetComponent<Resource>();
			resource.setResourceType(type);
			return resource;
		}

		public static Resource[] Loose() { return Object.FindObjectsOfType<Resource>(); }

		public static T[] Placed<T>() where T : Object { return Object.FindObjectsOfType<T>(); }

		public static ulong Cash
		{
			get { return (ulong)GameManager.getInstance().cash; }
			set { GameManager.getInstance().cash = value; }
		}
	}

	public class FactoryTests
	{
		[Fact]
		public void BuyingAMachinePlacesItForItsCostUnlessTooPoor()
		{
			using var game = FloorPlay.Started();
			FloorPlay.Buy(game, "One input machine", 19.36f, 17.44f);
			Assert.Equal(900UL, FloorPlay.Cash);
			Assert.Contains("Entities/one input machine (Machine) at (19.36, 17.44)", game.Run("objects"));

			FloorPlay.Cash = 99;
			FloorPlay.Buy(game, "One input machine", 19.36f, 18.08f);
			Assert.Equal(99UL, FloorPlay.Cash);
			Assert.Single(FloorPlay.Placed<Machine>());
		}

		[Fact]
		public void MachinesCraftSandIntoADiskLauncherAndRejectWhatHasNoRecipe()
		{
			using var game = FloorPlay.Started();
			// Each product lands in the next machine's input; the third has no recipe for it.
			FloorPlay.Buy(game, "One input machine", 18.72f, 17.44f, 19.36f, 17.44f, 20.00f, 17.44f);
			game.Run("wait 1");
			FloorPlay.Buy(game, "1x Sand", 18.40f, 17.44f);
			game.Run("wait 4");
			var reject = Assert.Single(FloorPlay.Loose());
			Assert.Equal(Resource.ResourceType.DiskLauncher, reject.type);
			// Out of the third machine's error outlet (north), not its product outlet (east).
			Assert.InRange(reject.transform.position.x, 19.84f, 20.16f);
			Assert.True(reject.transform.position.y > 17.6f);
			Assert.Equal(1, Resource.howManyOfResourceMade(Resource.ResourceType.DiskLauncher));
		}

		[Fact]
		public void TwoInputMachineMakesBronzeFromCopperAndTinInEitherOrder()
		{
			using var game = FloorPlay.Started();
			BuyWindow.GetInstance().unlockBuyOption("Two input machine");
			BuyWindow.GetInstance().unlockBuyOption("1x Copper");
			BuyWindow.GetInstance().unlockBuyOption("1x Tin");
			// Inputs west (19.04, 17.76) and south (19.36, 17.44).
			FloorPlay.Buy(game, "Two input machine", 19.36f, 17.76f);
			FloorPlay.Buy(game, "1x Copper", 19.04f, 17.76f);
			FloorPlay.Buy(game, "1x Tin", 19.36f, 17.44f);
			game.Run("wait 2");
			FloorPlay.Buy(game, "1x Tin", 19.04f, 17.76f);
			FloorPlay.Buy(game, "1x Copper", 19.36f, 17.44f);
			game.Run("wait 2");
			var made = FloorPlay.Loose().Select(r => r.type).ToArray();
			Assert.Equal(new[] { Resource.ResourceType.Bronze, Resource.ResourceType.Bronze }, made);
		}

		[Fact]
		public void SellModeSellsWeaponsForTheirValueAndAMachineForSeventyPercent()
		{
			using var game = FloorPlay.Started();
			FloorPlay.Buy(game, "One input machine", 19.36f, 17.44f);
			FloorPlay.Drop(Resource.ResourceType.DiskLauncher, 18.72f, 17.44f);
			FloorPlay.Drop(Resource.ResourceType.DiskLauncher, 20.00f, 17.44f);
			game.Run("wait 0.5");
			FloorPlay.Sell(game, 18.72f, 17.44f);
			Assert.Equal(920UL, FloorPlay.Cash);

			// A drag over the floor sells only the resources in its rectangle.
			game.Run("click MenuButton Sell");
			game.Run("mouse 18.9 17.2");
			game.Run("down 0");
			game.Run("mouse 20.2 17.7");
			game.Run("up 0");
			game.Run("click MenuButton Sell");
			Assert.Equal(940UL, FloorPlay.Cash);
			Assert.Empty(FloorPlay.Loose());
			Assert.Single(FloorPlay.Placed<Machine>());

			FloorPlay.Sell(game, 19.36f, 17.44f);
			Assert.Equal(1010UL, FloorPlay.Cash);
			game.Run("wait 0.1");
			Assert.Empty(FloorPlay.Placed<Machine>());
		}

		[Fact]
		public void ConveyorPushesAlongItsFacingAndBoxesLoadAndUnload()
		{
			using var game = FloorPlay.Started();
			BuyWindow.GetInstance().unlockBuyOption("Conveyor Belt");
			BuyWindow.GetInstance().unlockBuyOption("1x Sand");
			BuyWindow.GetInstance().unlockBuyOption("Empty Box");
			BuyWindow.GetInstance().unlockBuyOption("Box Loader");
			BuyWindow.GetInstance().unlockBuyOption("Box Unloader");

			// A conveyor turned once faces east.
			game.Run("click MenuButton Buy");
			game.Run("click Conveyor Belt");
			game.Run("hold Rotate 1 0.1");
			FloorPlay.Click(game, 19.36f, 18.08f);
			game.Run("click Buy Back");
			FloorPlay.Buy(game, "1x Sand", 19.36f, 18.08f);
			game.Run("wait 1");
			var sand = Assert.Single(FloorPlay.Loose()).transform.position;
			Assert.True(sand.x > 19.5f, "moved east: " + sand);
			Assert.InRange(sand.y, 18.0f, 18.16f);
			FloorPlay.Sell(game, sand.x, sand.y);

			FloorPlay.Buy(game, "Box Loader", 19.04f, 17.44f);
			FloorPlay.Buy(game, "Empty Box", 19.36f, 17.44f);
			FloorPlay.Buy(game, "1x Sand", 19.04f, 17.44f);
			game.Run("wait 1");
			Assert.Empty(FloorPlay.Loose());
			var box = Assert.Single(FloorPlay.Placed<BoxContainer>());
			Assert.Equal((Resource.ResourceType.Sand, 1), (box.resourceType, box.resourceQuantity));

			FloorPlay.Buy(game, "Box Unloader", 19.68f, 17.44f);
			game.Run("wait 1.5");
			Assert.Equal(0, box.resourceQuantity);
			Assert.Equal(Resource.ResourceType.Sand, Assert.Single(FloorPlay.Loose()).type);
		}

		[Fact]
		public void AnAlwaysPusherPushesAnItemOffAlongItsFacing()
		{
			using var game = FloorPlay.Started();
			BuyWindow.GetInstance().unlockBuyOption("Always Pusher");
			FloorPlay.Buy(game, "Always Pusher", 19.36f, 17.44f);
			var sand = FloorPlay.Drop(Resource.ResourceType.Sand, 19.36f, 17.44f);
			game.Run("wait 1");
			Assert.True(sand.transform.position.y > 17.7f, "pushed north: " + sand.transform.position);
		}

		[Fact]
		public void PointingAtAResourceNamesItAboveTheFloor()
		{
			using var game = FloorPlay.Started();
			FloorPlay.Drop(Resource.ResourceType.Sand, 19.36f, 17.44f);
			game.Run("mouse 19.36 17.44");
			Assert.StartsWith("Sand ", Object.FindObjectOfType<InformationText>().GetComponent<UnityEngine.UI.Text>().text);
		}

		[Fact]
		public void ScannerTurnsSandIntoDataThatThePrinterPrintsAsSand()
		{
			using var game = FloorPlay.Started();
			FloorPlay.Cash = 10_000;
			BuyWindow.GetInstance().unlockBuyOption("3D Scanner");
			BuyWindow.GetInstance().unlockBuyOption("3D Printer");
			BuyWindow.GetInstance().unlockBuyOption("1x Sand");
			// The scanner sends its data south, onto the printer, which prints further south.
			FloorPlay.Buy(game, "3D Scanner", 19.36f, 17.76f);
			FloorPlay.Buy(game, "3D Printer", 19.36f, 17.44f);
			FloorPlay.Buy(game, "1x Sand", 19.36f, 17.76f);
			var bought = Assert.Single(FloorPlay.Loose());
			game.Run("wait 1.5");
			// Scanned into data (the bought sand is gone), which the printer prints at once as new sand.
			Assert.Empty(FloorPlay.Placed<DataEntity>());
			var printed = Assert.Single(FloorPlay.Loose());
			Assert.NotSame(bought, printed);
			Assert.Equal(Resource.ResourceType.Sand, printed.type);
			Assert.True(printed.transform.position.y < 17.44f, "printed south: " + printed.transform.position);
		}

		[Fact]
		public void CodesTypedInTheBuyWindowOfADebugBuildSetTheCashAndLogTheResources()
		{
			using var game = FloorPlay.Started();
			game.Run("click MenuButton Buy");
			foreach (string key in new[] { "K", "A", "S", "H", "P", "L", "X" })
				game.Run("key " + key);
			// KASHPLX; a release build ignores what is typed.
			Assert.Equal(Debug.isDebugBuild ? 99_999_999UL : 1000UL, FloorPlay.Cash);

			// REPORTZ logs every resource type; its Z is also the Sell key, which then closes the window.
			using var console = new ConsoleCapture();
			foreach (string key in new[] { "R", "E", "P", "O", "R", "T", "Z" })
				game.Run("key " + key);
			Assert.Equal(Debug.isDebugBuild, console.Text.Contains("Full resource list (40 types, 0 mods):"));
			Assert.False(UIManager.instance.buyPanel.activeSelf);
		}

		[Fact]
		public void ExpandingTheFactoryChargesTheShownCostAndAddsACell()
		{
			using var game = FloorPlay.Started();
			FloorPlay.Cash = 2500;
			Assert.Contains("[Expand Factory#1] cell (4,5) at (14.24, 17.44), \"Expand Factory?\n    Cost: 2,000 b\"", game.Run("objects"));
			Assert.Contains("under it: nothing", game.Run("mouse 14.24 17.44"));
			game.Run("click Expand Factory#1");
			game.Run("wait 0.1");
			Assert.Equal(500UL, FloorPlay.Cash);
			Assert.Contains("under it: Floor Tile", game.Run("mouse 14.24 17.44"));
			string floor = game.Run("objects");
			Assert.DoesNotContain("cell (4,5)", floor);
			Assert.DoesNotContain("2,000 b", floor);

			// The next cell costs 4,000: too much, nothing changes.
			game.Run("click Expand Factory#1");
			game.Run("wait 0.1");
			Assert.Equal(500UL, FloorPlay.Cash);
			Assert.Equal(floor, game.Run("objects"));
		}
	}
}
