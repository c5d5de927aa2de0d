using Newtonsoft.Json;

namespace RenmeLin.response {

    /// <summary>
    /// Base of the account server's answers: the JSON text fills a response's public fields.
    /// </summary>
    abstract class AbstractResponse {

        public static string STATUS_SUCCESS = "success";

        public static T Parse<T>(string json) where T : AbstractResponse {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
