// Stand-in for the Unity engine: Unity's serialization rules, Instantiate (hierarchy clone with reference remapping) and JsonUtility
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace StandIn
{
    // Which fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
    internal static class Serial
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out var f)) return f;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var list = new List<FieldInfo>();
            // A field whose name contains '<' is skipped even when it is marked SerializeField,
            // whereas Unity serializes an auto-property's backing field marked with field:
            // SerializeField.
            foreach (var t in chain)
                foreach (var fi in t.GetFields(Declared))
                    if (!fi.IsInitOnly && !fi.IsDefined(typeof(NonSerializedAttribute), false) && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), false))
                        && !fi.Name.Contains("<") && IsSerializable(fi.FieldType, 0))
                        list.Add(fi);
            return cache[type] = list.ToArray();
        }

        internal static bool IsPlain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);
        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static bool IsComposite(Type t)
            => !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !IsPlain(t)
               && !t.IsArray && !IsList(t) && !typeof(Delegate).IsAssignableFrom(t)
               && (t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Assembly == typeof(Vector3).Assembly && t.Namespace == "UnityEngine"));

        internal static bool IsSerializable(Type t, int depth)
        {
            if (IsPlain(t) || typeof(UnityEngine.Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && depth == 0 && IsSerializable(t.GetElementType(), 1);
            if (IsList(t)) return depth == 0 && IsSerializable(t.GetGenericArguments()[0], 1);
            return IsComposite(t);
        }

        internal static object New(Type t)
            => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(t)
                : Activator.CreateInstance(t, true);
    }

    internal static class Cloner
    {
        internal static UnityEngine.Object Clone(UnityEngine.Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? ((Component)original).gameObject;

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = Structure(go, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            foreach (var pair in map)
                if (pair.Key is Behaviour b) ((Behaviour)pair.Value).enabled = b.enabled;
            root.name = go.name + "(Clone)";

            if (parent != null) root.tf.SetParent(parent, worldPositionStays);
            else Engine.Attach(root);
            return original is GameObject ? root : (UnityEngine.Object)map[original];
        }

        // A detached copy of the objects and components (fields not copied yet).
        static GameObject Structure(GameObject src, Dictionary<object, object> map)
        {
            var dst = Engine.Detached(src.name, src.tf is RectTransform);
            dst.layer = src.layer; dst.tag = src.tag; dst.selfActive = src.selfActive;
            map[src] = dst;
            map[src.tf] = dst.tf;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = dst;
                dst.components.Add(n);
                map[c] = n;
            }
            foreach (var ch in src.tf.children)
            {
                var cc = Structure(ch.go, map);
                cc.tf.parentTf = dst.tf;
                dst.tf.children.Add(cc.tf);
            }
            return dst;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Serial.Fields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, 0));
            if (dst is Renderer r && r.material != null) r.material = new Material(r.material);
        }

        // Deep copy as Unity's serializer would: null composites and lists come back empty, null strings as "".
        static object Copy(object v, Type t, Dictionary<object, object> map, int depth)
        {
            if (typeof(UnityEngine.Object).IsAssignableFrom(t))
                return v != null && map.TryGetValue(v, out var m) ? m : v;
            if (Serial.IsPlain(t)) return t == typeof(string) ? v ?? "" : v;
            if (t.IsArray)
            {
                var e = t.GetElementType();
                var a = (Array)v ?? Array.CreateInstance(e, 0);
                var n = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), e, map, depth), i);
                return n;
            }
            if (Serial.IsList(t))
            {
                var e = t.GetGenericArguments()[0];
                var n = (IList)Activator.CreateInstance(t);
                if (v != null) foreach (var x in (IList)v) n.Add(Copy(x, e, map, depth));
                return n;
            }
            if (depth >= 10) return null;
            var o = Serial.New(t);
            foreach (var f in Serial.Fields(t))
                f.SetValue(o, Copy(v == null ? null : f.GetValue(v), f.FieldType, map, depth + 1));
            return o;
        }
    }
}

