/*
 * A read-only Json.NET converter that walks the reader's tokens recursively and builds nested
 * dictionaries, lists and primitive values from them. ReadJson saves the reader's
 * DateParseHandling, turns it off for the walk and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Reads JSON into plain values: objects as Dictionary&lt;string, object&gt;, arrays as
/// List&lt;object&gt;, whole numbers as long, others as double, strings (dates too) as string.
/// </summary>
public class NestedDictionaryConverter : JsonConverter
{
    public override bool CanWrite
    {
        get { return false; }
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Dictionary<string, object>) || objectType == typeof(IDictionary<string, object>)
            || objectType == typeof(List<object>) || objectType == typeof(object);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        DateParseHandling dates = reader.DateParseHandling;
        // With date parsing off, Json.NET yields date-like text as a String token, which the
        // default case returns unchanged.
        reader.DateParseHandling = DateParseHandling.None;
        object value = ReadValue(reader);
        reader.DateParseHandling = dates;
        return value;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    private static object ReadValue(JsonReader reader)
    {
        // Skips comments that come before the value itself.
        while (reader.TokenType == JsonToken.Comment)
        {
            reader.Read();
        }
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                var dictionary = new Dictionary<string, object>();
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    if (reader.TokenType == JsonToken.Comment)
                    {
                        continue;
                    }
                    // Inside an object each non-comment token here is a property name. The reader
                    // then moves to the value, and ReadValue leaves it on that value's last token
                    // for the loop's next Read.
                    string key = (string)reader.Value;
                    reader.Read();
                    // A repeated key keeps its last value.
                    dictionary[key] = ReadValue(reader);
                }
                return dictionary;
            case JsonToken.StartArray:
                var list = new List<object>();
                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                {
                    if (reader.TokenType != JsonToken.Comment)
                    {
                        list.Add(ReadValue(reader));
                    }
                }
                return list;
            case JsonToken.Integer:
                // Any Integer token value that is not a long is returned as a double.
                return reader.Value is long ? reader.Value : Convert.ToDouble(reader.Value);
            default:
                return reader.Value;
        }
    }
}
