using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace TeldaLin
{
    public static class Serialization
    {
        /// <summary>
        /// TypeNameHandling.Objects writes "$type" on every object, so List&lt;ISerializable&gt;
        /// entries come back as their concrete types.
        /// </summary>
        public static readonly JsonSerializerSettings ConverterSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new ContractResolver(),
            TypeNameHandling = TypeNameHandling.Objects,
        };
        
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(ConverterSettings);
    }
}
