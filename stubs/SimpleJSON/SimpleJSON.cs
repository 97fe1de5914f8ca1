// A small replacement for the outside library SimpleJSON (its old API: JSONClass, Childs), written
// from this project's callers in src/. It is a real JSON parser and writer. A missing key or index
// gives a lazy node that is == null, reads as 0/false/null/an empty array, and creates the objects
// and arrays in its parent when a value is written through it. Numbers are written and read with
// the invariant culture, and == with a string compares the node's value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
	}

	public abstract class JSONNode
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		internal virtual string Value { get { return ToString(); } }
		internal virtual bool IsNull { get { return false; } }

		/// <summary>
		/// A string, number or boolean gives a lazy node here when read by key, and throws when
		/// written by key; SimpleJSON's base node returns null for the read and ignores the write.
		/// </summary>
		public virtual JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey, -1); }
			set { throw new InvalidOperationException("JSON: cannot set key '" + aKey + "' on a value"); }
		}

		public virtual JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, null, aIndex); }
			set { throw new InvalidOperationException("JSON: cannot set index " + aIndex + " on a value"); }
		}

		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<JSONNode> Childs { get { return Array.Empty<JSONNode>(); } }
		/// <summary>
		/// This throws here, while SimpleJSON's base node ignores an Add on a value.
		/// </summary>
		public virtual void Add(JSONNode aItem) { throw new InvalidOperationException("JSON: cannot add to a value"); }
		/// <summary>
		/// A node that is not an array gives a new empty array here, where SimpleJSON returns null.
		/// </summary>
		public virtual JSONArray AsArray { get { return this as JSONArray ?? new JSONArray(); } }

		// Typed writes replace the value; a lazy node puts it into its parent.
		internal virtual void SetValue(string aValue, JSONData.Kind aKind) { throw new InvalidOperationException("JSON: cannot set a value on a container"); }

		public int AsInt
		{
			get
			{
				int i; double d;
				if (int.TryParse(Value, NumberStyles.Integer, Inv, out i)) return i;
				// "2.7" fails int.TryParse, parses as the double 2.7 and truncates to 2 here,
				// while SimpleJSON gives 0 for any text that is not an integer.
				return double.TryParse(Value, NumberStyles.Float, Inv, out d) ? (int)d : 0;
			}
			set { SetValue(value.ToString(Inv), JSONData.Kind.Number); }
		}

		public float AsFloat
		{
			get { float f; return float.TryParse(Value, NumberStyles.Float, Inv, out f) ? f : 0f; }
			set { SetValue(value.ToString(Inv), float.IsFinite(value) ? JSONData.Kind.Number : JSONData.Kind.String); }
		}

		public double AsDouble
		{
			get { double d; return double.TryParse(Value, NumberStyles.Float, Inv, out d) ? d : 0.0; }
			set { SetValue(value.ToString(Inv), double.IsFinite(value) ? JSONData.Kind.Number : JSONData.Kind.String); }
		}

		public bool AsBool
		{
			// Only "1" and "true" in any case read as true, so "0" is false here; SimpleJSON reads
			// text that bool.TryParse rejects as true when it is not empty, so "0" is true there.
			get { string v = Value; return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase); }
			set { SetValue(value ? "true" : "false", JSONData.Kind.Bool); }
		}

		public static implicit operator JSONNode(string s) { return new JSONData(s, s == null ? JSONData.Kind.Null : JSONData.Kind.String); }
		public static implicit operator string(JSONNode d) { return d is null ? null : d.Value; }

		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			bool aNull = a is null || a.IsNull;
			if (b is null) return aNull;
			if (b is JSONNode n) return aNull && n.IsNull;
			// SimpleJSON's == treats only a lazy node as equal to null and otherwise compares
			// references, so a node compared with a string is never equal there.
			return !aNull && b is string s && a is JSONData && a.Value == s;
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }

		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal abstract void Write(StringBuilder sb);

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		public static JSONNode Parse(string aJSON)
		{
			var p = new Parser(aJSON);
			JSONNode result = p.ReadValue();
			p.SkipSpace();
			if (p.pos != aJSON.Length) throw p.Error("unexpected text after the value");
			return result;
		}

		class Parser
		{
			readonly string s;
			internal int pos;

			internal Parser(string text)
			{
				if (text == null) throw new ArgumentNullException(nameof(text));
				s = text;
			}

			internal FormatException Error(string what) { return new FormatException("JSON Parse: " + what + " at position " + pos); }

			internal void SkipSpace()
			{
				while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r' || s[pos] == '\uFEFF')) pos++;
			}

			void Expect(char c)
			{
				SkipSpace();
				if (pos >= s.Length || s[pos] != c) throw Error("expected '" + c + "'");
				pos++;
			}

			bool TryRead(char c)
			{
				SkipSpace();
				if (pos < s.Length && s[pos] == c) { pos++; return true; }
				return false;
			}

			internal JSONNode ReadValue()
			{
				SkipSpace();
				if (pos >= s.Length) throw Error("unexpected end");
				char c = s[pos];
				if (c == '{')
				{
					pos++;
					var obj = new JSONClass();
					if (TryRead('}')) return obj;
					do
					{
						SkipSpace();
						if (pos >= s.Length || s[pos] != '"') throw Error("expected a key");
						string key = ReadString();
						Expect(':');
						obj[key] = ReadValue();
					} while (TryRead(','));
					Expect('}');
					return obj;
				}
				if (c == '[')
				{
					pos++;
					var arr = new JSONArray();
					if (TryRead(']')) return arr;
					do arr.Add(ReadValue()); while (TryRead(','));
					Expect(']');
					return arr;
				}
				if (c == '"') return new JSONData(ReadString(), JSONData.Kind.String);
				if (Word("true")) return new JSONData("true", JSONData.Kind.Bool);
				if (Word("false")) return new JSONData("false", JSONData.Kind.Bool);
				if (Word("null")) return new JSONData(null, JSONData.Kind.Null);
				if (c == '-' || (c >= '0' && c <= '9')) return new JSONData(ReadNumber(), JSONData.Kind.Number);
				throw Error("unexpected character '" + c + "'");
			}

			bool Word(string w)
			{
				if (string.CompareOrdinal(s, pos, w, 0, w.Length) != 0) return false;
				pos += w.Length;
				return true;
			}

			string ReadNumber()
			{
				int start = pos;
				if (s[pos] == '-') pos++;
				if (Digits() == 0) throw Error("bad number");
				if (pos < s.Length && s[pos] == '.') { pos++; if (Digits() == 0) throw Error("bad number"); }
				if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
				{
					pos++;
					if (pos < s.Length && (s[pos] == '+' || s[pos] == '-')) pos++;
					if (Digits() == 0) throw Error("bad number");
				}
				return s.Substring(start, pos - start);
			}

			int Digits()
			{
				int start = pos;
				while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9') pos++;
				return pos - start;
			}

			string ReadString()
			{
				pos++; // opening quote
				var sb = new StringBuilder();
				while (true)
				{
					if (pos >= s.Length) throw Error("unterminated string");
					char c = s[pos++];
					if (c == '"') return sb.ToString();
					if (c != '\\') { sb.Append(c); continue; }
					if (pos >= s.Length) throw Error("unterminated string");
					char e = s[pos++];
					switch (e)
					{
						case '"': case '\\': case '/': sb.Append(e); break;
						case 'b': sb.Append('\b'); break;
						case 'f': sb.Append('\f'); break;
						case 'n': sb.Append('\n'); break;
						case 'r': sb.Append('\r'); break;
						case 't': sb.Append('\t'); break;
						case 'u':
							int code;
							if (pos + 4 > s.Length || !int.TryParse(s.AsSpan(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
								throw Error("bad \\u escape");
							sb.Append((char)code);
							pos += 4;
							break;
						default: throw Error("bad escape '\\" + e + "'");
					}
				}
			}
		}
	}

	// A string, number, boolean or null. Numbers and booleans keep their JSON text.
	internal class JSONData : JSONNode
	{
		internal enum Kind { String, Number, Bool, Null }

		string value;
		Kind kind;

		internal JSONData(string aValue, Kind aKind) { value = aValue; kind = aKind; }

		internal override string Value { get { return value; } }
		internal override bool IsNull { get { return kind == Kind.Null; } }
		internal override void SetValue(string aValue, Kind aKind) { value = aValue; kind = aKind; }

		internal override void Write(StringBuilder sb)
		{
			// Numbers and booleans are written bare and null as null, while SimpleJSON's data node
			// writes every value as a quoted string.
			if (kind == Kind.String) WriteString(sb, value);
			else sb.Append(kind == Kind.Null ? "null" : value);
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> list = new List<JSONNode>();

		// Set when this is the empty AsArray of a missing node: it is == null until written to,
		// and the first write puts it into the missing node's parent.
		internal JSONLazyCreator pending;

		internal override bool IsNull { get { return pending is not null; } }

		void Attach()
		{
			if (pending is null) return;
			JSONLazyCreator p = pending;
			pending = null;
			p.Set(this);
		}

		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONLazyCreator(this, null, aIndex); }
			set
			{
				Attach();
				value = value ?? new JSONData(null, JSONData.Kind.Null);
				if (aIndex >= 0 && aIndex < list.Count) list[aIndex] = value;
				else list.Add(value);
			}
		}

		internal JSONNode Get(int aIndex) { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : null; }

		public override int Count { get { return list.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return list; } }
		public override void Add(JSONNode aItem) { this[list.Count] = aItem; }
		public List<JSONNode>.Enumerator GetEnumerator() { return list.GetEnumerator(); }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) sb.Append(',');
				list[i].Write(sb);
			}
			sb.Append(']');
		}
	}

	public class JSONClass : JSONNode
	{
		readonly OrderedDictionary<string, JSONNode> dict = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get { JSONNode n; return dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey, -1); }
			set { dict[aKey] = value ?? new JSONData(null, JSONData.Kind.Null); }
		}

		internal JSONNode Get(string aKey) { JSONNode n; return dict.TryGetValue(aKey, out n) ? n : null; }

		public override int Count { get { return dict.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return dict.Values; } }
		public override void Add(JSONNode aItem) { this[Guid.NewGuid().ToString()] = aItem; }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONNode> kv in dict)
			{
				if (!first) sb.Append(',');
				first = false;
				WriteString(sb, kv.Key);
				sb.Append(':');
				kv.Value.Write(sb);
			}
			sb.Append('}');
		}
	}

	// The node for a missing key (key != null) or index of its parent.
	internal class JSONLazyCreator : JSONNode
	{
		readonly JSONNode parent;
		readonly string key;
		readonly int index;
		JSONNode created;

		internal JSONLazyCreator(JSONNode aParent, string aKey, int aIndex) { parent = aParent; key = aKey; index = aIndex; }

		// The node now at this place, if something has been put there.
		JSONNode Real
		{
			get
			{
				if (created is not null) return created;
				JSONNode p = parent is JSONLazyCreator lazy ? lazy.Real : parent;
				return key != null ? (p as JSONClass)?.Get(key) : (p as JSONArray)?.Get(index);
			}
		}

		internal void Set(JSONNode aValue)
		{
			if (key != null) parent[key] = aValue;
			else parent[index] = aValue;
			created = aValue;
		}

		T Container<T>() where T : JSONNode, new()
		{
			if (Real is T t) return t;
			t = new T();
			Set(t);
			return t;
		}

		internal override string Value { get { return Real?.Value; } }
		internal override bool IsNull { get { JSONNode r = Real; return r is null || r.IsNull; } }
		internal override void SetValue(string aValue, JSONData.Kind aKind) { Set(new JSONData(aValue, aKind)); }

		public override JSONNode this[string aKey]
		{
			get { return base[aKey]; }
			set { Container<JSONClass>()[aKey] = value; }
		}

		public override JSONNode this[int aIndex]
		{
			get { return base[aIndex]; }
			set { Container<JSONArray>()[aIndex] = value; }
		}

		public override void Add(JSONNode aItem) { Container<JSONArray>().Add(aItem); }
		/// <summary>
		/// The empty array joins the parent only when it is first written to, while SimpleJSON's
		/// lazy node puts a new array into the parent as soon as AsArray is read.
		/// </summary>
		public override JSONArray AsArray { get { return Real as JSONArray ?? new JSONArray { pending = this }; } }

		internal override void Write(StringBuilder sb)
		{
			JSONNode r = Real;
			if (r is null) sb.Append("null");
			else r.Write(sb);
		}
	}
}
