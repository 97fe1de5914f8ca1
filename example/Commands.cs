// The player's part: one typed command a line stands for the mouse, keyboard and screen. Between
// commands nothing runs; `wait` runs frames, and the input commands run the frame(s) they take.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
	/// <summary>
	/// Each instance reuses one StringBuilder for every Run call, so it runs one command at a time.
	/// Quit only ever goes from false to true.
	/// </summary>
	public class Commands
	{
		/// <summary>
		/// The help command prints this text as it stands. Each entry has a matching case in
		/// Execute.
		/// </summary>
		public const string Help =
			"wait SECONDS            run frames for that much game time\n" +
			"click BUTTON[#N]        click a button by name (or label); #N picks the Nth of that name\n" +
			"type FIELD TEXT         set an input field's text (or a slider's value)\n" +
			"toggle NAME on|off      set a toggle\n" +
			"key KEY                 press and release a key (2 frames), e.g. key Escape, key F10, key K\n" +
			"hold AXIS VALUE SECONDS hold an input axis (Pan Up, Zoom In, Rotate, Sell, Buy...) or a key\n" +
			"mouse X Y               move the pointer to a world position (1 frame)\n" +
			"down N / up N           press / release mouse button N (0 left, 1 right; 1 frame)\n" +
			"scroll DELTA            turn the mouse wheel (1 frame)\n" +
			"send OBJECT METHOD [ARG] send a message to an object, as a web page's script does\n" +
			"show                    the screen: panels and their texts, popup, cash, goal, online state\n" +
			"objects                 everything placed on the floor, and loose resources\n" +
			"quit                    end the run";

		/// <summary>
		/// These are the names hold treats as axes, matched ignoring case. Any other name falls
		/// back to a key in Hold.
		/// </summary>
		static readonly string[] Axes = { "Pan Up", "Pan Down", "Pan Left", "Pan Right", "Zoom In", "Zoom Out", "Rotate", "Sell", "Buy" };
		/// <summary>
		/// All numbers are parsed and formatted with the invariant culture, so "0.5" is read as a
		/// half whatever the machine's locale.
		/// </summary>
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>
		/// Holds what Say writes for the current command. Run clears it at its start, so the
		/// returned text covers only that command.
		/// </summary>
		readonly StringBuilder output = new StringBuilder();

		/// <summary>Where Run prints; null prints nowhere (Run still returns the text).</summary>
		public TextWriter Out { get; set; } = Console.Out;
		public bool Quit { get; private set; }

		/// <summary>Executes one command line; prints and returns what it did, or why not.</summary>
		public string Run(string line)
		{
			output.Clear();
			// An exception from a command, including the FormatException the parsers throw for bad
			// arguments, becomes one "error:" line and does not end the run. Anything said before
			// the throw is kept.
			try {
				Execute(line.Trim());
			} catch (Exception e) {
				Say("error: " + e.GetType().Name + ": " + e.Message);
			}
			// This is checked after every command, so a quit the game requested during the frames
			// a command ran is reported. The !Quit test reports it only once.
			if (Application.QuitRequested && !Quit) {
				Quit = true;
				Say("the game quit");
			}
			string text = output.ToString();
			Out?.Write(text);
			return text;
		}

		void Say(string text) { output.Append(text).Append('\n'); }

		void Execute(string line)
		{
			// Blank lines and lines starting with # act as script comments and produce no output.
			if (line.Length == 0 || line.StartsWith("#"))
				return;
			// The verb is the first word. The arguments are trimmed only at their ends, so "type
			// Name hello  world" passes "Name hello  world" on with its inner spacing kept.
			var (verb, args) = First(line);
			// Verbs match ignoring case, while the arguments keep their case.
			switch (verb.ToLowerInvariant()) {
			case "help": Say(Help); break;
			case "wait": Wait(Number(args)); break;
			case "click": Click(Unquote(args)); break;
			case "type": Type(args); break;
			case "toggle": ToggleCommand(args); break;
			case "key": Key(Unquote(args)); break;
			case "hold": Hold(args); break;
			case "mouse": Mouse(args); break;
			case "down": MouseButton(args, true); break;
			case "up": MouseButton(args, false); break;
			case "scroll": Scroll(Number(args)); break;
			case "send": Send(args); break;
			case "show": Show(); break;
			case "objects": Objects(); break;
			case "quit": Quit = true; Say("bye"); break;
			default: Say("unknown command \"" + verb + "\" (try help)"); break;
			}
		}

		// ---- commands ----

		void Wait(float seconds)
		{
			Engine.Run(seconds);
			// Time.time and the frame count are read after the run, so they show where the game
			// stands now.
			Say(string.Format(Inv, "waited {0} s (game time {1:0.00} s, frame {2})", seconds, Time.time, Engine.FrameCount));
		}

		void Click(string spec)
		{
			var button = Find<Button>(spec, "button", out string why);
			if (button == null) {
				Say("click " + spec + ": " + why);
				return;
			}
			// The nearest Canvas above the button is checked before the button itself. A disabled
			// canvas blocks the click even when the button is interactable.
			var canvas = button.GetComponentInParent<Canvas>();
			if (canvas != null && !canvas.enabled)
				Say("click " + spec + ": the UI is hidden (F10)");
			else if (!button.enabled || !button.interactable)
				Say("click " + spec + ": the button is disabled");
			else {
				// The listeners are invoked directly and no frame runs. Effects that need a frame
				// appear only after a later wait or input command.
				button.onClick.Invoke();
				Say("clicked " + Describe(button.gameObject) + why);
			}
		}

		void Type(string args)
		{
			// The field name is the first word (quote it if it has spaces). The text is everything
			// after it, so the text can contain spaces without quotes.
			var (spec, text) = First(args);
			spec = Unquote(spec);
			var field = Find<InputField>(spec, "input field", out string why);
			if (field != null) {
				// Typing into a field selects it first, as clicking into it does.
				UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(field.gameObject);
				field.text = text;
				Say("typed \"" + text + "\" into " + spec + why);
				return;
			}
			// The search falls back to a slider only when no input field was found.
			var slider = Find<Slider>(spec, "slider", out string sliderWhy);
			if (slider == null) {
				// If the slider search simply found nothing, its reason starts with "no ", and the
				// input field's reason is shown instead. That reason may say the field exists but
				// is hidden.
				Say("type " + spec + ": " + (sliderWhy.StartsWith("no ") ? why : sliderWhy));
				return;
			}
			// Values are clamped, so "type Volume 15" on a 0..10 slider sets 10. Text that is not
			// a number throws, and Run reports it.
			slider.value = Math.Clamp(Number(text), slider.minValue, slider.maxValue);
			// If Scene.SliderChanged holds an action for this slider, it runs after the clamped
			// value is in place.
			if (Scene.SliderChanged.TryGetValue(slider, out var changed))
				changed();
			Say(string.Format(Inv, "set {0} to {1}", spec, slider.value));
		}

		void ToggleCommand(string args)
		{
			var words = Words(args);
			// The last word is the state and the words before it form the name, so "toggle Sound
			// Effects on" looks for "Sound Effects". With no words at all, state is "" and the
			// usage line is printed.
			string state = words.Count > 0 ? words[words.Count - 1].ToLowerInvariant() : "";
			string spec = string.Join(" ", words.Take(words.Count - 1));
			if (state != "on" && state != "off") {
				Say("usage: toggle NAME on|off");
				return;
			}
			var toggle = Find<Toggle>(spec, "toggle", out string why);
			if (toggle == null) {
				Say("toggle " + spec + ": " + why);
				return;
			}
			toggle.isOn = state == "on";
			Say("toggled " + spec + " " + state + why);
		}

		void Key(string name)
		{
			// An unknown key name throws a FormatException here, before any input is set.
			KeyCode key = ParseKey(name);
			Input.PressKey(key);
			// The character the key types goes into inputString, or "" for keys that type nothing,
			// so scripts reading typed text also see the press.
			Input.inputString = Typed(key);
			// Two frames run, matching the "2 frames" the help gives for key.
			Engine.Step();
			Engine.Step();
			Say("pressed " + key);
		}

		void Hold(string args)
		{
			var words = Words(args);
			if (words.Count < 3)
				throw new FormatException("usage: hold AXIS VALUE SECONDS");
			// The last two words are the value and the seconds, and the rest is the name. For
			// example, "hold Pan Up 1 2" holds "Pan Up" at 1 for 2 s. The value is parsed even
			// when a key is held, but it is not used in that case.
			float value = Number(words[words.Count - 2]), seconds = Number(words[words.Count - 1]);
			string name = string.Join(" ", words.Take(words.Count - 2));
			// The spelling from Axes is the one that gets set, so "pan up" sets "Pan Up".
			string axis = Axes.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
			if (axis != null) {
				Input.SetAxis(axis, value);
				Engine.Run(seconds);
				Input.SetAxis(axis, 0);
				Engine.Step();	// a frame with the axis released
				Say(string.Format(Inv, "held {0} at {1} for {2} s", axis, value, seconds));
				return;
			}
			// When the name is not an axis, it is tried as a key. The extra argument makes the
			// error read "unknown axis or key".
			KeyCode key = ParseKey(name, "axis or key");
			Input.SetKey(key, true);
			Engine.Run(seconds);
			Input.SetKey(key, false);
			Engine.Step();
			Say(string.Format(Inv, "held {0} for {1} s", key, seconds));
		}

		void Mouse(string args)
		{
			var words = Words(args);
			if (words.Count != 2)
				throw new FormatException("usage: mouse X Y (a world position)");
			// The coordinates are world units with z set to 0. They are converted through the main
			// camera each time, so the same command gives another screen point after the camera
			// pans or zooms.
			var world = new Vector3(Number(words[0]), Number(words[1]), 0);
			if (Camera.main == null) {
				Say("mouse: no camera is active");
				return;
			}
			Vector3 screen = Camera.main.WorldToScreenPoint(world);
			// Only screen x and y are kept; the depth from WorldToScreenPoint is dropped.
			Input.mousePosition = new Vector3(screen.x, screen.y, 0);
			Engine.Step();
			// A point outside 0..width or 0..height is still set, and is only flagged as off
			// screen. The "under it" list is taken at the world point.
			bool off = screen.x < 0 || screen.y < 0 || screen.x > Screen.width || screen.y > Screen.height;
			Say(string.Format(Inv, "pointer at ({0:0.###}, {1:0.###}), screen ({2:0}, {3:0}){4}; under it: {5}",
				world.x, world.y, screen.x, screen.y, off ? " off screen" : "", Under(world)));
		}

		void MouseButton(string args, bool down)
		{
			// An empty argument means button 0, so "down" alone presses the left button. A
			// non-integer argument makes int.Parse throw.
			int button = args.Length == 0 ? 0 : int.Parse(args, Inv);
			if (button < 0 || button > 2)
				throw new FormatException("mouse buttons are 0, 1 and 2");
			Input.SetMouseButton(button, down);
			Engine.Step();
			Say("mouse button " + button + (down ? " down" : " up"));
		}

		void Scroll(float delta)
		{
			// The delta is vertical only; x is always 0.
			Input.mouseScrollDelta = new Vector2(0, delta);
			Engine.Step();
			Say(string.Format(Inv, "scrolled {0}", delta));
		}

		void Send(string args)
		{
			var (objectName, rest) = First(args);
			// The object name may be quoted when it has spaces. The method is the next word, and
			// ARG is all the remaining text.
			objectName = Unquote(objectName);
			var (method, arg) = First(rest);
			if (method.Length == 0)
				throw new FormatException("usage: send OBJECT METHOD [ARG]");
			var go = GameObject.Find(objectName);
			// On a miss, the full scene list is searched by name so the reply can say whether the
			// object exists but is inactive.
			if (go == null) {
				var any = Engine.SceneObjects.FirstOrDefault(o => o.name == objectName);
				Say("send " + objectName + ": " + (any == null ? "no object of that name" : "inactive (" + HiddenBy(any) + " is hidden)"));
				return;
			}
			// Among all MonoBehaviours on the object, public or not, the first method with this
			// name and at most one parameter decides how ARG is converted.
			var target = go.GetComponents<MonoBehaviour>().SelectMany(mb => mb.GetType()
					.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				.FirstOrDefault(mi => mi.Name == method && mi.GetParameters().Length <= 1);
			if (target == null) {
				Say("send " + objectName + ": no script on it has " + method);
				return;
			}
			object value = null;
			var parameters = target.GetParameters();
			if (parameters.Length == 1) {
				Type t = parameters[0].ParameterType;
				// Without an ARG, the parameter gets its type's default: 0 for an int, null for a
				// string. Otherwise ARG is converted with the invariant culture, so "2.5" becomes
				// 2.5 for a float, while "abc" for an int throws and Run reports it.
				value = arg.Length == 0 ? (t.IsValueType ? Activator.CreateInstance(t) : null) : Convert.ChangeType(arg, t, Inv);
			}
			go.SendMessage(method, value);
			Say("sent " + method + (arg.Length > 0 ? "(\"" + arg + "\")" : "") + " to " + objectName);
		}

		void Show()
		{
			// The progression instance is null-checked, but gm is not.
			var gm = GameManager.getInstance();
			var progression = Progression.getInstance();
			Say(string.Format(Inv, "frame {0}, game time {1:0.00} s | {2} | cash {3:n0} b | National Spirit {4:n0} | goal: {5}",
				Engine.FrameCount, Time.time, gm.getOffline() ? "offline" : "online" + (gm.webAPI != null ? " (" + gm.webAPI + ")" : ""),
				(ulong)gm.cash, (ulong)NationalSpirit.GetInstance().nationalSpirit, progression != null ? progression.goal : ""));
			var cam = Camera.main;
			if (cam != null)
				Say(string.Format(Inv, "camera ({0:0.00}, {1:0.00}) size {2:0.00}{3} | cursor: {4}", cam.transform.position.x,
					cam.transform.position.y, cam.orthographicSize, Time.timeScale != 1 ? " | speed " + Time.timeScale + "x" : "", CursorState()));
			else
				Say("no camera is active");
			// Without a canvas, the report ends after the camera line.
			if (Scene.Canvas == null)
				return;
			if (!Scene.Canvas.GetComponent<Canvas>().enabled)
				Say("the UI is hidden (F10)");
			// The popup is reported first and on its own line. The panel loop below skips it.
			var popup = Scene.Canvas.transform.Find("PopupPanel");
			if (popup != null && popup.gameObject.activeInHierarchy)
				Say("popup: " + Indent(Plain(popup.GetComponentInChildren<Text>().text)) + "  [Popup OK]");
			// Buttons sharing a name are listed as NAME#N, the way click picks them.
			var counts = new Dictionary<GameObject, string>();
			// Active buttons are grouped by name in scene-list order, and only shared names are
			// numbered. For example, two "Buy" buttons become Buy#1 and Buy#2. These are the same
			// exact-name matches, in the same order, that Find indexes, so "click Buy#2" picks the
			// one shown as Buy#2.
			foreach (var group in Engine.SceneObjects.Where(o => o.activeInHierarchy && o.GetComponent<Button>() != null).GroupBy(o => o.name))
				if (group.Count() > 1)
					foreach (var (o, i) in group.Select((o, i) => (o, i)))
						counts[o] = o.name + "#" + (i + 1);
			// Only direct children of the canvas count as panels; each one is walked recursively.
			foreach (Transform panel in Scene.Canvas.transform) {
				if (!panel.gameObject.activeInHierarchy || panel.name == "PopupPanel")
					continue;
				var lines = new List<string>();
				var buttons = new List<string>();
				Describe(panel.gameObject, lines, buttons, counts);
				if (buttons.Count > 0)
					lines.Add("buttons: " + string.Join(" ", buttons));
				// Panels with no visible text or widgets are left out.
				if (lines.Count == 0)
					continue;
				Say(panel.name);
				foreach (string l in lines)
					Say("  " + Indent(l));
			}
		}

		void Objects()
		{
			// Objects that are also a Resource are excluded here. They are listed under resources
			// below, so they do not appear twice.
			var items = Object.FindObjectsOfType<ItemData>().Where(i => !i.GetComponent<Resource>()).ToList();
			Say(items.Count == 0 ? "nothing placed" : "placed:");
			foreach (var item in items) {
				string what = Kind(item.gameObject);
				var box = item.GetComponent<BoxContainer>();
				if (box != null)
					what += box.resourceQuantity == 0 ? ", empty" : ", " + box.resourceQuantity + "x " + box.resourceType;
				Say(string.Format(Inv, "  {0} ({1}) at {2} rot {3:0}, sells for {4:n0} b", item.prefabName, what,
					Position(item.transform), item.transform.rotation.eulerAngles.z, CursorPlacement.GetObjectSaleValue(item.gameObject)));
			}
			var resources = Object.FindObjectsOfType<Resource>();
			if (resources.Length > 0)
				Say("resources:");
			foreach (var r in resources)
				Say("  " + r.type + " at " + Position(r.transform) + (r.GetComponent<ItemData>() ? "" : " (not sellable: no ItemData)"));
			var data = Object.FindObjectsOfType<DataEntity>();
			if (data.Length > 0)
				Say("data:");
			foreach (var e in data)
				Say("  " + e.type + " at " + Position(e.transform));
			// World tips are found by their instantiated clone name, and only active ones are
			// listed. Each line names the object the tip hangs on.
			foreach (var tip in Engine.SceneObjects.Where(o => o.name == "World Tip(Clone)" && o.activeInHierarchy))
				Say("tip: \"" + Plain(tip.GetComponentInChildren<Text>().text) + "\" on " + tip.transform.parent.name + " at " + Position(tip.transform.parent));
			var expands = Object.FindObjectsOfType<FactoryExpandButton>();
			// Expand buttons are numbered from 1 in the order FindObjectsOfType returns them,
			// written in the NAME#N form that click accepts.
			for (int i = 0; i < expands.Length; i++)
				Say(string.Format(Inv, "expand: [Expand Factory#{0}] cell ({1},{2}) at {3}, \"{4}\"", i + 1, expands[i].x, expands[i].y,
					Position(expands[i].transform), Indent(Plain(expands[i].GetComponentInChildren<Text>()?.text ?? ""))));
		}

		// ---- finding things ----

		/// <summary>
		/// A scene object carrying T, named spec (exactly, then ignoring case, then by a button's label).
		/// "NAME#N" picks the Nth active one. On success why is "" or a note about other matches.
		/// </summary>
		static T Find<T>(string spec, string kind, out string why) where T : Component
		{
			string name = spec;
			int index = 1;
			// A trailing #digits splits off the index, so "Buy#2" gives name "Buy" and index 2.
			// "Buy#x" does not match and is searched for as written.
			var m = Regex.Match(spec, @"^(.*)#(\d+)$");
			if (m.Success) {
				name = m.Groups[1].Value;
				index = int.Parse(m.Groups[2].Value, Inv);
			}
			// This includes inactive objects, so a match that exists but is hidden can be reported
			// as inactive rather than missing.
			var all = Engine.SceneObjects.Where(o => o.GetComponent<T>() != null).ToList();
			var named = all.Where(o => o.name == name).ToList();
			// Each pass runs only if the previous one found nothing: exact name, then name
			// ignoring case, then visible label ignoring case. An exact-name match therefore
			// shadows any label match.
			if (named.Count == 0)
				named = all.Where(o => string.Equals(o.name, name, StringComparison.OrdinalIgnoreCase)).ToList();
			if (named.Count == 0)
				named = all.Where(o => string.Equals(Plain(LabelOf(o)), name, StringComparison.OrdinalIgnoreCase)).ToList();
			if (named.Count == 0) {
				why = "no " + kind + " named \"" + name + "\"";
				return null;
			}
			var active = named.Where(o => o.activeInHierarchy).ToList();
			if (active.Count == 0) {
				// Only the first match's hidden ancestor is named.
				why = "inactive (" + HiddenBy(named[0]) + " is hidden)";
				return null;
			}
			// The index counts active matches only, so #0 or a number past the count fails here.
			if (index < 1 || index > active.Count) {
				why = "there are " + active.Count + " active, not #" + index;
				return null;
			}
			// The note is added only when several are active and no #N was given; the first active
			// match is used.
			why = active.Count > 1 && !m.Success ? " (1 of " + active.Count + "; pick one with " + name + "#N)" : "";
			return active[index - 1].GetComponent<T>();
		}

		/// <summary>The outermost object above (or at) go that is switched off.</summary>
		static string HiddenBy(GameObject go)
		{
			string hidden = go.name;
			// The loop walks up to the root and keeps overwriting, so the topmost inactive object
			// wins. For Canvas (on) > Shop (off) > Panel (off) > Buy, the result is "Shop". If
			// every level is active, the object's own name is returned.
			for (Transform t = go.transform; t != null; t = t.parent)
				if (!t.gameObject.activeSelf)
					hidden = t.name;
			return hidden;
		}

		static string LabelOf(GameObject go)
		{
			// Passing true includes inactive children, so the label is the first Text at or below
			// the object, even when that Text is hidden.
			var text = go.GetComponentInChildren<Text>(true);
			return text != null ? text.text : "";
		}

		static string Describe(GameObject go)
		{
			string label = Plain(LabelOf(go)).Replace("\n", " ");
			// The label is added only when it says something beyond the name.
			return label.Length > 0 && label != go.name ? go.name + " (\"" + label + "\")" : go.name;
		}

		/// <summary>The visible widgets under go, in order: texts, fields, toggles, sliders; buttons apart.</summary>
		static void Describe(GameObject go, List<string> lines, List<string> buttons, Dictionary<GameObject, string> numbered)
		{
			// An inactive object and its whole subtree are skipped.
			if (!go.activeInHierarchy)
				return;
			if (go.GetComponent<Button>() != null) {
				string label = Plain(LabelOf(go)).Replace("\n", " ");
				// A button ends the walk, so its own label Text is not listed again as a line.
				// Buttons with shared names use their numbered form.
				buttons.Add("[" + (numbered.TryGetValue(go, out string n) ? n : go.name) + "]" + (label.Length > 0 && label != go.name ? " \"" + label + "\"" : ""));
				return;
			}
			var field = go.GetComponent<InputField>();
			var toggle = go.GetComponent<Toggle>();
			var slider = go.GetComponent<Slider>();
			var text = go.GetComponent<Text>();
			if (field != null)
				lines.Add(go.name + ": \"" + field.text + "\"");
			else if (toggle != null)
				lines.Add(go.name + ": " + (toggle.isOn ? "on" : "off") + " (" + Plain(LabelOf(go)) + ")");
			else if (slider != null)
				lines.Add(string.Format(Inv, "{0}: {1}", go.name, slider.value));
			else if (text != null && text.enabled && Plain(text.text).Trim().Length > 0)
				lines.Add(Plain(text.text).Trim());
			// Fields, toggles and sliders also stop the walk, so their placeholder or label texts
			// are not repeated. Plain texts and other objects go on into their children.
			if (field != null || toggle != null || slider != null)
				return;
			foreach (Transform child in go.transform)
				Describe(child.gameObject, lines, buttons, numbered);
		}

		static string CursorState()
		{
			var cursor = CursorPlacement.getInstance();
			if (cursor == null)
				return "not started";
			// The checks run in order and the first one that holds wins: sell mode, then moving,
			// then placing, then hovering.
			if (cursor.sellMode)
				return "sell mode";
			if (cursor.currentlyMovingObject)
				return "moving an object";
			// These fields are private and read by reflection. If activelyPlacing is missing, the
			// placing check is skipped; if placementData is missing, the name comes out empty.
			var placing = typeof(CursorPlacement).GetField("activelyPlacing", BindingFlags.Instance | BindingFlags.NonPublic);
			var data = typeof(CursorPlacement).GetField("placementData", BindingFlags.Instance | BindingFlags.NonPublic);
			if (placing != null && (bool)placing.GetValue(cursor))
				return "placing " + (data?.GetValue(cursor) as SimpleJSON.JSONNode)?["name"];
			return cursor.canMoveAnObject ? "over a movable object" : "normal";
		}

		static string Under(Vector2 point)
		{
			// With a zero direction, the cast tests the point itself. A name found on several
			// colliders is listed once.
			var names = Physics2D.RaycastAll(point, Vector2.zero).Select(h => h.collider.gameObject.name).Distinct().ToList();
			return names.Count == 0 ? "nothing" : string.Join(", ", names);
		}

		/// <summary>The game script that makes an object what it is, e.g. Machine or Conveyor.</summary>
		static string Kind(GameObject go)
		{
			// Components whose types live outside GameManager's assembly, such as engine or UI
			// components, do not count, and neither does ItemData. The first remaining one, in
			// component order, is used.
			var script = go.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Assembly == typeof(GameManager).Assembly && !(c is ItemData));
			return script != null ? script.GetType().Name : "plain";
		}

		static string Position(Transform t)
		{
			return string.Format(Inv, "({0:0.00}, {1:0.00})", t.position.x, t.position.y);
		}

		// ---- parsing ----

		/// <summary>Splits off the first word (or "quoted words"); the rest keeps its spacing.</summary>
		static (string first, string rest) First(string s)
		{
			s = s.TrimStart();
			// A leading quoted phrase is returned without its quotes, so "\"Sound Effects\" on"
			// gives ("Sound Effects", "on"). An opening quote with no closing quote falls through
			// to plain splitting, with the quote kept.
			if (s.StartsWith("\"")) {
				int end = s.IndexOf('"', 1);
				if (end > 0)
					return (s.Substring(1, end - 1), s.Substring(end + 1).Trim());
			}
			int space = s.IndexOfAny(new[] { ' ', '\t' });
			// The split is at the first space or tab. The rest is trimmed only at its ends.
			return space < 0 ? (s, "") : (s.Substring(0, space), s.Substring(space + 1).Trim());
		}

		static List<string> Words(string s)
		{
			var words = new List<string>();
			// Each pass takes one word, so a quoted phrase stays one word: a "b c" d gives a, b c,
			// d.
			while ((s = s.Trim()).Length > 0) {
				var (w, rest) = First(s);
				words.Add(w);
				s = rest;
			}
			return words;
		}

		static string Unquote(string s)
		{
			s = s.Trim();
			// Only a matching pair of outer quotes is removed; a lone quote stays.
			return s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;
		}

		static float Number(string s)
		{
			// NumberStyles.Float accepts a sign, a decimal point and an exponent, but no thousands
			// separators: "1e3" is 1000, while "1,000" throws.
			if (!float.TryParse(s.Trim(), NumberStyles.Float, Inv, out float f))
				throw new FormatException("not a number: \"" + s.Trim() + "\"");
			return f;
		}

		static KeyCode ParseKey(string name, string what = "key")
		{
			name = name.Trim();
			// A single digit maps to the top-row Alpha keys, so "5" gives Alpha5. Other numeric
			// strings are refused below rather than taken as raw enum values.
			if (name.Length == 1 && char.IsDigit(name[0]))
				return KeyCode.Alpha0 + (name[0] - '0');
			// Names match ignoring case, so "escape" gives Escape.
			if (!int.TryParse(name, out _) && Enum.TryParse(name, true, out KeyCode key))
				return key;
			throw new FormatException("unknown " + what + " \"" + name + "\"");
		}

		/// <summary>The character a key types, as Input.inputString reports it.</summary>
		static string Typed(KeyCode key)
		{
			// Letters come out lowercase, as typed without shift: K gives "k". Space gives " ",
			// and any other non-letter, non-digit key gives "".
			if (key >= KeyCode.A && key <= KeyCode.Z)
				return ((char)('a' + (key - KeyCode.A))).ToString();
			if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
				return ((char)('0' + (key - KeyCode.Alpha0))).ToString();
			return key == KeyCode.Space ? " " : "";
		}

		/// <summary>Text without rich-text tags such as &lt;size=14&gt; or &lt;color=#fff&gt;.</summary>
		static string Plain(string text)
		{
			// Only b, i, size and color tags are removed, with or without an =value. A null text
			// gives "".
			return Regex.Replace(text ?? "", @"</?(b|i|size|color)(=[^>]*)?>", "");
		}

		static string Indent(string text)
		{
			// Four spaces are added after each newline, so multi-line texts stay indented under
			// their entry.
			return text.Replace("\n", "\n    ");
		}
	}
}
