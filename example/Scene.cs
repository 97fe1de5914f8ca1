// The game's scene, which the engine would load from an asset that is not in the repo: every object
// the scripts look up by name, with the components they get from it, the references the Inspector
// fills, and a Button for each handler that only a scene wires. Objects are made in the order their
// Start methods must run. Art and sound are blank placeholders.
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.Detectors;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Static builder for the whole scene. `Build` creates every object in order and then calls
	/// `BuildUI`. `Build` first clears `SliderChanged` and resets the `EventSystem` statics, so
	/// nothing left from an earlier build carries into the new scene. The only public state is
	/// `Canvas`, which is null until `BuildUI` has run.
	/// </summary>
	public static class Scene
	{
		/// <summary>What a slider's OnValueChanged is wired to; `type SLIDER VALUE` runs it.</summary>
		internal static readonly Dictionary<Slider, UnityAction> SliderChanged = new Dictionary<Slider, UnityAction>();

		/// <summary>
		/// Set by `BuildUI` to the "UI Canvas" object, which is the root of every panel. The
		/// private setter means only this class can replace it.
		/// </summary>
		public static GameObject Canvas { get; private set; }

		/// <summary>
		/// `Settings` must run before the objects below are made. Later code reads what it sets:
		/// for example, the `DevInfo` label built in `BuildUI` takes its text from
		/// `Application.platform`. `BuildUI` runs last because it needs the manager components made
		/// here.
		/// </summary>
		public static void Build(Options o)
		{
			Settings(o);
			// Drops the entries of sliders from an earlier build, so their handlers can no longer
			// be reached through stale keys.
			SliderChanged.Clear();
			// Clears a pointer-over-UI flag that could otherwise be left true from the previous
			// scene.
			EventSystem.PointerOverUI = false;
			EventSystem.current = null;	// found again in the new scene
			Prefabs.RegisterAll();

			// Camera, event system, music.
			var cam = Make("Main Camera").AddComponent<Camera>();
			// `Camera.main` finds the camera through this tag.
			cam.tag = "MainCamera";
			// For an orthographic camera, a size of 1 makes the view 2 world units tall. That is 2
			// / 0.32 = 6.25 of the floor's 32-pixel tiles.
			cam.orthographicSize = 1f;
			// Puts the camera 10 units in front of the z = 0 plane, looking at the floor and
			// cursor sprites.
			cam.transform.position = new Vector3(0, 0, -10);
			cam.gameObject.AddComponent<CameraControl>();
			Make("EventSystem").AddComponent<EventSystem>();
			Make("Music").AddComponent<AudioSource>();

			// Managers. UIManager starts first: Progression's Start runs a coroutine that reads it at
			// once. Progression starts before MainMenuButtonToggler and BuyWindow, which read it.
			var ui = Make("UIManager").AddComponent<UIManager>();
			var gm = Make("GameManager").AddComponent<GameManager>();
			// A config URL from the options replaces `GameManager`'s own value; without one, the
			// field keeps whatever it already holds.
			if (o.Config != null)
				gm.clientConfigURL = o.Config;
			var saveLoad = Make("SaveLoad").AddComponent<SaveLoad>();
			// `GameManager` holds the `SaveLoad` object's `GameObject`, not the component.
			gm.saveLoad = saveLoad.gameObject;
			Make("Progression").AddComponent<Progression>().gameObject.AddComponent<AudioSource>();
			Make("InventoryManager").AddComponent<InventoryManager>();
			Make("PleaseImLiterallyStarving").AddComponent<PleaseImLiterallyStarving>();
			Make("WorldTipManager").AddComponent<WorldTipManager>();
			// Kept so that `BuildUI` can wire the turbo panel's 1x, 2x and 3x buttons to it.
			var turbo = Make("Turbo").AddComponent<Turbo>();
			// These three classes are internal to the game's assembly, so they are added by name.
			Script(Make("ModSync"), "ModSync");
			Script(Make("SteamSync"), "SteamSync");
			_ = SteamManager.Initialized;	// makes the SteamManager object, as the sample's scene has it
			var google = Script(Make("GooglePlaySync"), "GooglePlaySync");
			// `GetField` with no binding flags finds only a public instance field. If the name is
			// absent it returns null, and the `SetValue` call then throws. The field is given a
			// blank `TextAsset` named "ServiceBinder".
			google.GetType().GetField("ServiceBinder").SetValue(google, new TextAsset { name = "ServiceBinder" });
			Make("KongregateAPI").AddComponent<KongregateAPI>().gameObject.AddComponent<KongregateSubmitHighscores>();
			Make("CheckSiteLock").AddComponent<CheckSiteLock>();
			Make("StatFramerate").AddComponent<StatFramerate>();
			var anticheat = Make("Anticheat").AddComponent<Anticheat>();
			// Both detectors are children of the `Anticheat` object. Their events are forwarded
			// with `SendMessage`, which calls methods by name, so `Anticheat` must have methods
			// named `OnInjectionDetected` and `OnSpeedHackDetected`.
			Make("InjectionDetector", anticheat.transform).AddComponent<InjectionDetector>()
				.detectionEvent.AddListener(() => anticheat.SendMessage("OnInjectionDetected"));
			Make("SpeedHackDetector", anticheat.transform).AddComponent<SpeedHackDetector>()
				.detectionEvent.AddListener(() => anticheat.SendMessage("OnSpeedHackDetected"));
			Make("GifMaker").AddComponent<GifMaker>();
			// Passed to `BuildUI`. There it gets the unlock image and name, and its `DoItemDrop`
			// is wired to a menu button that starts hidden.
			var itemDrop = Make("UnlockItemDrop").AddComponent<UnlockItemDrop>();

			// The factory floor and the cursor that places objects on it.
			var floor = Make("Floor").AddComponent<FloorGenerator>();
			// `Sprites` makes blank tiles named by prefix and index: here floor0 to floor7, and
			// floorEdge0 to floorEdge8 on the next line.
			floor.floorSprite = Sprites("floor", 8);
			floor.floorEdgeSprite = Sprites("floorEdge", 9);
			// Builds 33 names in a fixed order. The first 16 are basic, wall, window and door,
			// each in N, E, S, W order (basicN is index 0, doorW is 15). Next come corner and
			// backbend in NW, NE, SW, SE order (16 to 23), then the nine blue tiles (24 to 32).
			var names = new List<string>();
			foreach (string kind in new[] { "basic", "wall", "window", "door" })
				foreach (string d in new[] { "N", "E", "S", "W" })
					names.Add(kind + d);
			foreach (string kind in new[] { "corner", "backbend" })
				foreach (string d in new[] { "NW", "NE", "SW", "SE" })
					names.Add(kind + d);
			foreach (string d in new[] { "NW", "N", "NE", "W", "C", "E", "SW", "S", "SE" })
				names.Add("blue" + d);
			// Each name becomes a 32-pixel `Tile`, so every floor sprite reports the same
			// 0.32-unit width.
			floor.allSprites = names.ConvertAll(Tile).ToArray();
			// Script execution order: the cursor runs after the other scripts, so the buy window reads
			// a key before the cursor's Sell axis closes it.
			Engine.ExecutionOrder[typeof(CursorPlacement)] = 100;
			// The cursor is made after the execution order is set, so its script takes the late
			// slot.
			var cursor = Make("Cursor").AddComponent<CursorPlacement>();
			cursor.gameObject.AddComponent<AudioSource>();
			// The "Cursor" sorting layer decides how the cursor's sprite is layered against the
			// other sprites.
			cursor.gameObject.AddComponent<SpriteRenderer>().sortingLayerName = "Cursor";

			BuildUI(ui, gm, saveLoad, cursor, turbo, itemDrop);
		}

		static void Settings(Options o)
		{
			// An explicit platform always wins. Otherwise a host means the web player, even on
			// Linux. With neither, the machine's own OS decides: Windows, then macOS, and anything
			// else counts as Linux.
			Application.platform = o.Platform != null ? Parse<RuntimePlatform>(o.Platform, "platform")
				: o.Host != null ? RuntimePlatform.WindowsWebPlayer
				: OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
				: OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			// A bad language name throws from `Parse`; no language given means English.
			Application.systemLanguage = o.Language != null ? Parse<SystemLanguage>(o.Language, "language") : SystemLanguage.English;
			// An absent host becomes the empty string, so this setting is never null.
			Application.webSecurityHostUrl = o.Host ?? "";
			PlayerPrefs.FilePath = o.Prefs;
			// The project's input settings: the keys the game's help names, on the axes the scripts read.
			Input.BindAxis("Pan Up", KeyCode.W);
			Input.BindAxis("Pan Left", KeyCode.A);
			Input.BindAxis("Pan Down", KeyCode.S);
			Input.BindAxis("Pan Right", KeyCode.D);
			Input.BindAxis("Zoom In", KeyCode.Q);
			Input.BindAxis("Zoom Out", KeyCode.E);
			Input.BindAxis("Buy", KeyCode.B);
			// Sell has two keys: either Z or C drives the same axis.
			Input.BindAxis("Sell", KeyCode.Z, KeyCode.C);
			Input.BindAxis("Rotate", KeyCode.R);
		}

		/// <summary>
		/// `Enum.TryParse` also accepts numeric strings, even numbers that name no member, so any
		/// string that parses as an int is rejected first. Names match regardless of case. For
		/// example, "linuxplayer" gives `LinuxPlayer`, while "13" throws an error that lists every
		/// valid name.
		/// </summary>
		static T Parse<T>(string value, string what) where T : struct, Enum
		{
			if (!int.TryParse(value, out _) && Enum.TryParse(value, true, out T result))
				return result;
			throw new ArgumentException("unknown " + what + " " + value + "; one of: " + string.Join(", ", Enum.GetNames(typeof(T))));
		}

		/// <summary>
		/// Builds every UI object under the canvas. Panels are made before the menu buttons that
		/// toggle them, and each panel's contents are made before its handlers are wired. The
		/// `UIManager` fields are filled at the end, after every object they point at exists.
		/// </summary>
		static void BuildUI(UIManager ui, GameManager gm, SaveLoad saveLoad, CursorPlacement cursor, Turbo turbo, UnlockItemDrop itemDrop)
		{
			var canvasGo = Make("UI Canvas");
			Canvas = canvasGo;
			var canvas = canvasGo.AddComponent<Canvas>();
			canvasGo.AddComponent<AudioSource>();
			canvasGo.AddComponent<HideUIHotkey>();
			// A screen-space overlay canvas: its centre is the screen's, in pixels.
			((RectTransform)canvasGo.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
			canvasGo.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
			Transform c = canvasGo.transform;

			// The version label stays shown, so GameManager, SaveLoad and StatFramerate find the
			// BuildNumber; UIManager's "Dev info" object is shown only with the options.
			var build = Make("Version", c).AddComponent<BuildNumber>();
			build.gameObject.AddComponent<Text>();
			// The three version fields agree with each other: build 100 and version 1.0.0.
			build.buildcount = 100;
			build.versionMajorMinorFix = "1.0.0";
			build.version = "1.0.0 (build 100)";
			var devInfo = Make("DevInfo", c).AddComponent<Text>();
			// With the default platform on Windows this reads "Build 100, WindowsPlayer".
			devInfo.text = "Build " + build.buildcount + ", " + Application.platform;

			// A translucent red (alpha 0.3) image.
			Make("marqueeSell", c).AddComponent<Image>().color = new Color(1, 0, 0, 0.3f);
			var offline = Label(c, "OfflineWatermark", "Offline");
			// Starts hidden; `GameManager` gets the object through `offlineWatermark` so it can
			// show it.
			offline.gameObject.SetActive(false);
			gm.offlineWatermark = offline.gameObject;

			// The game UI that ToggleGameUI shows and hides. InformationText is the info panel's first Text.
			var infoPanel = Make("InfoPanel", c);
			infoPanel.AddComponent<Image>();
			Make("InfoText", infoPanel.transform).AddComponent<Text>().gameObject.AddComponent<InformationText>();
			var menuBackground = Make("MenuBackground", c);
			menuBackground.AddComponent<Image>();
			var goalPanel = Make("GoalPanel", c);
			goalPanel.AddComponent<Image>();
			Make("GoalText", goalPanel.transform).AddComponent<Text>().gameObject.AddComponent<GoalText>();
			var promotionCounter = Make("PromotionCounter", c);
			promotionCounter.AddComponent<Text>();
			var counter = promotionCounter.AddComponent<PromotionCounter>();
			// The icon and the text are children of the counter's own object.
			counter.prestigeIconDisplay = Make("PrestigeIcon", promotionCounter.transform).AddComponent<Image>();
			counter.prestigeTextDisplay = Make("PrestigeText", promotionCounter.transform).AddComponent<Text>();
			// Ten blank sprites, prestige0 to prestige9.
			counter.prestigeLevels = Sprites("prestige", 10);

			// Panels opened from the menu, each a VisibilityToggle; built here, wired to the menu below.
			var buyPanel = Panel(c, "BuyPanel", true);
			var invPanel = Panel(c, "InventoryPanel", true);
			var listPanel = Panel(c, "ResourceListPanel", false);
			var promotePanel = Panel(c, "PromotePanel", true);
			var hintPanel = Panel(c, "HintPanel", true);
			var turboPanel = Panel(c, "TurboPanel", false);
			var optionsPanel = Panel(c, "OptionsPanel", true);
			var helpPanel = Panel(c, "HelpPanel", true);
			var shopPanelGo = Panel(c, "ShopPanel", true);
			var packPanel = Panel(c, "PackPanel", false);
			var itemDropPanel = Panel(c, "ItemDropPanel", false);
			var chestPanel = Panel(c, "ChestUnlockPanel", false);

			// Main menu; MainMenuButtonToggler finds its buttons by name.
			var menuPanel = Make("MenuPanel", c);
			var menu = Make("Panel", menuPanel.transform);
			menu.AddComponent<MainMenuButtonToggler>();
			Transform m = menu.transform;
			// Looks up the `VisibilityToggle` at call time. Only objects made by `Panel` have one,
			// and every call below passes such a panel.
			UnityAction<GameObject> toggle = p => p.GetComponent<VisibilityToggle>().ToggleVis();
			var list = Make("ResourceList", Make("ScrollView", listPanel.transform).AddComponent<ScrollRect>().transform).AddComponent<DisplayResourceList>();
			// `Button` adds the listeners in argument order, so a click toggles the list panel
			// first and then regenerates the list.
			Button(m, "MenuButton List", "List", () => toggle(listPanel), list.regenerate);
			// The click hides the menu and then toggles the buy panel. `Hotkey` also ties the
			// button to the "Buy" axis bound in `Settings`.
			Hotkey(Button(m, "MenuButton Buy", "Buy", () => menuPanel.SetActive(false), () => toggle(buyPanel)), "Buy");
			Hotkey(Button(m, "MenuButton Sell", "Sell", cursor.toggleSellMode), "Sell");
			Button(m, "MenuButton Promote", "Promote", () => toggle(promotePanel));
			Button(m, "MenuButton Hint", "Hint", () => toggle(hintPanel));
			Button(m, "MenuButton Turbo", "Turbo", () => toggle(turboPanel));
			// Made inactive, but it stays a child of the menu.
			Button(m, "MenuButton Item Drop", "Item Drop", itemDrop.DoItemDrop).gameObject.SetActive(false);
			// `UIManager.instance` is read on each click, not at build time, so whichever instance
			// exists when the button is clicked gets the call.
			Button(m, "MenuButton Inventory", "Inventory", () => UIManager.instance.InventoryMenuButtonClicked());
			var shopPanel = shopPanelGo.AddComponent<ShopPanel>();
			Button(m, "MenuButton Shop", "Shop", shopPanel.InitialOpenOfShop);
			var volume = Make("Volume", optionsPanel.transform).AddComponent<VolumeChange>();
			// The slider shares the `VolumeChange` object and starts at full volume, 1.
			var slider = volume.gameObject.AddComponent<Slider>();
			slider.value = 1f;
			// The handler goes into `SliderChanged` instead of `slider.onValueChanged`; that map
			// is what runs it.
			SliderChanged[slider] = volume.setMasterVolume;
			// Opening the options also moves the slider to the current master volume.
			Button(m, "MenuButton Options", "Options", () => toggle(optionsPanel), volume.setVolumeSliderToMaster);
			Button(m, "MenuButton Help", "Help", () => toggle(helpPanel));
			var blueprints = Button(m, "MenuButton Blueprints", "Blueprints");
			// The launcher sits on the button's own object, which exists only after `Button`
			// returns, so its listener is added afterwards. The same pattern is used for Full
			// Screen.
			blueprints.onClick.AddListener(blueprints.gameObject.AddComponent<BlueprintsLauncher>().LaunchBrowser);

			// Buy window: a scroll view whose content makes one entry per shopData node and hides the panel.
			Transform buyContent = Make("Content", Make("ScrollView", buyPanel.transform).AddComponent<ScrollRect>().transform).transform;
			var buyWindow = buyContent.gameObject.AddComponent<BuyWindow>();
			buyWindow.recentlyUnlockedButtonSprite = Sprite("buttonRecentlyUnlocked");
			buyWindow.normalButtonSprite = Sprite("buttonNormal");
			buyWindow.previewImage = Make("Placement Preview", buyPanel.transform).AddComponent<Image>();
			// Shared by the buy and inventory Back buttons. It resets the cursor, hides the panels
			// through `HideAlmostAll(null)`, then shows the menu again.
			UnityAction back = () => { cursor.setNormalCursorMode(); VisibilityToggle.HideAlmostAll(null); menuPanel.SetActive(true); };
			Button(buyPanel.transform, "Buy Back", "Back", back);

			// Inventory window, the same shape; its preview image is set here, as the Inspector did.
			Transform invContent = Make("Content", Make("ScrollView", invPanel.transform).AddComponent<ScrollRect>().transform).transform;
			var invWindow = invContent.gameObject.AddComponent<InventoryWindow>();
			invWindow.previewImage = Make("Inventory Placement Preview", invPanel.transform).AddComponent<Image>();
			Button(invPanel.transform, "Inventory Details", "Details", () => UIManager.instance.ToggleItemDetailsPanel());
			Button(invPanel.transform, "Inventory Back", "Back", back);

			// Promotion, hints, turbo.
			var promote = promotePanel.AddComponent<PromotePanel>();
			promote.promoteTextObject = Make("PromoteText", promotePanel.transform).AddComponent<Text>();
			// Runs the promotion first, then closes the panel. `Progression` is looked up on each
			// click.
			Button(promotePanel.transform, "Promote", "Promote", () => Progression.getInstance().promotion(), () => promotePanel.SetActive(false));
			Button(promotePanel.transform, "Promote Close", "Close", () => promotePanel.SetActive(false));
			var hints = hintPanel.AddComponent<HintRevealer>();
			string[] hintTexts = {
				"Sand in a one input machine makes Glass.",
				"Copper and Tin in a two input machine make Bronze.",
				"Bronze and Glass in a two input machine make a Blunderbuss, a weapon based on Copper.",
			};

			// Makes Hint1, Hint2 and Hint3. Only Hint1 (i = 0) starts shown; the later ones start
			// hidden.
			for (int i = 0; i < hintTexts.Length; i++)
				Label(hintPanel.transform, "Hint" + (i + 1), hintTexts[i]).gameObject.SetActive(i == 0);
			Button(hintPanel.transform, "Next Hint Button", "Next Hint", hints.RevealNextHint);
			Button(hintPanel.transform, "Hint Close", "Close", () => hintPanel.SetActive(false));
			for (int speed = 1; speed <= 3; speed++) {
				// A `for` loop shares one variable across iterations. Without this copy, all three
				// lambdas would read `speed` after the loop ends, when it is 4, and every button
				// would call `RequestTurbo(4)`. With the copy, they call 1, 2 and 3.
				int s = speed;
				Button(turboPanel.transform, "Turbo " + s + "x", s + "x", () => turbo.RequestTurbo(s));
			}
			Button(turboPanel.transform, "Turbo Close", "Close", () => turboPanel.SetActive(false));

			// Options: volume, full screen, save, new game, quit, GIF, legal.
			Transform op = optionsPanel.transform;
			var fullScreen = Button(op, "Full Screen", "Full Screen");
			fullScreen.onClick.AddListener(fullScreen.gameObject.AddComponent<ToggleFullScreen>().toggleFullScreen);
			Button(op, "Save", "Save", saveLoad.ManualSaveGame);
			Button(op, "New Game", "New Game", saveLoad.NewGameViaMenu);
			Button(op, "Save and Quit", "Save and Quit", saveLoad.SaveAndQuit);
			// Made inactive here so the GIF button can show it; its recorder and controls are
			// added further down.
			var gifPanel = Make("GifPanel", c, false);
			Button(op, "Record GIF", "GIF", () => gifPanel.SetActive(true));
			Button(op, "Legal", "Legal", () => UIManager.instance.showLegalPage());
			Button(op, "Options Close", "Close", () => toggle(optionsPanel));

			// Help text and credits; HelpPanelText wants a ScrollRect as its parent.
			Make("HelpText", Make("ScrollView", helpPanel.transform).AddComponent<ScrollRect>().transform).AddComponent<Text>().gameObject.AddComponent<HelpPanelText>();
			Button(helpPanel.transform, "Help Close", "Close", () => helpPanel.SetActive(false));

			// Shop: a grid of shopItemPrefab cells, four category buttons.
			var shopList = Make("ShopList", shopPanelGo.transform);
			((RectTransform)shopList.transform).sizeDelta = new Vector2(660, 340);
			shopList.AddComponent<Image>();
			var grid = shopList.AddComponent<GridLayoutGroup>();
			grid.cellSize = new Vector2(150, 150);
			grid.spacing = new Vector2(10, 10);
			shopPanel.shopList = shopList;
			shopPanel.shopItemPrefab = Prefabs.ShopItem;
			shopPanel.highlightedButtonCategory = Sprite("categoryHighlighted");
			shopPanel.normalButtonCategory = Sprite("categoryNormal");
			// Each category button is both a `ShopPanel` field and wired to its own click handler.
			shopPanel.categoryFeatured = Button(shopPanelGo.transform, "Category Featured", "Featured", shopPanel.CategoryClickFeatured);
			shopPanel.categoryFactoryItems = Button(shopPanelGo.transform, "Category Factory Items", "Factory Items", shopPanel.CategoryClickFactoryItem);
			shopPanel.categoryUtilities = Button(shopPanelGo.transform, "Category Utilities", "Utilities", shopPanel.CategoryClickUtility);
			shopPanel.categoryBlueprints = Button(shopPanelGo.transform, "Category Blueprints", "Blueprints", shopPanel.CategoryClickBlueprint);
			Button(shopPanelGo.transform, "Shop Close", "Close", () => shopPanelGo.SetActive(false));
			// The shop gets its `CloseOnStart` here; the other self-closing panels get theirs in
			// the loop near the end.
			shopPanelGo.AddComponent<CloseOnStart>();

			// Premium currency packs.
			var packs = Make("PackList", packPanel.transform).AddComponent<ComradeCashPackList>();
			packs.packOfferPrefab = Prefabs.PackOffer;
			Button(packPanel.transform, "Buy Page", "Buy", gm.GoToBuyPage);
			Button(packPanel.transform, "Pack Close", "Close", () => packPanel.SetActive(false));

			// Item details, market, item drop and chest reveals.
			var details = Make("ItemDetailsPanel", c, false).AddComponent<ItemDetailsPanel>();
			Transform d = details.transform;
			details.itemImage = Make("ItemImage", d).AddComponent<Image>();
			details.itemTitle = Make("ItemTitle", d).AddComponent<Text>();
			details.description = Make("Description", d).AddComponent<Text>();
			details.availabilityText = Make("Availability", d).AddComponent<Text>();
			details.marketSaleText = Make("MarketSaleText", d).AddComponent<Text>();
			// Made with no label; the next line gives it a plain child `Text`. That text has no
			// `TextLocalizer`, so `ItemDetailsPanel` sets it itself.
			details.buyOnMarket = Button(d, "Details Buy On Market", null, details.buyOnScrapMarket);
			details.buyOnMarketButtonText = Make("Text", details.buyOnMarket.transform).AddComponent<Text>();
			details.sellOnMarket = Button(d, "Details Sell On Market", "Market", () => UIManager.instance.ShowMarketSellPanel());
			details.shopText = Make("ShopText", d).AddComponent<Text>();
			details.shopButton = Button(d, "Details Buy With CC", "Buy", details.buyWithComradeCash);
			// Opens the pack panel, then fills the pack list.
			details.getMoreCCButton = Button(d, "Details Get More CC", "Get More", () => toggle(packPanel), packs.PopulatePackList);
			details.scrapText = Make("ScrapText", d).AddComponent<Text>();
			details.scrapButton = Button(d, "Details Convert To Scrap", "Scrap", details.doConvertToScrap);
			details.useText = Make("UseText", d).AddComponent<Text>();
			details.useButton = Button(d, "Details Use", "Use", details.requestUse);
			Button(d, "Details Close", "Close", () => UIManager.instance.ToggleItemDetailsPanel());

			var market = Make("MarketSellPanel", c, false).AddComponent<MarketSellPanel>();
			Transform mk = market.transform;
			market.header = Make("Header", mk).AddComponent<Text>();
			market.currentlyInInventory = Make("InInventory", mk).AddComponent<Text>();
			market.scrollRect = Make("ScrollView", mk).AddComponent<ScrollRect>();
			market.forSaleList = Make("ForSaleList", market.scrollRect.transform);
			market.saleListEntryPrefab = Prefabs.SaleListEntry;
			// `Field` puts a caption label named "MarketQuantity Label" beside the input, which
			// keeps the exact name "MarketQuantity".
			market.inputQuantity = Field(mk, "MarketQuantity", "Quantity");
			market.inputScrapCost = Field(mk, "MarketPrice", "Scrap per unit");
			Button(mk, "Market List", "Sell", market.attemptList);
			Button(mk, "Market Close", "Close", () => market.gameObject.SetActive(false));

			var reveal = Make("Reveal", itemDropPanel.transform);
			reveal.AddComponent<Animator>();
			itemDrop.unlockImage = Make("UnlockImage", reveal.transform).AddComponent<Image>();
			itemDrop.unlockItemName = Make("UnlockName", reveal.transform).AddComponent<Text>();
			Button(itemDropPanel.transform, "ItemDrop Close", "Close", () => itemDropPanel.SetActive(false));
			var chest = Make("ChestReveal", chestPanel.transform);
			chest.AddComponent<Animator>();
			// These two belong to `ItemDetailsPanel` even though they sit in the chest panel.
			details.chestUnlockImage = Make("ChestImage", chest.transform).AddComponent<Image>();
			details.chestUnlockName = Make("ChestName", chest.transform).AddComponent<Text>();
			Button(chestPanel.transform, "Chest Close", "Close", () => chestPanel.SetActive(false));

			// Level-up banner (hides itself in Start), popup, wait and loading panels.
			var levelUpGo = Make("LevelUpPanel", c);
			levelUpGo.AddComponent<Image>();
			levelUpGo.AddComponent<AudioSource>();
			var levelUp = levelUpGo.AddComponent<LevelUpPanel>();
			levelUp.headerText = Make("Header", levelUpGo.transform).AddComponent<Text>();
			levelUp.timedBackground = Sprite("levelUpTimed");
			levelUp.userdrivenBackground = Sprite("levelUpUserDriven");
			levelUp.closeButton = Button(levelUpGo.transform, "LevelUp Close", "Close", () => levelUpGo.SetActive(false));

			var popup = Make("PopupPanel", c, false);
			popup.AddComponent<Image>();
			popup.AddComponent<PopupInfoPanel>();
			Make("PopupText", Make("ScrollView", popup.transform).AddComponent<ScrollRect>().transform).AddComponent<Text>();
			Button(popup.transform, "Popup OK", "OK", () => popup.SetActive(false));
			var wait = Make("WaitPanel", c, false);
			Label(wait.transform, "WaitText", "Please wait...");
			// The loading panel is the only one of popup, wait and loading that starts shown.
			var loading = Make("LoadingPanel", c);
			Label(loading.transform, "LoadingText", "Loading...");

			// Login and registration. GameManager finds "username" and "password" under the login panel.
			var login = Make("LoginPanel", c, false);
			var register = Make("RegisterPanel", c, false);
			Transform l = login.transform;
			// The input objects carry the exact names "username" and "password"; their captions
			// are separate objects named "username Label" and "password Label".
			Field(l, "username", "Username");
			Field(l, "password", "Password");
			// The `UITabNavigator`'s `onReturn` is set to the Log In button.
			login.AddComponent<UITabNavigator>().onReturn = Button(l, "Log In", "Log In", gm.RequestLogin);
			// Hides the login panel, then shows the register panel.
			Button(l, "Show Register", "Register", () => login.SetActive(false), () => register.SetActive(true));
			var reg = register.AddComponent<RegisterUI>();
			Transform r = register.transform;
			reg.usernameText = Field(r, "RegisterUsername", "Username");
			// Phase 2 and phase 3 start inactive, so their fields and toggles stay hidden until
			// they are shown.
			reg.phase2 = Make("Phase2", r, false);
			reg.passwordText = Field(reg.phase2.transform, "RegisterPassword", "Password");
			reg.passwordConfirmText = Field(reg.phase2.transform, "RegisterConfirm", "Password");
			reg.emailText = Field(reg.phase2.transform, "RegisterEmail", "Email");
			reg.phase3 = Make("Phase3", r, false);
			reg.newsletterToggle = Toggle(reg.phase3.transform, "Newsletter", "Send me the newsletter");
			reg.legalToggle = Toggle(reg.phase3.transform, "Legal", "I agree to the terms of use");
			Button(reg.phase3.transform, "Legal Page", "Legal", () => UIManager.instance.showLegalPage());
			// The register panel's `onReturn` is the Register button inside phase 3, which starts
			// inactive.
			register.AddComponent<UITabNavigator>().onReturn = Button(reg.phase3.transform, "Register", "Register", gm.RequestRegister);
			reg.tipText = Make("Tip", r).AddComponent<Text>();
			// A light pink: (1, 0.8, 0.8).
			reg.warnEmailColor = new Color(1f, 0.8f, 0.8f);
			Button(r, "Show Login", "Log In", () => register.SetActive(false), () => login.SetActive(true));

			var cloud = Make("CloudLoadPanel", c, false);
			Label(cloud.transform, "CloudLoadText", "A newer save of this account is stored online.");
			Button(cloud.transform, "Load Cloud Save", "Load Cloud Save", saveLoad.DownloadAndLoadCloud);
			Button(cloud.transform, "Keep Local Save", "Keep Local Save", () => cloud.SetActive(false));

			// Languages, shown with the options and the register panel.
			var languages = Make("LanguagePanel", c, false).AddComponent<LanguageButton>();
			Transform lg = languages.transform;
			// Each language button has no label, so it gets no child text.
			Button(lg, "English", null, languages.SetLanguageEnglish);
			Button(lg, "Japanese", null, languages.SetLanguageJapanese);
			Button(lg, "Russian", null, languages.SetLanguageRussian);
			Button(lg, "Spanish", null, languages.SetLanguageSpanish);
			Button(lg, "French", null, languages.SetLanguageFrench);
			Button(lg, "Italian", null, languages.SetLanguageItalian);
			Button(lg, "German", null, languages.SetLanguageGerman);

			// Turbo upsell (TurboUpsellText scrolls its parent ScrollRect), GIF recorder, rating, tooltip.
			var upsell = Make("TurboUpsellPanel", c, false);
			Make("UpsellText", Make("ScrollView", upsell.transform).AddComponent<ScrollRect>().transform)
				.AddComponent<Text>().gameObject.AddComponent<TurboUpsellText>();
			var turboPacks = upsell.AddComponent<TurboPacks>();
			// `PackButton` returns the button's plain child `Text`, which `TurboPacks` gets as a
			// field. Packs 1, 2 and 3 map to the three buttons.
			turboPacks.turboText = PackButton(upsell.transform, "Buy Turbo", () => turboPacks.BuyPack(1));
			turboPacks.supporterText = PackButton(upsell.transform, "Buy Supporter Pack", () => turboPacks.BuyPack(2));
			turboPacks.superSupporterText = PackButton(upsell.transform, "Buy Super Supporter Pack", () => turboPacks.BuyPack(3));
			Button(upsell.transform, "Upsell Close", "Close", () => upsell.SetActive(false));

			((RectTransform)gifPanel.transform).sizeDelta = new Vector2(400, 260);
			var gif = gifPanel.AddComponent<GIF>();
			gif.statusText = Make("GifStatus", gifPanel.transform).AddComponent<Text>();
			// With no label given, the next line adds a plain `Text` and sets "Start Record"
			// directly, without a `TextLocalizer`.
			gif.recordButton = Button(gifPanel.transform, "Record", null, gif.HandleRecordButton);
			gif.recordButtonText = Make("Text", gif.recordButton.transform).AddComponent<Text>();
			gif.recordButtonText.text = "Start Record";
			gif.closeButton = Button(gifPanel.transform, "Gif Close", "Close", () => gifPanel.SetActive(false));
			gif.border = Make("GifBorder", gifPanel.transform);
			// An empty inactive object; only `UIManager` refers to it.
			var captionTool = Make("GifCaptionTool", c, false);

			var rate = Make("RatePanel", c, false).AddComponent<RatePanel>();
			Label(rate.transform, "RateText", "Enjoying the game? Please rate it!");
			// Calls `OnAgreeToRate`, then hides the rate panel.
			Button(rate.transform, "Rate Now", "Rate", rate.OnAgreeToRate, () => rate.gameObject.SetActive(false));
			Button(rate.transform, "Rate Later", "Later", () => rate.gameObject.SetActive(false));
			// Added to the options panel after its Close button. It uses the popup's
			// `PopupInfoPanel` for the coming-soon message.
			Button(optionsPanel.transform, "Leaderboards", "Leaderboards", popup.GetComponent<PopupInfoPanel>().ComingSoonPopup);

			var tips = Make("ToolTipManager", c);
			// The tooltip children are made before the manager is added, so they already exist
			// when it starts.
			Make("TooltipText", Make("Tooltip", tips.transform).transform).AddComponent<Text>();
			tips.AddComponent<ToolTipManager>();

			var cursorImage = Make("CursorOnTop", c);
			cursorImage.AddComponent<Image>();
			cursorImage.AddComponent<CursorOnTop>();

			// Panels whose own Start must run (to register as a VisibilityToggle) hide themselves after it.
			foreach (var p in new[] { promotePanel, hintPanel, optionsPanel, helpPanel })
				p.AddComponent<CloseOnStart>();

			// Every panel above is an Inspector reference of UIManager.
			ui.infoPanel = infoPanel;
			ui.menuPanel = menuPanel;
			ui.menuBackgroundPanel = menuBackground;
			ui.goalPanel = goalPanel;
			ui.promotionCounter = promotionCounter;
			ui.buyPanel = buyPanel;
			ui.invPanel = invPanel;
			ui.levelupPanel = levelUpGo;
			ui.popupPanel = popup;
			ui.waitPanel = wait;
			ui.loginPanel = login;
			ui.registerPanel = register;
			ui.loadingPanel = loading;
			ui.cloudLoadPanel = cloud;
			ui.itemDropPanel = itemDropPanel;
			ui.chestUnlockPanel = chestPanel;
			ui.itemDetailsPanel = details;
			ui.shopPanel = shopPanel;
			ui.marketSellPanel = market;
			ui.languagePanel = languages;
			ui.turboUpsellPanel = upsell;
			ui.optionsPanel = optionsPanel;
			// `UIManager.buildNumber` gets the `DevInfo` label's object, not the "Version" object
			// that carries `BuildNumber`.
			ui.buildNumber = devInfo.gameObject;
			ui.canvas = canvas;
			ui.gifPanel = gifPanel;
			ui.gifPanelCaptionTool = captionTool;
			ui.ratePanel = rate.gameObject;
		}

		// ---- building blocks ----

		internal static GameObject Make(string name, Transform parent = null, bool active = true)
		{
			// `SetParent(parent, false)` keeps the local position, rotation and scale at their
			// defaults, so each child starts at its parent's origin. An object made active under
			// an inactive parent (for example a field inside phase 2) still stays hidden until
			// that parent is shown.
			var go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			go.SetActive(active);
			return go;
		}

		static Component Script(GameObject go, string type)
		{
			// Looks the type up by name in `GameManager`'s assembly. With `throwOnError` true, a
			// name that is not found throws instead of adding nothing.
			return go.AddComponent(typeof(GameManager).Assembly.GetType(type, true));
		}

		/// <summary>A panel with a VisibilityToggle; an active one gets a CloseOnStart once built (see Build).</summary>
		static GameObject Panel(Transform parent, string name, bool active)
		{
			// Every panel gets an `Image` and a `VisibilityToggle`, which is what the `toggle`
			// lambda in `BuildUI` looks for.
			var go = Make(name, parent, active);
			go.AddComponent<Image>();
			go.AddComponent<VisibilityToggle>();
			return go;
		}

		/// <summary>A scene label: retranslated on a language change.</summary>
		internal static Text Label(Transform parent, string name, string text)
		{
			var t = Make(name, parent).AddComponent<Text>();
			t.text = text;
			// The English text doubles as the translation key, so two labels with the same text
			// share one translation.
			t.gameObject.AddComponent<TextLocalizer>().msgid = text;
			return t;
		}

		/// <summary>A button with a click sound and, if label is given, a translated child label.</summary>
		internal static Button Button(Transform parent, string name, string label, params UnityAction[] onClick)
		{
			// Each object gets an `Image` and a `Button`. The handlers are added in the order
			// given, so a click runs them in that order.
			var go = Make(name, parent);
			go.AddComponent<Image>();
			var b = go.AddComponent<Button>();
			foreach (var a in onClick)
				b.onClick.AddListener(a);
			go.AddComponent<PlayButtonClickSFX>();
			// With a null label the button has no child text, and callers that need one add their
			// own.
			if (label != null)
				Label(go.transform, "Text", label);
			return b;
		}

		static Text PackButton(Transform parent, string name, UnityAction onClick)
		{
			// The child is named "Text" and has no `TextLocalizer`, so the caller owns its
			// content.
			return Make("Text", Button(parent, name, null, onClick).transform).AddComponent<Text>();
		}

		/// <summary>B toggles the buy panel and Z/C sell mode through these input axes.</summary>
		static void Hotkey(Button b, string axis)
		{
			// The `HotbarButton` sits on the button's own object and is given the axis name.
			var h = b.gameObject.AddComponent<HotbarButton>();
			h.axis = axis;
		}

		static InputField Field(Transform parent, string name, string caption)
		{
			// The caption label comes first, as a sibling named name + " Label", so the input
			// object keeps the exact name the caller chose.
			Label(parent, name + " Label", caption);
			var go = Make(name, parent);
			go.AddComponent<Image>();
			return go.AddComponent<InputField>();
		}

		static Toggle Toggle(Transform parent, string name, string caption)
		{
			var t = Make(name, parent).AddComponent<Toggle>();
			// Toggles start off.
			t.isOn = false;
			Label(t.transform, "Label", caption);
			return t;
		}

		static Sprite Sprite(string name)
		{
			// A blank sprite with only a name.
			return new Sprite { name = name };
		}

		/// <summary>A 32-pixel tile at 100 pixels per unit: FloorGenerator takes its width as the tile size.</summary>
		static Sprite Tile(string name)
		{
			// 32 pixels at 100 pixels per unit is 0.32 units. The bounds are centred at zero, and
			// the rect gives the 32×32 pixel size.
			return new Sprite { name = name, bounds = new Bounds(Vector3.zero, new Vector3(0.32f, 0.32f, 0)), rect = new Rect(0, 0, 32, 32) };
		}

		static Sprite[] Sprites(string prefix, int count)
		{
			// The names run from prefix + 0 to prefix + (count − 1); a count of zero gives an
			// empty array.
			var sprites = new Sprite[count];
			for (int i = 0; i < count; i++)
				sprites[i] = Tile(prefix + i);
			return sprites;
		}
	}
}
