// Stand-in for the engine's UnityEngine.JsonUtility, over Newtonsoft.Json with the engine's rules: public fields
// and [SerializeField] non-public fields only (no properties, no dictionaries, no static/readonly/[NonSerialized]),
// nested [Serializable] classes by value, vectors/colours as {x,y,z}/{r,g,b,a}; nulls are written as the engine
// writes them ("" for strings, [] for lists and arrays, a default object for serialisable classes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(s_Settings).Serialize(w, obj);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            try { return JsonConvert.DeserializeObject(json, type, s_Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            try { JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static bool HasDefaultCtor(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        class EngineContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                if (t.Assembly == typeof(Object).Assembly)
                    return t.IsDefined(typeof(JsonObjectAttribute), false) ? base.GetSerializableMembers(t)
                        : t.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>().ToList();
                // Fields that hold UnityEngine.Object references are left out of the JSON entirely
                // here, while the engine's ToJson writes them as instance IDs.
                return Serializer.Fields(t).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();
            }

            // the engine never calls a constructor with arguments: without a parameterless one the object starts blank
            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (!t.IsValueType && !HasDefaultCtor(t))
                {
                    c.OverrideCreator = null;
                    c.CreatorParameters.Clear();
                    c.DefaultCreator = () => FormatterServices.GetUninitializedObject(t);
                    c.DefaultCreatorNonPublic = false;
                }
                return c;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo f)
                {
                    p.Readable = p.Writable = true;
                    p.ValueProvider = new FieldProvider(f);
                }
                return p;
            }
        }

        class FieldProvider : IValueProvider
        {
            readonly FieldInfo m_Field;
            public FieldProvider(FieldInfo f) { m_Field = f; }
            public void SetValue(object target, object value) => m_Field.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = m_Field.GetValue(target);
                var t = m_Field.FieldType;
                if (v != null || t.IsValueType || target.GetType().Assembly == typeof(Object).Assembly) return v;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
                if (t == m_Field.DeclaringType) return null;
                return HasDefaultCtor(t) ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            }
        }
    }
}
