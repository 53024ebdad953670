// Stand-in for MiniJSON (MiniJSON.Json): a JSON reader and writer (over Newtonsoft.Json) whose values
// are Dictionary<string, object>, List<object>, string, long, double, bool and null.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>The value of the JSON text, or null when the text is null or not valid JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                var reader = new JsonTextReader(new StringReader(json))
                {
                    DateParseHandling = DateParseHandling.None,
                    FloatParseHandling = FloatParseHandling.Double
                };
                if (!reader.Read())
                {
                    return null;
                }
                object value = Read(reader);
                return reader.Read() ? null : value;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        static object Read(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var obj = new Dictionary<string, object>();
                    while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                    {
                        string key = (string)reader.Value;
                        reader.Read();
                        obj[key] = Read(reader);
                    }
                    return obj;
                case JsonToken.StartArray:
                    var list = new List<object>();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        list.Add(Read(reader));
                    }
                    return list;
                case JsonToken.Integer:
                    // Integers beyond long come back as double.
                    return reader.Value is long ? reader.Value : double.Parse(reader.Value.ToString(), CultureInfo.InvariantCulture);
                default:
                    return reader.Value;
            }
        }
    }
}
