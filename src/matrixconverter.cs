/*
 * A Newtonsoft.Json converter that writes a Unity Matrix4x4 as a JSON object and reads such
 * objects back. The object holds the assembly-qualified type name under "$type" and one number per
 * element, keyed by the row digit followed by the column digit. CanConvert limits the converter to
 * Matrix4x4, which as a struct matches only itself.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TeldaLin
{
    public class MatrixConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject jo = new JObject();
            // ReadJson ignores this type name and reads only the 16 element keys.
            jo.Add("$type", value.GetType().AssemblyQualifiedName);
            
            Matrix4x4 m = (Matrix4x4)value;
            // Key "03" is row 0, column 3, which in a Unity transform matrix holds the x
            // translation.
            jo.Add("00", m[0, 0]);
            jo.Add("01", m[0, 1]);
            jo.Add("02", m[0, 2]);
            jo.Add("03", m[0, 3]);

            jo.Add("10", m[1, 0]);
            jo.Add("11", m[1, 1]);
            jo.Add("12", m[1, 2]);
            jo.Add("13", m[1, 3]);

            jo.Add("20", m[2, 0]);
            jo.Add("21", m[2, 1]);
            jo.Add("22", m[2, 2]);
            jo.Add("23", m[2, 3]);

            jo.Add("30", m[3, 0]);
            jo.Add("31", m[3, 1]);
            jo.Add("32", m[3, 2]);
            jo.Add("33", m[3, 3]);

            jo.WriteTo(writer, serializer.Converters.ToArray());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            // Starting from identity has no effect on the result, since all 16 elements are
            // overwritten below.
            Matrix4x4 m = Matrix4x4.identity;
            m[0, 0] = (float)jo.GetValue("00");
            m[0, 1] = (float)jo.GetValue("01");
            m[0, 2] = (float)jo.GetValue("02");
            m[0, 3] = (float)jo.GetValue("03");
            
            m[1, 0] = (float)jo.GetValue("10");
            m[1, 1] = (float)jo.GetValue("11");
            m[1, 2] = (float)jo.GetValue("12");
            m[1, 3] = (float)jo.GetValue("13");
            
            m[2, 0] = (float)jo.GetValue("20");
            m[2, 1] = (float)jo.GetValue("21");
            m[2, 2] = (float)jo.GetValue("22");
            m[2, 3] = (float)jo.GetValue("23");
            
            m[3, 0] = (float)jo.GetValue("30");
            m[3, 1] = (float)jo.GetValue("31");
            m[3, 2] = (float)jo.GetValue("32");
            m[3, 3] = (float)jo.GetValue("33");
            
            return m;
        }
        
        public override bool CanConvert(Type objectType)
        {
            return typeof(Matrix4x4).IsAssignableFrom(objectType);
        }
    }
}
