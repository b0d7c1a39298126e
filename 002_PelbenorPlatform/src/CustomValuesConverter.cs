/*
 * Json.NET converter for CustomValues: writing walks the value's Fields with an empty action and
 * writes nothing, and reading returns null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform
{
    public class CustomValuesConverter : JsonConverter<CustomValues>
    {

        public override void WriteJson(JsonWriter writer, CustomValues value, JsonSerializer serializer)
        {
            value.Fields.ForEach(f =>
            {
                
            });
        }

        public override CustomValues ReadJson(JsonReader reader, Type objectType, CustomValues existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return null;
        }
    }
}
