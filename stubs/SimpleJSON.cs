// Stand-in for the rest of the SimpleJSON library (not served by any package registry): written
// from the callers of JSONArray.cs, SceneData.cs and GoogleFirebaseMgr.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SimpleJSON
{
	using Tag = JSONBinaryTag;

	public enum JSONBinaryTag { Array = 1, Class = 2, Value = 3, IntValue = 4, DoubleValue = 5, BoolValue = 6, FloatValue = 7 }

	public abstract class JSONNode
	{
		internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		public virtual JSONNode this[int aIndex] { get => new JSONLazyCreator(this); set { } }
		public virtual JSONNode this[string aKey] { get => new JSONLazyCreator(this, aKey); set { } }
		public virtual string Value { get => ""; set { } }
		public virtual int Count => 0;
		public virtual void Add(string aKey, JSONNode aItem) { }
		public void Add(JSONNode aItem) => Add(null, aItem);
		public virtual JSONNode Remove(int aIndex) => null;
		public virtual JSONNode Remove(JSONNode aNode) => aNode;
		public virtual IEnumerable<JSONNode> Childs => new JSONNode[0];
		public override string ToString() => "null";
		public virtual string ToString(string aPrefix) => ToString();
		public virtual void Serialize(BinaryWriter aWriter) { }

		/// <summary>
		/// A text such as "12.7" gives 12 here, through AsDouble. SimpleJSON's AsInt returns 0 for
		/// any text that int.TryParse rejects.
		/// </summary>
		public int AsInt => int.TryParse(Value, NumberStyles.Integer, Inv, out int i) ? i : (int)AsDouble;
		public double AsDouble => double.TryParse(Value, NumberStyles.Float, Inv, out double d) ? d : 0;
		public float AsFloat => (float)AsDouble;
		/// <summary>
		/// Text that is not a boolean counts as true here only when it parses to a nonzero number,
		/// so "0" and "abc" give false. SimpleJSON returns true for any non-empty text.
		/// </summary>
		public bool AsBool => bool.TryParse(Value, out bool b) ? b : AsDouble != 0;
		public JSONArray AsArray => this as JSONArray;
		public JSONClass AsObject => this as JSONClass;

		public static implicit operator JSONNode(string s) => new JSONData(s);
		public static implicit operator string(JSONNode n) => n == null ? null : n.Value;
		public static implicit operator JSONNode(int i) => new JSONData(i.ToString(Inv), Tag.IntValue);
		public static implicit operator JSONNode(bool b) => new JSONData(b ? "true" : "false", Tag.BoolValue);
		public static implicit operator JSONNode(float f) => new JSONData(f.ToString("R", Inv), Tag.FloatValue);
		public static implicit operator JSONNode(double d) => new JSONData(d.ToString("R", Inv), Tag.DoubleValue);

		// Missing keys/indexes (lazy creators) and the null literal compare equal to null.
		static bool IsNull(object o) => o == null || o is JSONLazyCreator || (o is JSONData d && d.Value == null);
		public static bool operator ==(JSONNode a, object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
		public static bool operator !=(JSONNode a, object b) => !(a == b);
		public override bool Equals(object o) => this == o;
		public override int GetHashCode() => IsNull(this) ? 0 : base.GetHashCode();

		protected static string Escape(string s)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				int k = "\"\\\n\r\t\b\f".IndexOf(c);
				if (k >= 0) sb.Append('\\').Append("\"\\nrtbf"[k]);
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.Append('"').ToString();
		}
	}

	// A JSON object; keys keep their insertion order.
	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		readonly List<string> m_Keys = new();
		readonly Dictionary<string, JSONNode> m_Dict = new();

		public override JSONNode this[string aKey]
		{
			get => m_Dict.TryGetValue(aKey, out var n) ? n : new JSONLazyCreator(this, aKey);
			set { if (!m_Dict.ContainsKey(aKey)) m_Keys.Add(aKey); m_Dict[aKey] = value; }
		}
		public override int Count => m_Keys.Count;
		public override void Add(string aKey, JSONNode aItem) => this[aKey ?? Guid.NewGuid().ToString()] = aItem;
		// No public Remove(string): it would hide Remove(JSONNode) (JSONNode converts to string).
		JSONNode RemoveKey(string aKey) => m_Dict.Remove(aKey, out var n) && m_Keys.Remove(aKey) ? n : null;
		public override JSONNode Remove(int aIndex) => aIndex >= 0 && aIndex < Count ? RemoveKey(m_Keys[aIndex]) : null;
		public override JSONNode Remove(JSONNode aNode) => Remove(m_Keys.FindIndex(k => ReferenceEquals(m_Dict[k], aNode)));
		public override IEnumerable<JSONNode> Childs => m_Keys.ConvertAll(k => m_Dict[k]);
		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { foreach (var k in m_Keys) yield return new(k, m_Dict[k]); }
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override string ToString() => "{" + string.Join(", ", m_Keys.ConvertAll(k => Escape(k) + ":" + m_Dict[k].ToString())) + "}";
		public override string ToString(string aPrefix)
		{
			string p = aPrefix + "   ";
			return "{ " + string.Join(", ", m_Keys.ConvertAll(k => "\n" + p + Escape(k) + " : " + m_Dict[k].ToString(p))) + "\n" + aPrefix + "}";
		}
		// Tag byte, int count, then each key (as a string) and value.
		public override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)Tag.Class);
			aWriter.Write(Count);
			foreach (var k in m_Keys) { aWriter.Write(k); m_Dict[k].Serialize(aWriter); }
		}
	}

	// A scalar: text plus tag (Value: a quoted string, others bare); null text: null literal.
	public class JSONData : JSONNode
	{
		string m_Data;
		Tag m_Tag;
		public JSONData(string aData) : this(aData, Tag.Value) { }
		internal JSONData(string aText, Tag aTag) { m_Data = aText; m_Tag = aTag; }
		public override string Value { get => m_Data; set { m_Data = value; m_Tag = Tag.Value; } }
		/// <summary>
		/// Numbers, booleans and null print bare here, while SimpleJSON's JSONData wraps every
		/// value in quotes.
		/// </summary>
		public override string ToString() => m_Data == null ? "null" : m_Tag == Tag.Value ? Escape(m_Data) : m_Data;
		// Tag byte, then the value in binary (strings and null via Write(string)).
		public override void Serialize(BinaryWriter w)
		{
			w.Write((byte)m_Tag);
			if (m_Tag == Tag.IntValue) w.Write(AsInt);
			else if (m_Tag == Tag.DoubleValue) w.Write(AsDouble);
			else if (m_Tag == Tag.FloatValue) w.Write(AsFloat);
			else if (m_Tag == Tag.BoolValue) w.Write(AsBool);
			else w.Write(m_Data ?? "");
		}
	}

	// A missing key/index: reads give defaults, the first write creates the node in the parent.
	public class JSONLazyCreator(JSONNode aParent, string aKey = null) : JSONNode
	{
		JSONNode m_Made;
		JSONNode Make(JSONNode aNode)
		{
			if (m_Made is null) { m_Made = aNode; if (aKey == null) aParent.Add(aNode); else aParent[aKey] = aNode; }
			return m_Made;
		}
		public override JSONNode this[int aIndex] { set => Make(new JSONArray())[aIndex] = value; }
		public override JSONNode this[string k] { set => Make(new JSONClass())[k] = value; }
		public override string Value { set => Make(new JSONData(value)); }
		public override void Add(string k, JSONNode aItem) => Make(k == null ? new JSONArray() : new JSONClass()).Add(k, aItem);
	}

	// Recursive descent; throws FormatException on malformed input or trailing text.
	public static class JSON
	{
		static readonly Regex Num = new(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$");

		public static JSONNode Parse(string aJSON)
		{
			var r = new Reader { s = aJSON };
			var n = r.Val();
			r.Skip();
			return r.p < aJSON.Length ? throw r.Fail() : n;
		}

		class Reader
		{
			internal string s; internal int p;
			internal Exception Fail() => new FormatException("Bad JSON at position " + p);
			// Skips whitespace, then consumes c if it is next (' ' never is).
			internal bool Skip(char c = ' ', bool must = false)
			{
				while (p < s.Length && " \t\r\n".Contains(s[p])) p++;
				if (p < s.Length && s[p] == c) { p++; return true; }
				return must ? throw Fail() : false;
			}

			internal JSONNode Val()
			{
				bool obj = Skip('{');
				if (obj || Skip('['))
				{
					char end = obj ? '}' : ']';
					JSONNode n = obj ? new JSONClass() : new JSONArray();
					if (Skip(end)) return n;
					do
					{
						string key = null;
						if (obj) { Skip('"', true); key = Str(); Skip(':', true); }
						n.Add(key, Val());
					} while (Skip(','));
					Skip(end, true);
					return n;
				}
				if (Skip('"')) return new JSONData(Str());
				int start = p;
				while (p < s.Length && (char.IsLetterOrDigit(s[p]) || "+-.".Contains(s[p]))) p++;
				string w = s.Substring(start, p - start);
				if (w == "true" || w == "false") return new JSONData(w, Tag.BoolValue);
				if (w == "null") return new JSONData(null);
				// Bare words other than true, false, null and numbers raise FormatException here.
				// SimpleJSON's own parser keeps such tokens as string values.
				if (!Num.IsMatch(w)) { p = start; throw Fail(); }
				return new JSONData(w, int.TryParse(w, NumberStyles.AllowLeadingSign, JSONNode.Inv, out _) ? Tag.IntValue : Tag.DoubleValue);
			}

			// The rest of a string literal, after its opening quote.
			string Str()
			{
				var sb = new StringBuilder();
				for (; p < s.Length; p++)
				{
					char c = s[p];
					if (c == '"') { p++; return sb.ToString(); }
					if (c != '\\') { sb.Append(c); continue; }
					if (++p >= s.Length) break;
					int k = "\"\\/bfnrt".IndexOf(s[p]);
					if (k >= 0) sb.Append("\"\\/\b\f\n\r\t"[k]);
					else if (s[p] == 'u') { sb.Append((char)Convert.ToUInt16(s.Substring(p + 1, 4), 16)); p += 4; }
					else throw Fail();
				}
				throw Fail();
			}
		}
	}
}
