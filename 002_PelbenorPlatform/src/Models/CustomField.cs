/*
 * Custom field models: CustomField carries a name, model ID, data type and nullability, with its
 * Value kept out of JSON, and CustomValues wraps a list of them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Pelbenor.Platform.Models
{
    public class CustomField
    {
        [JsonIgnore]
        public object Value { get; set; }

        public string Name { get; set; }
        public int ModelID { get; set; }
        public string DataType { get; set; }
        public bool Nullable { get; set; }
    }

    public class CustomValues
    {
        public List<CustomField> Fields { get; set; }
    }
}
