// Stand-in for the "JSONObject" plug-in class (a JSON tree node) with the typed getters the game adds:
// parsing is handed to System.Text.Json, printing is written here (compact or tab-indented).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

	public Type type = Type.NULL;
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	public string str;
	public double n;
	public long i;
	public bool useInt;
	public bool b;

	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	public JSONObject() { }
	public JSONObject(Type t) { type = t; }
	JSONObject(bool v) { type = Type.BOOL; b = v; }
	JSONObject(int v) : this((long)v) { }
	JSONObject(long v) { type = Type.NUMBER; useInt = true; i = v; n = v; }
	JSONObject(float v) : this(double.Parse(v.ToString("R", Inv), Inv)) { }
	JSONObject(double v) { type = Type.NUMBER; n = v; i = (long)v; }

	/// <summary>
	/// maxDepth, storeExcessLevels and strict are ignored here, whereas the plug-in uses them to
	/// cap nesting, keep deeper levels unparsed and reject loose JSON. Blank or unparsable text
	/// leaves a NULL node.
	/// </summary>
	public JSONObject(string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		if (string.IsNullOrWhiteSpace(json)) return;
		try
		{
			var opts = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 512 };
			using (var doc = JsonDocument.Parse(json, opts)) Load(doc.RootElement);
		}
		catch (JsonException) { type = Type.NULL; list.Clear(); keys.Clear(); }
	}

	void Load(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				foreach (var p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(From(p.Value)); }
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				foreach (var v in e.EnumerateArray()) list.Add(From(v));
				break;
			case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
			case JsonValueKind.Number:
				type = Type.NUMBER;
				long l;
				if (e.TryGetInt64(out l)) { useInt = true; i = l; n = l; }
				else { n = e.GetDouble(); i = (long)n; }
				break;
			case JsonValueKind.True: type = Type.BOOL; b = true; break;
			case JsonValueKind.False: type = Type.BOOL; b = false; break;
			default: type = Type.NULL; break;
		}
	}

	static JSONObject From(JsonElement e) { var o = new JSONObject(); o.Load(e); return o; }

	public static implicit operator bool(JSONObject o) { return (object)o != null; }

	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool isContainer { get { return type == Type.ARRAY || type == Type.OBJECT; } }
	public int Count { get { return list.Count; } }

	// --- building ---
	public void Add(JSONObject obj)
	{
		// Turning a non-array node into an array clears its elements and keys, whereas the plug-in
		// keeps the list it already has.
		if (type != Type.ARRAY) { type = Type.ARRAY; list.Clear(); keys.Clear(); }
		// A null element is stored as a NULL node, whereas the plug-in skips a null and adds
		// nothing.
		list.Add(obj ?? new JSONObject());
	}
	public void Add(string v) { Add(Str(v)); }

	public void AddField(string name, JSONObject obj)
	{
		// Switching to an object clears the node, whereas the plug-in turns an array's entries
		// into fields keyed by their index.
		if (type != Type.OBJECT) { type = Type.OBJECT; list.Clear(); keys.Clear(); }
		keys.Add(name);
		// A null value is stored as a NULL field, whereas the plug-in adds no field for it.
		list.Add(obj ?? new JSONObject());
	}
	public void AddField(string name, string v) { AddField(name, Str(v)); }
	public void AddField(string name, bool v) { AddField(name, new JSONObject(v)); }
	public void AddField(string name, int v) { AddField(name, new JSONObject(v)); }
	public void AddField(string name, float v) { AddField(name, new JSONObject(v)); }

	public void SetField(string name, JSONObject obj) { RemoveField(name); AddField(name, obj); }
	public void SetField(string name, bool v) { SetField(name, new JSONObject(v)); }
	public void SetField(string name, int v) { SetField(name, new JSONObject(v)); }

	public void RemoveField(string name)
	{
		int k = keys.IndexOf(name);
		if (k >= 0) { keys.RemoveAt(k); list.RemoveAt(k); }
	}

	static JSONObject Str(string v)
	{
		return v == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = v };
	}

	// --- reading ---
	public bool HasField(string name) { return type == Type.OBJECT && keys.IndexOf(name) >= 0; }

	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT) return null;
		int k = keys.IndexOf(name);
		return k >= 0 ? list[k] : null;
	}

	// Sets the field from the named number; leaves it as it is (and answers false) when there is none.
	public bool GetField(ref int field, string name)
	{
		var f = GetField(name);
		if (f == null || f.type != Type.NUMBER) return false;
		field = f.useInt ? (int)f.i : (int)f.n;
		return true;
	}

	// The object's number fields as floats (other fields are left out).
	public Dictionary<string, float> ToFloatDictionary()
	{
		var d = new Dictionary<string, float>();
		for (int k = 0; k < list.Count && k < keys.Count; k++)
			if (list[k] != null && list[k].type == Type.NUMBER) d[keys[k]] = list[k].useInt ? list[k].i : (float)list[k].n;
		return d;
	}

	public JSONObject this[int index]
	{
		get { return index >= 0 && index < list.Count ? list[index] : null; }
		set { if (index >= 0 && index < list.Count) list[index] = value; }
	}

	public JSONObject this[string name]
	{
		get { return GetField(name); }
		set { SetField(name, value); }
	}

	public int GetInt(string name, int defaultValue = 0)
	{
		var f = GetField(name);
		if (f == null) return defaultValue;
		switch (f.type)
		{
			case Type.NUMBER: return f.useInt ? (int)f.i : (int)f.n;
			case Type.BOOL: return f.b ? 1 : 0;
			case Type.STRING:
				double d;
				return double.TryParse(f.str, NumberStyles.Float, Inv, out d) ? (int)d : defaultValue;
		}
		return defaultValue;
	}

	public float GetFloat(string name, float defaultValue = 0f)
	{
		var f = GetField(name);
		if (f == null) return defaultValue;
		switch (f.type)
		{
			case Type.NUMBER: return f.useInt ? f.i : (float)f.n;
			case Type.BOOL: return f.b ? 1f : 0f;
			case Type.STRING:
				float v;
				return float.TryParse(f.str, NumberStyles.Float, Inv, out v) ? v : defaultValue;
		}
		return defaultValue;
	}

	public bool GetBool(string name, bool defaultValue = false)
	{
		var f = GetField(name);
		if (f == null) return defaultValue;
		switch (f.type)
		{
			case Type.BOOL: return f.b;
			case Type.NUMBER: return f.n != 0;
			case Type.STRING:
				if (f.str == "1" || string.Equals(f.str, "true", StringComparison.OrdinalIgnoreCase)) return true;
				if (f.str == "0" || string.Equals(f.str, "false", StringComparison.OrdinalIgnoreCase)) return false;
				break;
		}
		return defaultValue;
	}

	public string GetString(string name, string defaultValue = "")
	{
		var f = GetField(name);
		if (f == null || f.type == Type.NULL) return defaultValue;
		return f.type == Type.STRING ? f.str : f.print();
	}

	public DateTime GetDate(string name, DateTime defaultValue)
	{
		var f = GetField(name);
		if (f == null) return defaultValue;
		if (f.type == Type.STRING)
		{
			DateTime d;
			if (DateTime.TryParse(f.str, Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d)) return d;
		}
		else if (f.type == Type.NUMBER)
		{
			// A number is a Unix time: milliseconds when large, seconds otherwise.
			double t = f.useInt ? f.i : f.n;
			var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return Math.Abs(t) > 1e11 ? epoch.AddMilliseconds(t) : epoch.AddSeconds(t);
		}
		return defaultValue;
	}

	public T GetEnum<T>(string name, T defaultValue) where T : struct, IConvertible
	{
		var f = GetField(name);
		if (f == null) return defaultValue;
		if (f.type == Type.NUMBER) return (T)Enum.ToObject(typeof(T), f.useInt ? f.i : (long)f.n);
		T v;
		if (f.type == Type.STRING && Enum.TryParse(f.str, true, out v)) return v;
		return defaultValue;
	}

	// --- printing ---
	public override string ToString() { return print(); }

	public string print(bool pretty = false)
	{
		var sb = new StringBuilder();
		Print(sb, pretty, 0);
		return sb.ToString();
	}

	void Print(StringBuilder sb, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.STRING: Quote(sb, str); return;
			case Type.NUMBER:
				// NaN and infinities print as null here, whereas the plug-in writes them as quoted
				// marker strings.
				if (useInt) sb.Append(i.ToString(Inv));
				else if (double.IsNaN(n) || double.IsInfinity(n)) sb.Append("null");
				else sb.Append(n.ToString("R", Inv));
				return;
			case Type.BOOL: sb.Append(b ? "true" : "false"); return;
			case Type.OBJECT:
			case Type.ARRAY:
				bool obj = type == Type.OBJECT;
				sb.Append(obj ? '{' : '[');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					if (pretty) { sb.Append('\n'); sb.Append('\t', depth + 1); }
					if (obj) { Quote(sb, keys[k]); sb.Append(pretty ? ": " : ":"); }
					if (list[k] == null) sb.Append("null"); else list[k].Print(sb, pretty, depth + 1);
				}
				if (pretty && list.Count > 0) { sb.Append('\n'); sb.Append('\t', depth); }
				sb.Append(obj ? '}' : ']');
				return;
			default: sb.Append("null"); return;
		}
	}

	static void Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s ?? "")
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
					if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}
}
