// Stand-in for the game's web server (clientConfig.txt and api.php), which can't be had: it answers
// every api.php action the client in src/ sends, over HTTP on 127.0.0.1, with the fields each caller
// reads. Billing is not part of it: no offer is ever paid and nothing credits ComradeCash.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
	public class ServerOptions
	{
		/// <summary>0 picks a free port.</summary>
		public int Port { get; set; }
		/// <summary>JSON state file; null keeps the state in memory only.</summary>
		public string StatePath { get; set; }
		/// <summary>Item catalogue; null means items.json next to this program.</summary>
		public string ItemsPath { get; set; }
		/// <summary>Folder of mod files (*.json); null means no mods.</summary>
		public string ModsFolder { get; set; }
		/// <summary>Minimum client build per platform name (Application.platform), for clientConfig.txt.</summary>
		public Dictionary<string, int> MinVersion { get; set; } = new Dictionary<string, int>();
		public double DropIntervalSeconds { get; set; } = 180;
	}

	public class Server : IDisposable
	{
		public const int TurboType = 11, ChestType = 20, KeyType = 21;

		// Prices by item category; a category missing here is not sold in the shop or worth no scrap.
		static readonly Dictionary<string, int> ComradeCashPrices = new Dictionary<string, int> {
			["FACTORY_ITEM"] = 100, ["UTILITY"] = 50, ["BLUEPRINT"] = 200 };
		static readonly Dictionary<string, int> ScrapValues = new Dictionary<string, int> {
			["FACTORY_ITEM"] = 10, ["UTILITY"] = 5, ["BLUEPRINT"] = 20, ["SCRAP"] = 1 };
		static readonly string[] Categories = { "FACTORY_ITEM", "UTILITY", "BLUEPRINT", "SCRAP", "UNKNOWN" };
		static readonly string[] ShopCategories = { "FEATURED", "FACTORY_ITEM", "UTILITY", "BLUEPRINT" };
		// ComradeCashPackClick reads the amount from the offer's name after "Size".
		static readonly (int amount, string cost)[] Offers = { (100, "$0.99"), (550, "$4.99"), (1200, "$9.99"), (2500, "$19.99") };

		static readonly JsonSerializerOptions ReplyOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly ServerOptions options;
		readonly SortedDictionary<int, (string name, string category)> catalogue = new SortedDictionary<int, (string, string)>();
		readonly object sync = new object();
		readonly ServerState state;
		string lastWritten;
		HttpListener listener;
		Task loop;

		public int Port { get; private set; }
		public string BaseUrl => "http://127.0.0.1:" + Port + "/";

		public Server(ServerOptions options)
		{
			this.options = options;
			Port = options.Port;
			string itemsPath = options.ItemsPath ?? Path.Combine(AppContext.BaseDirectory, "items.json");
			foreach (var p in JsonNode.Parse(File.ReadAllText(itemsPath)).AsObject()) {
				string type = (string)p.Value?["type"];
				catalogue[int.Parse(p.Key, CultureInfo.InvariantCulture)] =
					((string)p.Value?["name"], Categories.Contains(type) ? type : "UNKNOWN");
			}
			state = ServerState.Load(options.StatePath);
			lastWritten = state.ToJson();
		}

		public void Start()
		{
			int port = options.Port != 0 ? options.Port : FreePort();
			var l = new HttpListener();
			l.Prefixes.Add("http://127.0.0.1:" + port + "/");
			l.Start();
			listener = l;
			Port = port;
			loop = Task.Run(() => Loop(l));
		}

		public void Stop()
		{
			HttpListener l = Interlocked.Exchange(ref listener, null);
			if (l == null)
				return;
			l.Close();
			loop.Wait(2000);
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>Test-only: sets a player's ComradeCash balance (the server itself never credits any).</summary>
		public void SetComradeCash(int userID, int amount)
		{
			lock (sync) {
				FindAccount(userID).ComradeCash = amount;
				Persist();
			}
		}

		/// <summary>Test-only: puts a new item of the type into a player's inventory; returns its id.</summary>
		public int AddItem(int userID, int type)
		{
			lock (sync) {
				int id = NewItem(FindAccount(userID), type);
				Persist();
				return id;
			}
		}

		Account FindAccount(int userID)
		{
			return state.Accounts.FirstOrDefault(a => a.UserID == userID) ?? throw new ArgumentException("No such user: " + userID);
		}

		static int FreePort()
		{
			var t = new TcpListener(IPAddress.Loopback, 0);
			t.Start();
			int port = ((IPEndPoint)t.LocalEndpoint).Port;
			t.Stop();
			return port;
		}

		async Task Loop(HttpListener l)
		{
			while (true) {
				HttpListenerContext ctx;
				try {
					ctx = await l.GetContextAsync();
				} catch (Exception) {
					return;	// closed by Stop
				}
				_ = Task.Run(() => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			try {
				string path = ctx.Request.Url.AbsolutePath;
				JsonObject reply;
				if (path == "/clientConfig.txt") {
					var minVersion = new JsonObject();
					foreach (var p in options.MinVersion)
						minVersion[p.Key] = p.Value;
					reply = new JsonObject { ["servers"] = new JsonArray(BaseUrl), ["minVersion"] = minVersion };
				} else if (path == "/api.php" && ctx.Request.HttpMethod == "POST") {
					string body;
					using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
						body = r.ReadToEnd();
					NameValueCollection form = HttpUtility.ParseQueryString(body);
					lock (sync) {
						try {
							reply = Api(form);
						} catch (Exception e) {
							Console.Error.WriteLine("[GameServer] " + form["action"] + ": " + e);
							reply = Fail("Server error: " + e.Message);
						}
						Persist();
					}
				} else {
					ctx.Response.StatusCode = 404;
					reply = Fail("Not found: " + path);
				}
				byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString(ReplyOptions));
				ctx.Response.ContentType = "application/json; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			} catch (Exception e) {
				Console.Error.WriteLine("[GameServer] " + e.Message);
			} finally {
				try { ctx.Response.Close(); } catch (Exception) { }
			}
		}

		/// <summary>Writes the state file whenever the state differs from what was last written.</summary>
		void Persist()
		{
			string json = state.ToJson();
			if (json == lastWritten)
				return;
			if (options.StatePath != null)
				ServerState.Write(options.StatePath, json);
			lastWritten = json;
		}

		static JsonObject Ok()
		{
			return new JsonObject { ["success"] = true };
		}

		static JsonObject Fail(string error, string errorCode = null)
		{
			var o = new JsonObject { ["success"] = false, ["error"] = error };
			if (errorCode != null)
				o["errorCode"] = errorCode;
			return o;
		}

		static int Int(NameValueCollection f, string key, int fallback = 0)
		{
			return int.TryParse(f[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : fallback;
		}

		/// <summary>The client sends prices with float.ToString() in its own culture, so "2,5" is read as 2.5.</summary>
		static decimal Price(NameValueCollection f, string key)
		{
			string s = (f[key] ?? "").Trim();
			if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal v) ||
			    decimal.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
				return Math.Round(v, 2);
			return -1;
		}

		JsonObject Api(NameValueCollection f)
		{
			string action = f["action"] ?? "";
			if (action == "register")
				return Register(f);
			if (action == "login")
				return Login(f);
			if (Array.IndexOf(AuthenticatedActions, action) < 0)
				return Fail("Unknown action: " + action);

			Account a = state.Accounts.FirstOrDefault(x => x.UserID == Int(f, "userID", -1));
			if (a == null || a.Token == null || a.Token != f["token"] || a.ShardID != Int(f, "shardID", -1))
				return Fail("Your login credentials have expired.  Please log in again.", "BAD_TOKEN");

			switch (action) {
			case "saveGame": return SaveGame(a, f);
			case "loadMetadata": return new JsonObject { ["success"] = true, ["numTimesSaved"] = a.NumTimesSaved };
			case "load": return a.SaveData == null ? Fail("There is no cloud save for this account.")
				: new JsonObject { ["success"] = true, ["file"] = a.SaveData, ["checksum"] = a.SaveChecksum, ["numTimesSaved"] = a.NumTimesSaved };
			case "listInventory": return new JsonObject { ["success"] = true,
				["inventory"] = new JsonArray(a.Inventory.Select(i => (JsonNode)new JsonObject { ["id"] = i.ID, ["type"] = i.Type }).ToArray()) };
			case "getItemDetailsInformation": return ItemDetails(a, Int(f, "itemType"));
			case "buyItemWithScrap": return BuyWithScrap(a, Int(f, "itemType"), Price(f, "salePrice"), Math.Max(1, Int(f, "quantity", 1)));
			case "convertToScrap": return ConvertToScrap(a, Int(f, "itemType"), Math.Max(1, Int(f, "quantity", 1)));
			case "buyWithComradeCash": return BuyWithComradeCash(a, Int(f, "itemType"), Math.Max(1, Int(f, "quantity", 1)));
			case "use": return Use(a, Int(f, "itemType"));
			case "getMySaleListings": return MySaleListings(a, Int(f, "itemType"));
			case "listItemsForSale": return ListForSale(a, Int(f, "itemType"), Int(f, "quantity"), Price(f, "salePrice"));
			case "unlistItemsForSale": return Unlist(a, Int(f, "itemType"), Int(f, "quantity"), Price(f, "salePrice"));
			case "listShop": return ListShop(f["category"], Math.Max(0, Int(f, "offset")), Int(f, "maximum"));
			case "getOffersToShowPlayerIngame": return new JsonObject { ["success"] = true,
				["offers"] = new JsonArray(Offers.Select(o => (JsonNode)new JsonObject {
					["offerID"] = "Size" + o.amount, ["comradeCashString"] = o.amount + " ComradeCash", ["costString"] = o.cost }).ToArray()) };
			case "canReceiveDrop": return new JsonObject { ["success"] = true, ["canReceiveDrop"] = DropDue(a) };
			case "executeItemDrop": return ItemDrop(a);
			case "getSubList": return new JsonObject { ["success"] = true,
				["blueprints"] = new JsonArray(Mods().Select(m => (JsonNode)m.id).ToArray()) };
			case "blueprintDownload": return BlueprintDownload(Int(f, "blueprintID", -1));
			default:	// addStat, addStatPoint, steamSync, googlePlaySync: recorded as received
				var record = new Record { TimeUtc = DateTime.UtcNow, Action = action };
				foreach (string key in f.AllKeys)
					if (key != null && key != "action" && key != "token")
						record.Fields[key] = f[key];
				a.Records.Add(record);
				return Ok();
			}
		}

		static readonly string[] AuthenticatedActions = {
			"saveGame", "loadMetadata", "load", "listInventory", "getItemDetailsInformation", "buyItemWithScrap",
			"convertToScrap", "buyWithComradeCash", "use", "getMySaleListings", "listItemsForSale", "unlistItemsForSale",
			"listShop", "getOffersToShowPlayerIngame", "canReceiveDrop", "executeItemDrop", "getSubList",
			"blueprintDownload", "addStat", "addStatPoint", "steamSync", "googlePlaySync" };

		Account FindByName(string name)
		{
			return state.Accounts.FirstOrDefault(a => string.Equals(a.Username, name, StringComparison.OrdinalIgnoreCase));
		}

		JsonObject Register(NameValueCollection f)
		{
			string name = (f["username"] ?? "").Trim();
			if (name.Length == 0)
				return Fail("Please choose a username.");
			if (FindByName(name) != null)
				return Fail("That username is already taken.");
			if (f["legal"] != "1")
				return Fail("You must accept the terms of use to register.");
			var a = new Account {
				UserID = state.NextUserID++, Username = name, Password = f["passwordRaw"],
				Email = f["email"], Newsletter = f["newsletter"] == "1", RegisteredUtc = DateTime.UtcNow, ShardID = 1,
				DropTimerStartUtc = DateTime.UtcNow };
			state.Accounts.Add(a);
			return new JsonObject { ["success"] = true, ["userID"] = a.UserID };
		}

		/// <summary>The token is made at the first login and kept, so every copy of the client stays logged in.</summary>
		JsonObject Login(NameValueCollection f)
		{
			Account a = FindByName((f["username"] ?? "").Trim());
			if (a == null || a.Password != f["passwordRaw"])
				return Fail("Wrong username or password.");
			a.Token ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
			a.DropTimerStartUtc = DateTime.UtcNow;
			return new JsonObject { ["success"] = true, ["userID"] = a.UserID, ["shardID"] = a.ShardID, ["token"] = a.Token };
		}

		/// <summary>Standard CRC-32 of the ASCII bytes, as the client computes it (SaveLoad.SaveGameCloud).</summary>
		public static string Crc32(string text)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in Encoding.ASCII.GetBytes(text)) {
				c ^= b;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? (c >> 1) ^ 0xEDB88320u : c >> 1;
			}
			return (~c).ToString("x8");
		}

		JsonObject SaveGame(Account a, NameValueCollection f)
		{
			string data = f["saveData"];
			if (data == null)
				return Fail("No save data was sent.");
			if (Crc32(data) != f["checksum"])
				return Fail("The save was damaged on the way (checksum mismatch).  Please try again.");
			a.SaveData = data;
			a.SaveChecksum = f["checksum"];
			a.NumTimesSaved++;
			return new JsonObject { ["success"] = true, ["numTimesSaved"] = a.NumTimesSaved };
		}

		string Category(int type)
		{
			return catalogue.TryGetValue(type, out var c) ? c.category : "UNKNOWN";
		}

		/// <summary>ComradeCash price in the shop; 0 when not sold there. The turbo item is never sold.</summary>
		int ShopPrice(int type)
		{
			return type != TurboType && catalogue.ContainsKey(type) && ComradeCashPrices.TryGetValue(Category(type), out int p) ? p : 0;
		}

		int ScrapValue(int type)
		{
			return ScrapValues.TryGetValue(Category(type), out int v) ? v : 0;
		}

		int NewItem(Account a, int type)
		{
			int id = state.NextItemID++;
			a.Inventory.Add(new Item { ID = id, Type = type });
			return id;
		}

		/// <summary>A random catalogue item, never the turbo item; null when there is none to give.</summary>
		int? RandomType(Func<string, bool> category)
		{
			int[] types = catalogue.Where(p => p.Key != TurboType && category(p.Value.category)).Select(p => p.Key).ToArray();
			return types.Length == 0 ? null : types[Random.Shared.Next(types.Length)];
		}

		IEnumerable<Listing> ListingsByOthers(Account a, int type)
		{
			return state.Listings.Where(l => l.ItemType == type && l.SellerID != a.UserID && l.ItemIDs.Count > 0)
				.OrderBy(l => l.Price).ThenBy(l => l.ID);
		}

		JsonObject ItemDetails(Account a, int type)
		{
			Listing cheapest = ListingsByOthers(a, type).FirstOrDefault();
			var o = new JsonObject {
				["success"] = true,
				["playerScrapCount"] = a.Scrap,
				["scrapLowestBuyPrice"] = new JsonObject { ["price"] = cheapest?.Price ?? 0 },
				["quantityInInventory"] = a.Inventory.Count(i => i.Type == type),
				["convertToScrapValue"] = ScrapValue(type),
				["comradeCashValue"] = ShopPrice(type),
				["playerComradeCash"] = a.ComradeCash,
			};
			// Only usable items carry a use label; without one the client hides the use button.
			// customDescription is left out, so the client shows the catalogue's defaultDescription.
			if (type == ChestType || type == KeyType) {
				o["useLabelString"] = "Unlock a chest with a key to get a special factory item.";
				o["useButtonText"] = "Unlock";
			}
			return o;
		}

		/// <summary>Buys from the cheapest listings of other players, never above the price the client showed.</summary>
		JsonObject BuyWithScrap(Account a, int type, decimal promisedPrice, int quantity)
		{
			var units = new List<Listing>();
			foreach (Listing l in ListingsByOthers(a, type))
				for (int i = 0; i < l.ItemIDs.Count && units.Count < quantity; i++)
					units.Add(l);
			if (units.Count < quantity)
				return Fail("There are not enough of these for sale on the market.");
			if (units.Max(l => l.Price) > promisedPrice)
				return Fail("The market price has changed.  Please look at the item again.");
			decimal total = units.Sum(l => l.Price);
			if (a.Scrap < total)
				return Fail("You do not have enough Scrap.");
			var newIDs = new JsonArray();
			foreach (Listing l in units) {
				int id = l.ItemIDs[0];
				l.ItemIDs.RemoveAt(0);
				a.Inventory.Add(new Item { ID = id, Type = type });
				Account seller = state.Accounts.FirstOrDefault(s => s.UserID == l.SellerID);
				if (seller != null)
					seller.Scrap += l.Price;
				newIDs.Add(id);
			}
			a.Scrap -= total;
			state.Listings.RemoveAll(l => l.ItemIDs.Count == 0);
			return new JsonObject { ["success"] = true, ["newItemIDs"] = newIDs };
		}

		List<Item> TakeFromInventory(Account a, int type, int quantity)
		{
			List<Item> items = a.Inventory.Where(i => i.Type == type).OrderBy(i => i.ID).Take(quantity).ToList();
			if (items.Count < quantity)
				return null;
			foreach (Item i in items)
				a.Inventory.Remove(i);
			return items;
		}

		static JsonArray Ids(IEnumerable<Item> items)
		{
			return new JsonArray(items.Select(i => (JsonNode)i.ID).ToArray());
		}

		JsonObject ConvertToScrap(Account a, int type, int quantity)
		{
			if (ScrapValue(type) <= 0)
				return Fail("This item cannot be converted to Scrap.");
			List<Item> removed = TakeFromInventory(a, type, quantity);
			if (removed == null)
				return Fail("You do not have enough of these in your inventory.");
			a.Scrap += ScrapValue(type) * quantity;
			return new JsonObject { ["success"] = true, ["removedFromInventory"] = Ids(removed) };
		}

		JsonObject BuyWithComradeCash(Account a, int type, int quantity)
		{
			int price = ShopPrice(type);
			if (price <= 0)
				return Fail("This item is not sold by the Politburo.");
			if (a.ComradeCash < price * quantity)
				return Fail("You do not have enough ComradeCash.");
			a.ComradeCash -= price * quantity;
			var newIDs = new JsonArray();
			for (int i = 0; i < quantity; i++)
				newIDs.Add(NewItem(a, type));
			return new JsonObject { ["success"] = true, ["newItemIDs"] = newIDs };
		}

		/// <summary>A chest and a key (using either) open into a random factory item.</summary>
		JsonObject Use(Account a, int type)
		{
			if (type != ChestType && type != KeyType)
				return Fail("This item cannot be used.");
			if (!a.Inventory.Any(i => i.Type == ChestType) || !a.Inventory.Any(i => i.Type == KeyType))
				return Fail("You need both a chest and a key to unlock a chest.");
			int? reward = RandomType(c => c == "FACTORY_ITEM");
			if (reward == null)
				return Fail("There is nothing to find in chests.");
			int key = TakeFromInventory(a, KeyType, 1)[0].ID;
			int chest = TakeFromInventory(a, ChestType, 1)[0].ID;
			int id = NewItem(a, reward.Value);
			return new JsonObject { ["success"] = true, ["useType"] = "unlockChest", ["itemType"] = reward.Value, ["itemID"] = id,
				["deletedKey"] = key, ["deletedChest"] = chest };
		}

		JsonObject MySaleListings(Account a, int type)
		{
			var listings = new JsonArray();
			foreach (var g in state.Listings.Where(l => l.SellerID == a.UserID && l.ItemType == type && l.ItemIDs.Count > 0)
			         .GroupBy(l => l.Price).OrderBy(g => g.Key))
				listings.Add(new JsonObject { ["itemType"] = type, ["salePriceScrap"] = g.Key, ["quantity"] = g.Sum(l => l.ItemIDs.Count) });
			return new JsonObject { ["success"] = true, ["quantityInInventory"] = a.Inventory.Count(i => i.Type == type), ["listings"] = listings };
		}

		JsonObject ListForSale(Account a, int type, int quantity, decimal price)
		{
			if (quantity <= 0 || price <= 0)
				return Fail("Please give a quantity and a price above zero.");
			List<Item> removed = TakeFromInventory(a, type, quantity);
			if (removed == null)
				return Fail("You do not have enough of these in your inventory.");
			state.Listings.Add(new Listing { ID = state.NextListingID++, SellerID = a.UserID, ItemType = type, Price = price,
				ItemIDs = removed.Select(i => i.ID).ToList() });
			return new JsonObject { ["success"] = true, ["removedFromInventory"] = Ids(removed) };
		}

		/// <summary>Takes the player's own listed items of that type and price off the market, back into the inventory.</summary>
		JsonObject Unlist(Account a, int type, int quantity, decimal price)
		{
			List<Listing> mine = state.Listings.Where(l => l.SellerID == a.UserID && l.ItemType == type && l.Price == price).ToList();
			if (quantity <= 0 || mine.Sum(l => l.ItemIDs.Count) < quantity)
				return Fail("You do not have that many of these listed at that price.");
			foreach (Listing l in mine)
				while (quantity > 0 && l.ItemIDs.Count > 0) {
					a.Inventory.Add(new Item { ID = l.ItemIDs[0], Type = type });
					l.ItemIDs.RemoveAt(0);
					quantity--;
				}
			state.Listings.RemoveAll(l => l.ItemIDs.Count == 0);
			return Ok();
		}

		/// <summary>category is a ShopPanel.ShopCategory name (or its number); FEATURED shows everything on sale.</summary>
		JsonObject ListShop(string category, int offset, int maximum)
		{
			if (int.TryParse(category, out int n) && n >= 0 && n < ShopCategories.Length)
				category = ShopCategories[n];
			if (Array.IndexOf(ShopCategories, category) < 0)
				return Fail("Unknown shop category: " + category);
			int[] types = catalogue.Keys.Where(t => ShopPrice(t) > 0 && (category == "FEATURED" || Category(t) == category)).ToArray();
			int count = Math.Max(0, maximum);
			var shop = new JsonArray(types.Skip(offset).Take(count)
				.Select(t => (JsonNode)new JsonObject { ["typeID"] = t, ["comradeCashAmt"] = ShopPrice(t) }).ToArray());
			return new JsonObject { ["success"] = true, ["shop"] = shop, ["more"] = count > 0 && offset + count < types.Length };
		}

		bool DropDue(Account a)
		{
			return (DateTime.UtcNow - a.DropTimerStartUtc).TotalSeconds >= options.DropIntervalSeconds;
		}

		JsonObject ItemDrop(Account a)
		{
			if (!DropDue(a))
				return Fail("No item drop is available yet.  Keep playing!");
			int? type = RandomType(c => c != "UNKNOWN");
			if (type == null)
				return Fail("There are no items to drop.");
			a.DropTimerStartUtc = DateTime.UtcNow;
			return new JsonObject { ["success"] = true, ["itemType"] = type.Value, ["itemID"] = NewItem(a, type.Value) };
		}

		/// <summary>Mod files (*.json) in the mods folder whose JSON has an integer id and an image.</summary>
		IEnumerable<(int id, JsonObject json)> Mods()
		{
			if (options.ModsFolder == null || !Directory.Exists(options.ModsFolder))
				yield break;
			foreach (string file in Directory.GetFiles(options.ModsFolder, "*.json").OrderBy(p => p, StringComparer.Ordinal)) {
				JsonObject json;
				int id;
				try {
					json = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
					JsonNode idNode = json?["id"];
					if (idNode == null || json["image"] == null ||
					    !int.TryParse(idNode.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
						continue;
				} catch (JsonException) {
					continue;
				}
				yield return (id, json);
			}
		}

		/// <summary>The client stores this reply as the mod file, so it is the file's JSON plus success.</summary>
		JsonObject BlueprintDownload(int id)
		{
			foreach (var m in Mods())
				if (m.id == id) {
					m.json["success"] = true;
					return m.json;
				}
			return Fail("No such blueprint: " + id);
		}
	}
}
