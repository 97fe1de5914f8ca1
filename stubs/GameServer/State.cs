// Stand-in for the game's web server (clientConfig.txt and api.php), which can't be had: the persisted
// model of accounts, cloud saves, inventories and market listings, kept as one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameServer
{
	public class ServerState
	{
		public int NextUserID { get; set; } = 1;
		public int NextItemID { get; set; } = 1;
		public int NextListingID { get; set; } = 1;
		public List<Account> Accounts { get; set; } = new List<Account>();
		public List<Listing> Listings { get; set; } = new List<Listing>();

		static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };

		public string ToJson()
		{
			return JsonSerializer.Serialize(this, Options);
		}

		/// <summary>An absent or empty file gives a fresh state.</summary>
		public static ServerState Load(string path)
		{
			if (path == null || !File.Exists(path) || new FileInfo(path).Length == 0)
				return new ServerState();
			return JsonSerializer.Deserialize<ServerState>(File.ReadAllText(path), Options) ?? new ServerState();
		}

		public static void Write(string path, string json)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(dir);
			File.WriteAllText(path, json);
		}
	}

	public class Account
	{
		public int UserID { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string Email { get; set; }
		public bool Newsletter { get; set; }
		public DateTime RegisteredUtc { get; set; }
		public int ShardID { get; set; }
		public string Token { get; set; }

		public string SaveData { get; set; }
		public string SaveChecksum { get; set; }
		public int NumTimesSaved { get; set; }

		public decimal Scrap { get; set; }
		public int ComradeCash { get; set; }
		public List<Item> Inventory { get; set; } = new List<Item>();
		/// <summary>Login or the last drop; a drop is due once the drop interval has passed since.</summary>
		public DateTime DropTimerStartUtc { get; set; }

		/// <summary>addStat, addStatPoint, steamSync and googlePlaySync, as received.</summary>
		public List<Record> Records { get; set; } = new List<Record>();
	}

	public class Item
	{
		public int ID { get; set; }
		public int Type { get; set; }
	}

	/// <summary>Items put up for sale leave the seller's inventory and wait here.</summary>
	public class Listing
	{
		public int ID { get; set; }
		public int SellerID { get; set; }
		public int ItemType { get; set; }
		public decimal Price { get; set; }
		public List<int> ItemIDs { get; set; } = new List<int>();
	}

	public class Record
	{
		public DateTime TimeUtc { get; set; }
		public string Action { get; set; }
		public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
	}
}
