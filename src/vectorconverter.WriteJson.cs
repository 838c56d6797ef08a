/*
 * Writes Vector2, Vector3, Vector4 and Quaternion values as one JSON object: "$type" holding the
 * value's assembly-qualified type name, then its float components. A value of any other type gets
 * an object holding only "$type". The object is built as a JObject and written out with the
 * serializer's own converters passed along.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TeldaLin
{
    public partial class VectorConverter
    {
        /// <summary>
        /// Writes "$type" and x, y[, z[, w]] like MatrixConverter.WriteJson, so ReadJson reads it back.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject jo = new JObject();
            jo.Add("$type", value.GetType().AssemblyQualifiedName);

            if (value is Vector2 v2)
            {
                jo.Add("x", v2.x);
                jo.Add("y", v2.y);
            }
            else if (value is Vector3 v3)
            {
                jo.Add("x", v3.x);
                jo.Add("y", v3.y);
                jo.Add("z", v3.z);
            }
            else if (value is Vector4 v4)
            {
                jo.Add("x", v4.x);
                jo.Add("y", v4.y);
                jo.Add("z", v4.z);
                jo.Add("w", v4.w);
            }
            else if (value is Quaternion q)
            {
                jo.Add("x", q.x);
                jo.Add("y", q.y);
                jo.Add("z", q.z);
                jo.Add("w", q.w);
            }

            jo.WriteTo(writer, serializer.Converters.ToArray());
        }
    }
}
