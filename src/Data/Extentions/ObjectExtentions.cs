using Data.Helpers;
using System.Text.Json;

namespace Data.Extentions
{
    public static class ObjectExtentions
    {
        public static T Deserialize<T>(this object obj)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(obj, JsonHelper.JsonSerializerOptions), JsonHelper.JsonSerializerOptions);
        }
    }
}
