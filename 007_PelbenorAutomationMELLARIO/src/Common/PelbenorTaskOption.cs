using System;
using System.Collections.Generic;

namespace Pelbenor.Automation.Common
{
    /// <summary>
    /// A setting of a task: its key, default value, type and text for the scheduler's editor, and
    /// the values offered in a list. The value chosen is kept in the setting "Automation"/task key.
    /// </summary>
    public class PelbenorTaskOption
    {
        public PelbenorTaskOption(string key, object defaultValue)
        {
            Key = key;
            DefaultValue = defaultValue;
        }

        public string Key { get; }
        public object DefaultValue { get; }
        public Type DataType { get; set; }
        public string Description { get; set; }
        public List<string> ValueAlternatives { get; } = new List<string>();

        public void AddValueAlternatives(IEnumerable<string> values)
        {
            ValueAlternatives.AddRange(values);
        }
    }
}
