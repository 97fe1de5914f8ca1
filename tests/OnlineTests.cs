/*
 * Drives the online economy through a local game server reached as game.Server. Each test
 * registers an account, puts items or ComradeCash on the server, brings them into the game with
 * Sync or a restart, then reads the result from the text that the show command prints. The helpers
 * build on each other: ListOneOfTwoChests runs Register, two AddItem calls, Sync and OpenDetails
 * before it lists a chest. Panel cuts one panel's lines out of the show output for the assertions.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The online economy (jobs.md §1 E) against the game server stand-in: issue 5 and issue 6 §1-3, 5.</summary>
	public class OnlineTests
	{
		/// <summary>
		/// Item type ids taken from the server class, so AddItem and Owned use the same numbers the
		/// game receives.
		/// </summary>
		const int Turbo = GameServer.Server.TurboType, Chest = GameServer.Server.ChestType, Key = GameServer.Server.KeyType;

		[Fact]
		public void InventoryShowsTheServersItemsAfterLoginAndAfterTheInventoryButton()
		{
			using var game = Game.Online();
			int user = Register(game);
			game.Server.AddItem(user, Chest);
			game.Start();	// the next session logs in with the stored login
			game.Run("wait 1");
			game.Run("click MenuButton Inventory");
			Assert.Contains("[Chest] \"Chest 1 owned\"", Panel(game, "InventoryPanel"));

			game.Server.AddItem(user, Key);
			game.Run("click Inventory Back");
			// The key was added after the first fetch, so it can only appear if reopening the
			// inventory fetches again. The asserts below also expect the game to be back online
			// and the wait panel closed.
			GameManager.getInstance().goOffline();	// a connection lost meanwhile
			game.Run("click MenuButton Inventory");
			game.Run("wait 0.5");
			Assert.False(UIManager.instance.waitPanel.activeSelf);
			Assert.False(GameManager.getInstance().getOffline());
			Assert.Contains("[Chest Key] \"Chest Key 1 owned\"", Panel(game, "InventoryPanel"));
		}

		[Fact]
		public void TurboWithoutTheItemOpensTheUpsellAndKeepsTheSpeed()
		{
			using var game = Game.Online();
			int user = Register(game);
			// Level 5 plus one instant upgrade gives level 6, the level at which the Turbo button
			// appears.
			Progression.getInstance().progressionLevel = 5;
			Progression.getInstance().cheatInstantUpgrade();	// level 6 unlocks Turbo
			game.Run("wait 1");
			game.Run("click MenuButton Turbo");
			game.Run("click Turbo 2x");
			game.Run("wait 0.5");
			Assert.True(UIManager.instance.turboUpsellPanel.activeSelf);
			// Without the Turbo item the click only opens the upsell, so time keeps its normal
			// scale of 1.
			Assert.Equal(1f, Time.timeScale);

			game.Run("click Upsell Close");
			// No Sync runs before the second click, so the test expects the Turbo click itself to
			// see the item just added on the server and double the time scale.
			game.Server.AddItem(user, Turbo);
			game.Run("click Turbo 2x");
			game.Run("wait 0.5");
			Assert.False(UIManager.instance.turboUpsellPanel.activeSelf);
			Assert.Equal(2f, Time.timeScale);
		}

		[Fact]
		public void ItemDropIsOfferedClaimedIntoTheInventoryAndOfferedAgainAfterTheInterval()
		{
			// A drop interval of zero makes a drop available straight after registering, so the
			// Item Drop button shows at once.
			using var game = Game.Online(serverOptions: new GameServer.ServerOptions { DropIntervalSeconds = 0 });
			Register(game);
			Assert.Contains("[MenuButton Item Drop]", Panel(game, "MenuPanel"));

			game.Run("click MenuButton Item Drop");
			game.Run("wait 0.5");
			// Claiming the drop must leave exactly one item in the local inventory; its type gives
			// the name that is looked up in both panels.
			var item = Assert.Single(InventoryManager.GetInstance().itemDict).Value;
			string name = InventoryManager.GetInstance().getName(item.type);
			Assert.Contains(name, Panel(game, "ItemDropPanel"));
			Assert.DoesNotContain("[MenuButton Item Drop]", Panel(game, "MenuPanel"));
			game.Run("click ItemDrop Close");
			game.Run("click MenuButton Inventory");
			Assert.Contains("[" + name + "]", Panel(game, "InventoryPanel"));
			game.Run("click Inventory Back");

			game.Run("wait 181");	// the next poll
			Assert.Contains("[MenuButton Item Drop]", Panel(game, "MenuPanel"));
		}

		[Fact]
		public void ShopListsPricesAndComradeCashBuysOnlyWithABalance()
		{
			using var game = Game.Online();
			int user = Register(game);
			game.Server.AddItem(user, Turbo);	// holding Turbo shows the shop button
			Sync(game);
			game.Run("click MenuButton Shop");
			game.Run("wait 0.5");
			string shop = Panel(game, "ShopPanel");
			Assert.Contains("[Chest] \"Chest 50 CC\"", shop);
			Assert.Contains("[Alternating Pusher] \"Alternating Pusher 100 CC\"", shop);
			Assert.DoesNotContain("Turbo Capitalism", shop);

			game.Run("click Chest");
			game.Run("wait 0.5");
			Assert.Contains("Available from Politburo: 50 ComradeCash.  (You have 0 CC)", Panel(game, "ItemDetailsPanel"));
			// The new account has 0 CC, below the 50 CC price, so this buy is refused with a popup
			// and Owned stays 0.
			game.Run("click Details Buy With CC");
			game.Run("wait 0.5");
			Assert.Contains("You do not have enough ComradeCash.", game.Run("show"));
			Assert.Equal(0, Owned(Chest));

			game.Run("click Popup OK");
			// 60 CC covers the 50 CC chest; the details then show one owned and 60 - 50 = 10 CC
			// left.
			game.Server.SetComradeCash(user, 60);
			game.Run("click Details Buy With CC");
			game.Run("wait 0.5");
			Assert.Equal(1, Owned(Chest));
			string details = Panel(game, "ItemDetailsPanel");
			Assert.Contains("There are 1 of these in your inventory total.", details);
			Assert.Contains("(You have 10 CC)", details);
		}

		[Fact]
		public void OwnedItemDetailsConvertToScrapAndAKeyUnlocksAChest()
		{
			using var game = Game.Online();
			int user = Register(game);
			game.Server.AddItem(user, Chest);
			game.Server.AddItem(user, Chest);
			game.Server.AddItem(user, Key);
			Sync(game);
			OpenDetails(game, "Chest");
			string details = Panel(game, "ItemDetailsPanel");
			Assert.Contains("There are 2 of these in your inventory total.", details);
			Assert.Contains("Convert 1x of these items to 5 Scrap!", details);
			Assert.Contains("[Details Use]", details);

			// Converting one of the two chests leaves 1 chest and gives the 5 scrap the details
			// promised.
			game.Run("click Details Convert To Scrap");
			game.Run("wait 0.5");
			details = Panel(game, "ItemDetailsPanel");
			Assert.Contains("There are 1 of these in your inventory total.", details);
			Assert.Contains("You have 5 Scrap.", details);

			// Before this the inventory holds one chest and one key; afterwards exactly one item
			// is expected, a factory item named in the unlock panel, so both the chest and the key
			// are used up.
			game.Run("click Details Use");
			game.Run("wait 0.5");
			var reward = Assert.Single(InventoryManager.GetInstance().itemDict).Value;
			Assert.Equal(InventoryManager.ItemCategory.FACTORY_ITEM, InventoryManager.GetInstance().getItemCategory(reward.type));
			Assert.Contains(InventoryManager.GetInstance().getName(reward.type), Panel(game, "ChestUnlockPanel"));
		}

		[Fact]
		public void MarketListsAndDelistsAnItem()
		{
			using var game = Game.Online();
			ListOneOfTwoChests(game);
			string market = Panel(game, "MarketSellPanel");
			// One of the two chests is listed, so 1 remains available and the local inventory
			// holds a single entry.
			Assert.Contains("Currently available in inventory: 1", market);
			Assert.Contains("1x @ 5.00 Scrap/unit", market);
			Assert.Single(InventoryManager.GetInstance().itemDict);

			// Delisting returns the listed chest, bringing availability back to 2 and removing the
			// listing line.
			game.Run("click Delist");
			game.Run("wait 0.5");
			market = Panel(game, "MarketSellPanel");
			Assert.Contains("Currently available in inventory: 2", market);
			Assert.DoesNotContain("Scrap/unit", market);
			Assert.False(UIManager.instance.waitPanel.activeSelf);
			game.Run("click Market Close");
			Assert.Contains("[Chest] \"Chest 2 owned\"", Panel(game, "InventoryPanel"));
		}

		[Fact]
		public void MarketTransportErrorsCloseTheWaitPanel()
		{
			using var game = Game.Online();
			ListOneOfTwoChests(game);

			// With the server stopped, both Delist and a new listing fail at the transport level.
			// Each must show the error popup, close the wait panel and leave no modal page open.
			game.Server.Stop();
			game.Run("click Delist");
			game.Run("wait 0.5");
			AssertErrorShownAndGameGoesOn(game);
			game.Run("click Popup OK");
			List(game, "1", "5");
			AssertErrorShownAndGameGoesOn(game);
		}

		[Fact]
		public void ComradeCashPacksOpenTheBuyPageAndCreditNothing()
		{
			using var game = Game.Online();
			int user = Register(game);
			game.Server.AddItem(user, Chest);
			Sync(game);
			OpenDetails(game, "Chest");
			game.Run("click Details Get More CC");
			game.Run("wait 0.5");
			string packs = Panel(game, "PackPanel");
			Assert.Contains("100 ComradeCash", packs);
			Assert.Contains("[Purchase Button#1] \"$0.99\"", packs);

			// Choosing the pack only opens a purchase URL carrying the user id and pack name.
			// Reopening the chest details fetches the balance again, and it must still read 0 CC.
			game.Run("click $0.99");
			Assert.Contains(Application.Log, l => l.StartsWith("[Application.OpenURL] " + game.Server.BaseUrl + "buyWithStripe.php?userID=" + user) && l.EndsWith("&packName=MOI-100"));
			game.Run("click Popup OK");
			game.Run("click Chest");	// details again, from the server
			game.Run("wait 0.5");
			Assert.Contains("(You have 0 CC)", Panel(game, "ItemDetailsPanel"));
		}

		[Fact]
		public void AModOnTheServerIsDownloadedCountedAndCraftedByItsRecipe()
		{
			// The options object is created first so ModsFolder can be set on the same instance
			// once Game.Online has made game.Dir.
			var serverOptions = new GameServer.ServerOptions();
			// On Android the game keeps its mods in its own cache folder, which is this game's.
			using var game = Game.Online(new Example.Options { Platform = "Android" }, serverOptions);
			serverOptions.ModsFolder = Directory.CreateDirectory(Path.Combine(game.Dir, "mods")).FullName;
			// Mod id 3 named Hammer is made from Copper in tech age 1, so a one input machine fed
			// Copper should output it.
			ServeMod(serverOptions, 3, "Hammer");
			Register(game);
			game.Run("wait 1");
			game.Run("click MenuButton Options");
			Assert.Contains("Resource Mods loaded: 1", game.Run("show"));
			game.Run("click MenuButton Options");

			// Panning and zooming meet the first two goals, which brings up the Buy menu that
			// FloorPlay.Buy uses.
			game.Run("hold Pan Up 1 0.3");
			game.Run("wait 0.5");
			game.Run("scroll 1");
			game.Run("wait 1");
			FloorPlay.Buy(game, "One input machine", 19.36f, 17.44f);
			FloorPlay.Drop(Resource.ResourceType.Copper, 19.04f, 17.44f);
			game.Run("wait 2");
			// Exactly one loose resource must lie on the floor after two seconds: the machine's
			// output, whose display name comes from the mod.
			var made = Assert.Single(FloorPlay.Loose());
			Assert.Equal("Hammer", Resource.getResourceDisplayName(made.type, true));
		}

		[Fact]
		public void ModsDownloadedBeforeTheGameGoesOfflineAreStillLoaded()
		{
			var serverOptions = new GameServer.ServerOptions();
			using var game = Game.Online(new Example.Options { Platform = "Android" }, serverOptions);
			serverOptions.ModsFolder = Directory.CreateDirectory(Path.Combine(game.Dir, "mods")).FullName;
			ServeMod(serverOptions, 3, "Hammer");
			ServeMod(serverOptions, 4, "Saw");
			Steps.Register(game, "comrade", settle: false);
			string mods = Path.Combine(Application.temporaryCachePath, "ResourceMods");
			// Polls up to 100 steps of 0.05 s, at most 5 s of game time, until the first .resmod
			// file is in the cache folder. The game therefore goes offline after the first
			// download, and only 1 of the 2 served mods is loaded.
			for (int frame = 0; frame < 100 && !(Directory.Exists(mods) && Directory.GetFiles(mods, "*.resmod").Length > 0); frame++)
				game.Run("wait 0.05");
			GameManager.getInstance().goOffline();	// the connection lost before the second download
			game.Run("wait 1");
			game.Run("click MenuButton Options");
			Assert.Contains("Resource Mods loaded: 1", game.Run("show"));
		}

		[Fact]
		public void ALevelUpIsRecordedOnTheServer()
		{
			using var game = Game.Online();
			int user = Register(game);
			// Panning meets the first goal, and the server must record that level-up exactly once,
			// under the account's user id.
			game.Run("hold Pan Up 1 0.3");
			game.Run("wait 1");
			var stat = Assert.Single(game.ServerState().Accounts.Single().Records, r => r.Action == "addStat");
			Assert.Equal("Progression UP: 1 Prestige: 0", stat.Fields["flag"]);
			Assert.Equal(user.ToString(), stat.Fields["userID"]);
		}

		// ---- helpers ----

		/// <summary>Puts a mod, made from Copper in the first tech age, into the server stand-in's mods folder.</summary>
		static void ServeMod(GameServer.ServerOptions serverOptions, int id, string name)
		{
			File.WriteAllText(Path.Combine(serverOptions.ModsFolder, name + ".json"),
				"{\"id\": " + id + ", \"image\": \"AA==\", \"name\": \"" + name + "\", \"value\": 500, \"techAge\": 1, \"input1\": \"Copper\"}");
		}

		/// <summary>Registers a new account through the register form (which logs in); returns its user id.</summary>
		static int Register(Game game)
		{
			Steps.Register(game, "comrade");
			// A positive id shows that registering also logged in; later AddItem and
			// SetComradeCash calls use it to reach this account.
			Assert.True(GameManager.getInstance().userID > 0);
			return GameManager.getInstance().userID;
		}

		/// <summary>Fetches the inventory from the server again, as the game's forced sync does.</summary>
		static void Sync(Game game)
		{
			InventoryManager.GetInstance().SyncInventoryWithServerForced();
			game.Run("wait 0.5");
		}

		/// <summary>Opens the inventory, picks the item's button and asks for its details.</summary>
		static void OpenDetails(Game game, string item)
		{
			game.Run("click MenuButton Inventory");
			game.Run("click " + item);
			game.Run("click Inventory Details");
			game.Run("wait 0.5");
		}

		static int Owned(int type)
		{
			// Each dictionary entry is one item, so counting the entries of a type gives how many
			// are owned.
			return InventoryManager.GetInstance().itemDict.Values.Count(i => i.type == type);
		}

		static void List(Game game, string quantity, string price)
		{
			game.Run("type MarketQuantity " + quantity);
			game.Run("type MarketPrice " + price);
			game.Run("click Market List");
			game.Run("wait 0.5");
		}

		/// <summary>Two chests on the server; one is listed on the market at 5 scrap.</summary>
		static void ListOneOfTwoChests(Game game)
		{
			int user = Register(game);
			game.Server.AddItem(user, Chest);
			game.Server.AddItem(user, Chest);
			Sync(game);
			OpenDetails(game, "Chest");
			game.Run("click Details Sell On Market");
			game.Run("wait 0.5");
			List(game, "1", "5");
		}

		static void AssertErrorShownAndGameGoesOn(Game game)
		{
			Assert.False(UIManager.instance.waitPanel.activeSelf);
			Assert.False(UIManager.instance.IsModalPageShown());
			Assert.Contains("popup: Error communicating with server!", game.Run("show"));
		}

		/// <summary>What `show` lists under one panel of the canvas ("" when it is not shown).</summary>
		static string Panel(Game game, string name)
		{
			// Finds the line equal to the panel name and returns the following lines that start
			// with two spaces, keeping their indentation. For show output "MenuPanel", "
			// [MenuButton Buy]", "ShopPanel", Panel(game, "MenuPanel") returns "  [MenuButton
			// Buy]".
			var lines = game.Run("show").Split('\n');
			int start = System.Array.IndexOf(lines, name);
			if (start < 0)
				return "";
			return string.Join("\n", lines.Skip(start + 1).TakeWhile(l => l.StartsWith("  ")));
		}
	}
}
