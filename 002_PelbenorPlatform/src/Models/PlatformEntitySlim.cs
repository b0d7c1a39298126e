/*
 * Lightweight triple of ID, name and number. NumberValueNumeric converts the untyped NumberValue
 * through PELBENORConvert.ToInt and stays out of JSON.
 */
using Newtonsoft.Json;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform.Models
{
    public class PlatformEntitySlim
    {
        public int ID { get; set; }
        public string NameValue { get; set; }
        public object NumberValue { get; set; }


        [JsonIgnore]
        public int NumberValueNumeric => PELBENORConvert.ToInt(NumberValue);

    }
}
