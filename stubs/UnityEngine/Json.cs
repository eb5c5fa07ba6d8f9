// Stand-in for Unity's JsonUtility: public and [SerializeField] fields of serializable types, read over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine;

public interface ISerializationCallbackReceiver
{
    void OnBeforeSerialize();
    void OnAfterDeserialize();
}

public static class JsonUtility
{
    static readonly Dictionary<Type, FieldInfo[]> _fields = new();

    public static T FromJson<T>(string json)
    {
        using var doc = JsonDocument.Parse(json);
        // Any type is created here; Unity's FromJson throws for MonoBehaviour and ScriptableObject
        // types.
        var o = Activator.CreateInstance(typeof(T), true);
        Fill(o, doc.RootElement);
        return (T)o;
    }

    #region fields
    static FieldInfo[] Fields(Type type)
    {
        if (!_fields.TryGetValue(type, out var list))
        {
            var chain = new Stack<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Push(t);
            }
            list = _fields[type] = chain.SelectMany(t => t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Supported(f.FieldType)).ToArray();
        }
        return list;
    }

    static Type Element(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

    static bool Supported(Type t)
    {
        var e = Element(t);
        // Math structs of this stub such as Vector3 and Color carry no Serializable attribute, so
        // fields of those types are skipped here, while Unity's JsonUtility reads them.
        return e != null ? Element(e) == null && Supported(e)
            : t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t);
    }
    #endregion

    #region reading
    static void Fill(object o, JsonElement e)
    {
        foreach (var f in Fields(o.GetType()))
        {
            if (e.TryGetProperty(f.Name, out var v))
            {
                f.SetValue(o, Read(f.FieldType, v, f.GetValue(o)));
            }
        }
        (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
    }

    static object Read(Type t, JsonElement e, object current)
    {
        current ??= t.IsValueType ? Activator.CreateInstance(t) : null;
        var kind = e.ValueKind;
        var element = Element(t);
        if (t == typeof(string))
        {
            return kind == JsonValueKind.String ? e.GetString() : current;
        }
        if (t == typeof(bool))
        {
            return kind == JsonValueKind.True || kind == JsonValueKind.False ? e.GetBoolean() : current;
        }
        // Enum names are accepted here as well as numbers; Unity's JsonUtility reads enums only as
        // numbers.
        if (t.IsEnum)
        {
            // The web service sends some enums by name.
            return kind == JsonValueKind.Number ? Enum.ToObject(t, (long)e.GetDouble())
                : kind == JsonValueKind.String && Enum.TryParse(t, e.GetString(), out var named) ? named : current;
        }
        if (t.IsPrimitive)
        {
            return kind == JsonValueKind.Number ? Convert.ChangeType(e.GetDouble(), t) : current;
        }
        if (element != null)
        {
            if (kind != JsonValueKind.Array)
            {
                return current;
            }
            var items = e.EnumerateArray().Select(i => Read(element, i, null)).ToList();
            if (t.IsArray)
            {
                var a = Array.CreateInstance(element, items.Count);
                for (var i = 0; i < items.Count; i++)
                {
                    a.SetValue(items[i], i);
                }
                return a;
            }
            var l = (IList)Activator.CreateInstance(t);
            items.ForEach(i => l.Add(i));
            return l;
        }
        if (kind != JsonValueKind.Object)
        {
            return kind == JsonValueKind.Null && !t.IsValueType ? null : current;
        }
        var o = current ?? Activator.CreateInstance(t, true);
        Fill(o, e);
        return o;
    }
    #endregion
}