namespace UnityEngine
{
    // Unity's JSON: serialized fields only, base-class fields first, enums as numbers, 4-space pretty print.
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            // Any type is constructed here, MonoBehaviour and ScriptableObject types included,
            // whereas Unity throws an ArgumentException for those and expects FromJsonOverwrite
            // instead.
            var o = StandIn.Serial.New(typeof(T));
            Fill(o, new Reader(json).Document());
            return (T)o;
        }

        // ---------- writing ----------

        static void Indent(StringBuilder sb, bool pretty, int level)
        {
            if (pretty) sb.Append('\n').Append(' ', 4 * level);
        }

        static void WriteObject(StringBuilder sb, object o, Type t, bool pretty, int level)
        {
            var fields = StandIn.Serial.Fields(t);
            if (fields.Length == 0) { sb.Append("{}"); return; }
            o = o ?? StandIn.Serial.New(t);
            sb.Append('{');
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(',');
                Indent(sb, pretty, level + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(o), fields[i].FieldType, pretty, level + 1);
            }
            Indent(sb, pretty, level);
            sb.Append('}');
        }

        /// <summary>
        /// A field that refers to a UnityEngine.Object falls through to WriteObject and is written
        /// out as that object's own serialized fields, whereas Unity writes such a reference only
        /// as an instanceID.
        /// </summary>
        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int level)
        {
            if (t == typeof(string)) WriteString(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t == typeof(float)) sb.Append(Number(((float)v).ToString("R", CultureInfo.InvariantCulture)));
            else if (t.IsEnum) sb.Append(System.Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (t.IsArray || StandIn.Serial.IsList(t))
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)v;
                if (list == null || list.Count == 0) { sb.Append("[]"); return; }
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    Indent(sb, pretty, level + 1);
                    WriteValue(sb, list[i], e, pretty, level + 1);
                }
                Indent(sb, pretty, level);
                sb.Append(']');
            }
            else WriteObject(sb, v, t, pretty, level);
        }

        static string Number(string s)
            => s.IndexOf('.') >= 0 || s.IndexOf('E') >= 0 || s.IndexOf('N') >= 0 || s.IndexOf('I') >= 0 ? s : s + ".0";

        static void WriteString(StringBuilder sb, string s)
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
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("X4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---------- reading ----------

        static void Fill(object o, object node)
        {
            if (!(node is Dictionary<string, object> d)) throw new ArgumentException("JSON parse error: an object is expected.");
            foreach (var f in StandIn.Serial.Fields(o.GetType()))
                if (d.TryGetValue(f.Name, out var v)) f.SetValue(o, ReadValue(v, f.FieldType, f.GetValue(o)));
        }

        /// <summary>
        /// A field of a UnityEngine.Object type is read like a composite, into the current object
        /// or a newly constructed one, whereas Unity never creates Objects while reading JSON.
        /// </summary>
        static object ReadValue(object v, Type t, object current)
        {
            if (t == typeof(string)) return v as string ?? "";
            if (t == typeof(bool)) return v is bool b && b;
            if (t.IsPrimitive || t.IsEnum)
            {
                if (!(v is Num n)) return current;
                var inv = CultureInfo.InvariantCulture;
                if (t == typeof(float)) return float.Parse(n.text, NumberStyles.Float, inv);
                if (t.IsEnum) return Enum.ToObject(t, long.Parse(n.text, inv));
                return System.Convert.ChangeType(long.Parse(n.text, inv), t, inv);
            }
            if (t.IsArray || StandIn.Serial.IsList(t))
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v as List<object> ?? new List<object>();
                IList list;
                if (t.IsArray) list = Array.CreateInstance(e, items.Count);
                else list = (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    var x = ReadValue(items[i], e, e.IsValueType ? Activator.CreateInstance(e) : null);
                    if (t.IsArray) list[i] = x; else list.Add(x);
                }
                return list;
            }
            var o = current ?? StandIn.Serial.New(t);
            if (v is Dictionary<string, object>) Fill(o, v);
            return o;
        }

        sealed class Num { public readonly string text; public Num(string text) { this.text = text; } }

        // Numbers stay as their text so each field type parses them exactly.
        sealed class Reader
        {
            readonly string s;
            int p;
            public Reader(string s) { this.s = s; }

            public object Document()
            {
                var v = Value();
                Skip();
                if (p < s.Length) throw Error();
                return v;
            }

            Exception Error() => new ArgumentException("JSON parse error at position " + p + ".");

            void Skip() { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }

            object Value()
            {
                Skip();
                if (p >= s.Length) throw Error();
                char c = s[p];
                if (c == '{')
                {
                    p++;
                    var d = new Dictionary<string, object>();
                    Skip();
                    if (s[p] == '}') { p++; return d; }
                    while (true)
                    {
                        Skip();
                        if (s[p] != '"') throw Error();
                        string k = String();
                        Skip();
                        if (s[p++] != ':') throw Error();
                        d[k] = Value();
                        Skip();
                        if (s[p] == ',') { p++; continue; }
                        if (s[p++] == '}') return d;
                        throw Error();
                    }
                }
                if (c == '[')
                {
                    p++;
                    var l = new List<object>();
                    Skip();
                    if (s[p] == ']') { p++; return l; }
                    while (true)
                    {
                        l.Add(Value());
                        Skip();
                        if (s[p] == ',') { p++; continue; }
                        if (s[p++] == ']') return l;
                        throw Error();
                    }
                }
                if (c == '"') return String();
                if (string.CompareOrdinal(s, p, "true", 0, 4) == 0) { p += 4; return true; }
                if (string.CompareOrdinal(s, p, "false", 0, 5) == 0) { p += 5; return false; }
                if (string.CompareOrdinal(s, p, "null", 0, 4) == 0) { p += 4; return null; }
                int start = p;
                while (p < s.Length && "+-0123456789.eE".IndexOf(s[p]) >= 0) p++;
                if (p == start) throw Error();
                return new Num(s.Substring(start, p - start));
            }

            string String()
            {
                p++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (p >= s.Length) throw Error();
                    char c = s[p++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    char e = s[p++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u': sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber)); p += 4; break;
                        default: sb.Append(e); break;
                    }
                }
            }
        }
    }
}
