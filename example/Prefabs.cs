// The game's prefabs, which the engine would load from assets that are not in the repo: every path
// Resources.Load is given for a GameObject, every prefab that shopData and items name, and the
// prefabs the scene hands to scripts. Each carries the components, colliders and children its
// scripts read. One grid cell is 0.32 units (Snap.GRID_SIZE); art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class Prefabs
	{
		const float Cell = Snap.GRID_SIZE;

		public static GameObject ShopItem { get; private set; }
		public static GameObject SaleListEntry { get; private set; }
		public static GameObject PackOffer { get; private set; }

		/// <summary>Prefab paths the code loads by literal name; the data names the rest.</summary>
		static readonly string[] Literal = { "resource", "Entities/box", "Entities/data", "Entities/one input machine", "Entities/wall", "Entities/blackHole" };

		public static void RegisterAll()
		{
			var paths = new SortedSet<string>(Literal, StringComparer.OrdinalIgnoreCase);
			foreach (string asset in new[] { "shopData", "items" }) {
				var text = Resources.Load<TextAsset>(asset);
				if (text != null)
					using (var doc = JsonDocument.Parse(text.text))
						CollectPrefabs(doc.RootElement, paths);
			}
			foreach (string path in paths)
				Resources.RegisterPrefab(path, Entity(path));

			Resources.RegisterPrefab("Buy List Entry", ListEntry("Buy List Entry", typeof(global::ShopItem)));
			Resources.RegisterPrefab("UI/Inventory List Entry", ListEntry("Inventory List Entry", typeof(InventoryItemButton)));
			Resources.RegisterPrefab("UI/World Tip", WorldTip());
			Resources.RegisterPrefab("ui/expandButton", ExpandButton());
			// Handed to scripts by the scene, not loaded by path; registered so they are assets, not scene objects.
			Resources.RegisterPrefab("UI/Shop Item", ShopItem = ListEntry("Shop Item", typeof(ShopItemButton)));
			Resources.RegisterPrefab("UI/Sale List Entry", SaleListEntry = SaleEntry());
			Resources.RegisterPrefab("UI/Pack Offer", PackOffer = Offer());
		}

		static void CollectPrefabs(JsonElement e, ISet<string> paths)
		{
			if (e.ValueKind == JsonValueKind.Object) {
				foreach (var p in e.EnumerateObject()) {
					if (p.Name == "prefab" && p.Value.ValueKind == JsonValueKind.String && p.Value.GetString().Length > 0)
						paths.Add(p.Value.GetString());
					else
						CollectPrefabs(p.Value, paths);
				}
			} else if (e.ValueKind == JsonValueKind.Array) {
				foreach (var v in e.EnumerateArray())
					CollectPrefabs(v, paths);
			}
		}

		/// <summary>A placeable object; which script it carries follows from its name.</summary>
		static GameObject Entity(string path)
		{
			string name = Path.GetFileName(path);
			string key = path.ToLowerInvariant().Replace(" ", "");
			var go = new GameObject(name);
			var sprite = go.AddComponent<SpriteRenderer>();
			sprite.sprite = new Sprite { name = name };
			sprite.sortingOrder = 5;

			if (key == "resource") {
				Body(go, 0.1f);
				go.AddComponent<Resource>();
				sprite.sortingOrder = 10;
			} else if (key == "entities/data") {
				Body(go, 0.1f);
				go.AddComponent<DataEntity>();
				sprite.sortingOrder = 10;
			} else if (key == "entities/box") {
				Box(go, false);
				go.AddComponent<BoxContainer>();
			} else if (key.Contains("autosell")) {
				Box(go, false);
				go.AddComponent<BoxContainerAutosell>();
			} else if (key.Contains("twoinput")) {
				// Inputs west and south, product out east, rejects north (the output forces point east and north).
				Box(go, false);
				var m = go.AddComponent<MachineTwoInput>();
				m.inputCollider1 = Circle(Child(go, "Input 1"), -Cell, 0, 0.16f);
				m.inputCollider2 = Circle(Child(go, "Input 2"), 0, -Cell, 0.16f);
				m.outputCollider = Circle(Child(go, "Output"), Cell, 0, 0.08f);
				m.errorOutCollider = Circle(Child(go, "Reject"), 0, Cell, 0.08f);
				Machine(go);
			} else if (key.Contains("machine")) {
				// Input west, product out east, rejects north.
				Box(go, false);
				var m = go.AddComponent<Machine>();
				m.inputCollider = Circle(Child(go, "Input"), -Cell, 0, 0.16f);
				m.outputCollider = Circle(Child(go, "Output"), Cell, 0, 0.08f);
				m.errorOutCollider = Circle(Child(go, "Reject"), 0, Cell, 0.08f);
				Machine(go);
			} else if (key.Contains("blackhole")) {
				// Not snapped to the grid; resources inside the event horizon are destroyed.
				go.AddComponent<blackHole>().eventHorizon = Circle(go, 0, 0, 0.1f);
				sprite.sortingOrder = 1;
			} else {
				// Floor-level machines that items pass over: their collider is a trigger.
				sprite.sortingOrder = 1;
				if (key.Contains("conveyor")) {
					Box(go, true);
					go.AddComponent<Animator>();
					go.AddComponent<Conveyor>();
				} else if (key.Contains("unloader")) {
					Box(go, true);
					go.AddComponent<Animator>();
					go.AddComponent<BoxUnloader>();
				} else if (key.Contains("loader")) {
					Box(go, true);
					go.AddComponent<Animator>();
					go.AddComponent<BoxLoader>();
				} else if (key.Contains("pusher")) {
					Box(go, true);
					go.AddComponent<Animator>();
					go.AddComponent<Pusher>().isAlternatePusher = key.Contains("alternat");
					go.AddComponent<PusherArm>();
				} else if (key.Contains("scanner")) {
					Box(go, true);
					go.AddComponent<DataScanner>();
				} else if (key.Contains("printer")) {
					Box(go, true);
					go.AddComponent<DataPrinter>();
				} else {
					// Walls, barriers and anything else: a solid block.
					Box(go, false);
					sprite.sortingOrder = 5;
				}
			}
			return go;
		}

		static void Body(GameObject go, float radius)
		{
			var body = go.AddComponent<Rigidbody2D>();
			body.drag = 5f;
			go.AddComponent<CircleCollider2D>().radius = radius;
		}

		static void Box(GameObject go, bool trigger)
		{
			var box = go.AddComponent<BoxCollider2D>();
			box.size = new Vector2(Cell, Cell);
			box.isTrigger = trigger;
		}

		/// <summary>A trigger circle; a machine's inputs and outlets each sit on a child of their own.</summary>
		static CircleCollider2D Circle(GameObject go, float x, float y, float radius)
		{
			var circle = go.AddComponent<CircleCollider2D>();
			circle.offset = new Vector2(x, y);
			circle.radius = radius;
			circle.isTrigger = true;
			return circle;
		}

		static void Machine(GameObject go)
		{
			go.AddComponent<Animator>();
			go.AddComponent<AudioSource>();
		}

		/// <summary>A list button: script and Button on the root (the click runs the script), a label, a preview image.</summary>
		static GameObject ListEntry(string name, Type script)
		{
			var go = new GameObject(name);
			go.AddComponent<Image>();
			var button = go.AddComponent<Button>();
			var c = go.AddComponent(script);
			if (c is ShopItemButton shop)
				button.onClick.AddListener(shop.HandleButtonClick);
			else if (c is InventoryItemButton inv)
				button.onClick.AddListener(inv.activatePlacementMode);
			else
				button.onClick.AddListener(((global::ShopItem)c).activatePlacementMode);
			Child(go, "Text").AddComponent<Text>();
			Child(go, "Preview").AddComponent<Image>();
			return go;
		}

		static GameObject WorldTip()
		{
			var go = new GameObject("World Tip");
			go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			Child(go, "Text").AddComponent<Text>();
			return go;
		}

		/// <summary>A world-space button over an unowned floor cell; FloorGenerator adds the cost text.</summary>
		static GameObject ExpandButton()
		{
			var go = new GameObject("expandButton");
			var expand = go.AddComponent<FactoryExpandButton>();
			var canvas = Child(go, "Canvas");
			canvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			var button = Child(canvas, "Expand Factory");
			button.AddComponent<Image>();
			button.AddComponent<Button>().onClick.AddListener(expand.ClickExpand);
			Child(button, "Text").AddComponent<Text>();
			return go;
		}

		static GameObject SaleEntry()
		{
			var go = new GameObject("Sale List Entry");
			var entry = go.AddComponent<MarketListingEntry>();
			Child(go, "Text").AddComponent<Text>();
			var delist = Child(go, "Delist");
			delist.AddComponent<Image>();
			delist.AddComponent<Button>().onClick.AddListener(entry.Delist);
			Child(delist, "Text").AddComponent<Text>().text = "Delist";
			return go;
		}

		/// <summary>ComradeCashPackList names each copy by its offer ID and fills these two children.</summary>
		static GameObject Offer()
		{
			var go = new GameObject("Pack Offer");
			go.AddComponent<Image>();
			Child(go, "DisplayText").AddComponent<Text>();
			var purchase = Child(go, "Purchase Button");
			purchase.AddComponent<Image>();
			var button = purchase.AddComponent<Button>();
			button.onClick.AddListener(purchase.AddComponent<ComradeCashPackClick>().PackClicked);
			Child(purchase, "Text").AddComponent<Text>();
			return go;
		}

		static GameObject Child(GameObject parent, string name)
		{
			return Scene.Make(name, parent.transform);
		}
	}

	/// <summary>
	/// The pusher animation's arm: on each "triggerPush" the Pusher sets, it pushes the resources in
	/// the pusher's box along its facing, so that they leave it.
	/// </summary>
	public class PusherArm : MonoBehaviour
	{
		const float Push = 100f;

		void Update()
		{
			var animator = GetComponent<Animator>();
			while (animator.Triggers.Remove("triggerPush")) {
				Bounds box = GetComponent<Collider2D>().bounds;
				foreach (var collider in Physics2D.OverlapAreaAll(box.min, box.max)) {
					var resource = collider.GetComponentInParent<Resource>();
					if (resource)
						resource.GetComponent<Rigidbody2D>().AddForce(transform.up * Push);
				}
			}
		}
	}
}
