/*
 * Generic wrapper whose single value serializes under the JSON key "data".
 */
using UniversalCommunicatorClientLibrary;
using Newtonsoft.Json;

namespace UniversalCommunicatorPlugin.App.Models
{
    public class OrderExternalData<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
