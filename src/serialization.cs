using System;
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
        /// entries come back as their concrete types; on read only the game's own types are bound.
        /// </summary>
        public static readonly JsonSerializerSettings ConverterSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new ContractResolver(),
            TypeNameHandling = TypeNameHandling.Objects,
            SerializationBinder = new GameTypesBinder(),
        };

        /// <summary>
        /// A "$type" from a file names a type of this assembly, or reading the file fails.
        /// </summary>
        class GameTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != typeof(Serialization).Assembly.GetName().Name)
                    throw new JsonSerializationException("Type not allowed in a track: " + typeName);
                return base.BindToType(assemblyName, typeName);
            }
        }
        
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(ConverterSettings);
    }
}
