/*
 * Lets Json.NET store Unity Vector3 values as plain objects of three numbers. WriteJson emits x, y
 * and z in that order. ReadJson loads the whole object and rebuilds the vector from those three
 * keys, so any other properties in the object are skipped.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quavinix
{
    /// <summary>
    /// Reads and writes a Vector3 as {"x":..,"y":..,"z":..} (only its components, none of its derived properties).
    /// </summary>
    public class Vector3Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector3);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JObject.Load consumes the entire object from the reader, and a component missing
            // from it comes back as 0.
            JObject obj = JObject.Load(reader);
            return new Vector3(obj.Value<float>("x"), obj.Value<float>("y"), obj.Value<float>("z"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Vector3 v = (Vector3)value;
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(v.x);
            writer.WritePropertyName("y");
            writer.WriteValue(v.y);
            writer.WritePropertyName("z");
            writer.WriteValue(v.z);
            writer.WriteEndObject();
        }
    }
}
