using Newtonsoft.Json;

namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// JSON text of values and values of JSON text, with Newtonsoft's default settings, as the
    /// server and the saved screen states use them.
    /// </summary>
    public static class JsonExtensions
    {
        public static string JsonSerialize(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T JsonDeserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
