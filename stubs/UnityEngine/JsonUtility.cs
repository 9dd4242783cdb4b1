// A stand-in for the Unity engine's JsonUtility: writes and reads an object's public fields,
// handing on to System.Text.Json.
using System;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), Options);
        }

        /// <summary>Text that is not JSON for T throws ArgumentException.</summary>
        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, Options);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, nameof(json), exception);
            }
        }
    }
}
