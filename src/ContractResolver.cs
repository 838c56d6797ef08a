using System;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Json.NET contracts for saved tracks: vectors and quaternions go through VectorConverter,
    /// matrices through MatrixConverter; every other type is handled as by default.
    /// </summary>
    public class ContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            if (objectType == typeof(Vector2) || objectType == typeof(Vector3) ||
                objectType == typeof(Vector4) || objectType == typeof(Quaternion))
            {
                contract.Converter = new VectorConverter();
            }
            else if (objectType == typeof(Matrix4x4))
            {
                contract.Converter = new MatrixConverter();
            }

            return contract;
        }
    }
}
