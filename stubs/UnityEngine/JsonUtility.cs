// Stand-in for the Unity engine: JsonUtility over Newtonsoft.Json, with Unity's rules: the public fields and the
// [SerializeField] fields are written (no properties); engine objects inside are written as {"instanceID":n}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                // A public or [SerializeField] field is written here whatever its type, while
                // Unity leaves out dictionaries and classes or structs that lack [Serializable].
                for (Type t = objectType; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))));
                if (objectType.Assembly == typeof(Object).Assembly && objectType.IsValueType)
                    members.AddRange(objectType.GetFields(BindingFlags.Instance | BindingFlags.Public));
                return members;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract c = base.CreateContract(objectType);
                if (c is JsonObjectContract o) o.MemberSerialization = MemberSerialization.Fields;
                return c;
            }
        }

        sealed class ObjectReference : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            /// <summary>
            /// Engine-object references are only written here; Unity's FromJsonOverwrite also turns
            /// an instanceID back into a reference, which this stub never does.
            /// </summary>
            public override bool CanRead { get { return false; } }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) { throw new NotSupportedException(); }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
        }

        static JsonSerializerSettings Settings(bool nested)
        {
            var s = new JsonSerializerSettings
            {
                ContractResolver = new FieldsResolver(),
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
            if (nested) s.Converters.Add(new ObjectReference());
            return s;
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var settings = Settings(!(obj is Object));
            if (obj is Object)
            {
                var root = new Newtonsoft.Json.Linq.JObject();
                var inner = JsonSerializer.Create(Settings(true));
                var contract = (JsonObjectContract)inner.ContractResolver.ResolveContract(obj.GetType());
                foreach (var p in contract.Properties)
                    root[p.PropertyName] = p.ValueProvider.GetValue(obj) is object v ? Newtonsoft.Json.Linq.JToken.FromObject(v, inner) : null;
                return root.ToString(prettyPrint ? Formatting.Indented : Formatting.None);
            }
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings(false));
            (objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }
}
