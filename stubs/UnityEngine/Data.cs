// Stand-in for the game engine's data and web calls (UnityEngine): JsonUtility, Resources, TextAsset and WWW.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType));
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // BigInteger counts as serializable here, though Unity's JsonUtility skips it, and it
            // is written as a bare JSON number.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(System.Numerics.BigInteger) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        public static string ToJson(object obj)
        {
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream))
            {
                Write(w, obj);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void Write(Utf8JsonWriter w, object value)
        {
            // Null is written as null, whereas Unity's JsonUtility writes a null string as an
            // empty one and a null nested object as one with default values.
            if (value == null) w.WriteNullValue();
            else if (value is string) w.WriteStringValue((string)value);
            else if (value is bool) w.WriteBooleanValue((bool)value);
            else if (value is Enum) w.WriteNumberValue(Convert.ToInt64(value));
            else if (value is float) w.WriteNumberValue((float)value);
            else if (value is double) w.WriteNumberValue((double)value);
            else if (value is System.Numerics.BigInteger) w.WriteRawValue(value.ToString());
            else if (value.GetType().IsPrimitive) w.WriteNumberValue(Convert.ToInt64(value));
            else if (value is IList)
            {
                w.WriteStartArray();
                foreach (var item in (IList)value) Write(w, item);
                w.WriteEndArray();
            }
            else
            {
                w.WriteStartObject();
                foreach (var f in Fields(value.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(value));
                }
                w.WriteEndObject();
            }
        }

        public static T FromJson<T>(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                // Any type may be the root here, arrays and primitives included, whereas Unity's
                // JsonUtility accepts only an object at the root.
                return (T)Read(typeof(T), doc.RootElement);
            }
        }

        static object Read(Type type, JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (type == typeof(System.Numerics.BigInteger))
            {
                return System.Numerics.BigInteger.Parse(e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText(), NumberStyles.Float);
            }
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive) return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = e.EnumerateArray().Select(x => Read(element, x)).ToList();
                var list = type.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (var i = 0; i < items.Count; i++)
                {
                    if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
                }
                return list;
            }
            var obj = Activator.CreateInstance(type, true);
            foreach (var f in Fields(type))
            {
                JsonElement v;
                if (e.TryGetProperty(f.Name, out v)) f.SetValue(obj, Read(f.FieldType, v));
            }
            return obj;
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        /// <summary>The folder that holds the bundled files; by default Resources beside the running assembly.</summary>
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            foreach (var ext in new[] { ".json", ".txt" })
            {
                var file = Path.Combine(folder, path + ext);
                // Only text files are found, and they are returned as a TextAsset, so any other T
                // yields null, whereas Unity loads any asset type from the built Resources
                // folders.
                if (File.Exists(file)) return new TextAsset { name = path, text = File.ReadAllText(file) } as T;
            }
            return null;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
        private readonly Task<string> request;
        private string failure;

        public WWW(string url)
        {
            request = Send(client.GetAsync(url, cancel.Token));
        }

        public WWW(string url, byte[] postData)
        {
            request = Send(client.PostAsync(url, new ByteArrayContent(postData), cancel.Token));
        }

        async Task<string> Send(Task<HttpResponseMessage> call)
        {
            try
            {
                var response = await call;
                if (!response.IsSuccessStatusCode) failure = ((int)response.StatusCode) + " " + response.ReasonPhrase;
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                failure = ex.Message;
                return "";
            }
        }

        public bool isDone { get { return request.IsCompleted; } }
        public string text { get { return isDone ? request.Result : ""; } }
        public string error { get { return isDone ? failure : null; } }
        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }
}
