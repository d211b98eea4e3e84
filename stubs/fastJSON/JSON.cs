// Stand-in for fastJSON's JSON class: serialization handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace fastJSON
{
    public static class JSON
    {
        public static string ToJSON(object obj) => JsonConvert.SerializeObject(obj);
    }
}
