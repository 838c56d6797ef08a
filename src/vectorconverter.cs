/*
 * A Newtonsoft.Json converter for Unity's Vector2, Vector3, Vector4 and Quaternion. ReadJson loads
 * the JSON object and picks the constructor from the requested type, taking the components from
 * the keys x, y, z and w.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TeldaLin
{
    public partial class VectorConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            // The requested type decides which keys are read, not the JSON content; any extra keys
            // are ignored.
            if (objectType == typeof(Vector2))
            {
                return new Vector2((float)jo.GetValue("x"), (float)jo.GetValue("y"));
            }
            if (objectType == typeof(Vector3))
            {
                return new Vector3((float)jo.GetValue("x"), (float)jo.GetValue("y"), (float)jo.GetValue("z"));
            }
            if (objectType == typeof(Vector4))
            {
                return new Vector4((float)jo.GetValue("x"), (float)jo.GetValue("y"), (float)jo.GetValue("z"), (float)jo.GetValue("w"));
            }
            if (objectType == typeof(Quaternion))
            {
                // The quaternion is read from its raw x, y, z and w components, not from Euler
                // angles.
                return new Quaternion((float)jo.GetValue("x"), (float)jo.GetValue("y"), (float)jo.GetValue("z"), (float)jo.GetValue("w"));
            }
            // Any other requested type gets a zero Vector3. When the converter is chosen through
            // CanConvert, other types do not reach this line.
            return new Vector3(0.0f, 0.0f, 0.0f);
        }
        
        /// <summary>
        /// All four types are structs, so only they themselves match.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(Vector2).IsAssignableFrom(objectType) || typeof(Vector3).IsAssignableFrom(objectType) ||
                   typeof(Vector4).IsAssignableFrom(objectType) || typeof(Quaternion).IsAssignableFrom(objectType);
        }
    }
}
