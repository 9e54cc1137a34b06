// Stands in for the C# port of the javax.json API (builders, reader and values) used by the ads, IAP and notification code.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace javax.json
{
    public abstract class JsonValue
    {
        internal abstract JToken Token { get; }

        internal static JsonValue Wrap(JToken token)
        {
            switch (token)
            {
                case null: return null;
                case JObject o: return new JsonObject(o);
                case JArray a: return new JsonArray(a);
                // Strings, booleans and nulls also come back as JsonNumber here, whereas
                // javax.json gives a JsonString or its fixed TRUE, FALSE and NULL values.
                default: return new JsonNumber((JValue)token);
            }
        }

        public string toString() => Token.ToString(Formatting.None);
        public override string ToString() => toString();
    }

    public class JsonObject : JsonValue
    {
        readonly JObject obj;
        internal JsonObject(JObject obj) { this.obj = obj; }
        internal override JToken Token => obj;

        public bool containsKey(string key) => obj.ContainsKey(key);
        public int getInt(string key) => (int)obj[key];
        /// <summary>
        /// A missing key gives null in this stub, unlike javax.json, which throws
        /// NullPointerException.
        /// </summary>
        public string getString(string key) => (string)obj[key];
        public bool getBoolean(string key) => (bool)obj[key];
        public JsonObject getJsonObject(string key) => (JsonObject)Wrap(obj[key]);
        public JsonArray getJsonArray(string key) => (JsonArray)Wrap(obj[key]);
        public JsonNumber getJsonNumber(string key) => (JsonNumber)Wrap(obj[key]);
    }

    public class JsonArray : JsonValue
    {
        readonly JArray arr;
        internal JsonArray(JArray arr) { this.arr = arr; }
        internal override JToken Token => arr;

        /// <summary>Wraps each element as {"obj": element}, as the port does.</summary>
        public JsonArray(ArrayList list)
        {
            arr = new JArray();
            foreach (var item in list)
                arr.Add(new JObject { ["obj"] = item is JsonValue v ? v.Token : JToken.FromObject(item) });
        }

        public int size() => arr.Count;
        public JsonObject getJsonObject(int index) => (JsonObject)Wrap(arr[index]);
        public JsonArray getJsonArray(int index) => (JsonArray)Wrap(arr[index]);
        public string getString(int index) => (string)arr[index];
        public JsonNumber getJsonNumber(int index) => (JsonNumber)Wrap(arr[index]);
    }

    /// <summary>Any scalar value (number, string, boolean, null).</summary>
    public class JsonNumber : JsonValue
    {
        readonly JValue val;
        internal JsonNumber(JValue val) { this.val = val; }
        internal override JToken Token => val;

        public long longValue() => (long)val;
    }

    public class JsonBuilderFactory
    {
        public JsonObjectBuilder createObjectBuilder() => new JsonObjectBuilder();
        public JsonArrayBuilder createArrayBuilder() => new JsonArrayBuilder();
    }

    public class JsonObjectBuilder
    {
        readonly JObject obj = new JObject();

        JsonObjectBuilder Put(string name, JToken value)
        {
            obj[name] = value;
            return this;
        }

        public JsonObjectBuilder add(string name, string value) => Put(name, value);
        public JsonObjectBuilder add(string name, int value) => Put(name, value);
        public JsonObjectBuilder add(string name, long value) => Put(name, value);
        public JsonObjectBuilder add(string name, bool value) => Put(name, value);
        public JsonObjectBuilder add(string name, JsonValue value) => Put(name, value?.Token.DeepClone());
        public JsonObject build() => new JsonObject((JObject)obj.DeepClone());
    }

    public class JsonArrayBuilder
    {
        readonly JArray arr = new JArray();

        public JsonArrayBuilder add(string value) { arr.Add(value); return this; }
        public JsonArrayBuilder add(long value) { arr.Add(value); return this; }
        public JsonArrayBuilder add(JsonValue value) { arr.Add(value?.Token.DeepClone()); return this; }
        public JsonArray build() => new JsonArray((JArray)arr.DeepClone());
    }

    public class JsonReader
    {
        readonly string text;
        JsonReader(string text) { this.text = text; }

        public static JsonReader createReader(string text) => new JsonReader(text);

        public JsonObject readObject()
        {
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            return new JsonObject(JsonConvert.DeserializeObject<JObject>(text, settings) ?? throw new JsonReaderException("No JSON object to read"));
        }
    }
}
