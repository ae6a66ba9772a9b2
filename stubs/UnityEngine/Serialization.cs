// Stand-in for Unity's serializer: which fields count as serialized, the values it leaves in them,
// cloning for Instantiate, and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);
        static bool IsSerializableClass(Type t) => t.IsDefined(typeof(SerializableAttribute), false);
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static bool IsSerializableType(Type t)
        {
            if (Plain(t) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            if (IsList(t)) return IsSerializableType(t.GetGenericArguments()[0]);
            return !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract && IsSerializableClass(t);
        }

        /// <summary>Public or [SerializeField] instance fields of a serializable type, base classes first.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(Fields)).Where(f =>
                !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(CompilerGeneratedAttribute))
                && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializableType(f.FieldType));
        }

        /// <summary>Fills null serialized fields as Unity's serializer leaves them.</summary>
        internal static void InitFields(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(o);
                if (t.IsValueType)
                {
                    if (!Plain(t) && !t.IsPrimitive) { InitFields(v, depth + 1); f.SetValue(o, v); }
                    continue;
                }
                if (v != null || typeof(Object).IsAssignableFrom(t)) continue;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (depth < 7)
                {
                    var created = Create(t);
                    if (!IsList(t)) InitFields(created, depth + 1);
                    f.SetValue(o, created);
                }
            }
        }

        internal static object Create(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>Copies a serialized value for a clone: references into the cloned hierarchy point at the clones.</summary>
        internal static object CloneValue(object v, Dictionary<Object, Object> map, int depth = 0)
        {
            if (v == null || depth > 10) return v;
            var t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (Plain(t)) return v;
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (var part in d.GetInvocationList())
                    result = Delegate.Combine(result, part.Target is Object target && map.TryGetValue(target, out var newTarget)
                        ? Delegate.CreateDelegate(part.GetType(), newTarget, part.Method) : part);
                return result;
            }
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) list.Add(CloneValue(item, map, depth + 1));
                return list;
            }
            if (t.IsValueType || IsSerializableClass(t) || v is UnityEventBase)
            {
                object copy = t.IsValueType ? v : RuntimeHelpers.GetUninitializedObject(t);
                for (var bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                    foreach (var f in bt.GetFields(Fields))
                        f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        internal static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabledFlag = fb.enabledFlag;
            if (from is Transform) return;
            var stubs = typeof(Object).Assembly;
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    bool serialized = t.Assembly == stubs
                        || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializableType(f.FieldType));
                    if (serialized) f.SetValue(to, CloneValue(f.GetValue(from), map));
                }
        }
    }

    internal static class Cloner
    {
        internal static GameObject Clone(GameObject original, Transform parent, bool keepWorld, Vector3? pos = null, Quaternion? rot = null)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            Engine.building++;
            GameObject clone;
            try
            {
                clone = CopyTree(original, map, pairs);
                foreach (var (from, to) in pairs) Serialization.CopyComponent(from, to, map);
                clone.name = original.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                else if (pos.HasValue) { clone.transform.position = pos.Value; clone.transform.rotation = rot.Value; }
                else if (keepWorld) { clone.transform.position = original.transform.position; clone.transform.rotation = original.transform.rotation; }
            }
            finally { Engine.building--; }
            if (Engine.building == 0 && clone.activeInHierarchy) Engine.HierarchyActivationChanged(clone, true);
            return clone;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(original.name) { tag = original.tag };
            g.selfActive = original.selfActive;
            map[original] = g;
            map[original.transform] = g.transform;
            g.transform.localPosition = original.transform.localPosition;
            g.transform.localRotation = original.transform.localRotation;
            g.transform.localScale = original.transform.localScale;
            foreach (var c in original.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.attached = g;
                g.components.Add(copy);
                Engine.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in original.transform.children.ToArray())
            {
                var childCopy = CopyTree(child.gameObject, map, pairs);
                childCopy.transform.SetParent(g.transform, false);
            }
            return g;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object o)
        {
            w.WriteStartObject();
            foreach (var f in Serialization.SerializedFields(o.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t)
        {
            if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var item in (IList)v) WriteValue(w, item, element);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Serialization.Create(t));
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            // Creates an instance of any type here, while Unity's FromJson throws an
            // ArgumentException for MonoBehaviour and ScriptableObject types and points to
            // FromJsonOverwrite instead.
            var o = Serialization.Create(type);
            Serialization.InitFields(o, 0);
            using var doc = JsonDocument.Parse(json);
            return ReadObject(doc.RootElement, o);
        }

        static object ReadObject(JsonElement e, object o)
        {
            foreach (var f in Serialization.SerializedFields(o.GetType()))
                if (e.TryGetProperty(f.Name, out var value))
                    f.SetValue(o, ReadValue(value, f.FieldType, f.GetValue(o)));
            return o;
        }

        static object ReadValue(JsonElement e, Type t, object existing)
        {
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : "";
            if (t == typeof(bool)) return e.GetBoolean();
            if (t == typeof(float)) return e.GetSingle();
            if (t == typeof(double)) return e.GetDouble();
            if (t.IsPrimitive) return Convert.ChangeType(e.GetInt64(), t);
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = e.EnumerateArray().Select(x => ReadValue(x, element, NewElement(element))).ToArray();
                if (!t.IsArray)
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in items) list.Add(item);
                    return list;
                }
                var array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                return array;
            }
            return ReadObject(e, existing ?? NewElement(t));
        }

        static object NewElement(Type t)
        {
            if (t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (!t.IsValueType && t.IsAbstract)) return null;
            var o = Serialization.Create(t);
            if (!t.IsPrimitive && !t.IsEnum) Serialization.InitFields(o, 1);
            return o;
        }
    }
}
