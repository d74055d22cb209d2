using System.Collections.Generic;
using Azure.Storage.Blobs;
using Newtonsoft.Json;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace MITEMEX.Utils {
    public class HardCodedHandler {
        private readonly Dictionary<string, string> _hardCodedValues = new Dictionary<string, string>();

        public HardCodedHandler(string firmId) {
            try {
                var containerClient = new BlobContainerClient(Properties.Settings.Default.TaxprepPlusSAS, "misc");
                var blobText = Azure.AzureUtils.GetBlobText(containerClient, "hardcoded_values.json");
                if (blobText != null) {
                    var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, HardCodedValue>>(blobText,
                        new JsonSerializerSettings {
                            TypeNameHandling = TypeNameHandling.None //Security on deserializing objects has a high priority than rest of the assembly
                        });
                    if (jsonObject.ContainsKey(firmId)) _hardCodedValues = jsonObject[firmId].HardCodedValues;
                }
            }
            catch {
                //ignore
            }
        }

        public string ResolveValue(string keyName, string defaultValue) {
            return _hardCodedValues.TryGetValue(keyName, out var value) ? value : defaultValue;
        }

        public static string ResolveValue(string firmId, string keyName, string defaultValue) {
            var instance = new HardCodedHandler(firmId);
            return instance.ResolveValue(keyName, defaultValue);
        }

        private class HardCodedValue {
            [JsonProperty("comment")] public string Comment { get; set; }
            [JsonProperty("hardCodedValues")] public Dictionary<string, string> HardCodedValues { get; set; }
        }
    }
}
