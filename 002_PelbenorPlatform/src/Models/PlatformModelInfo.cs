/*
 * Describes a platform model by its name, number field, name field, filter and expand property,
 * all set through the constructor.
 */
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform.Models
{
    public class PlatformModelInfo
    {
        public string Name { get; set; }
        public string NumberField { get; set; }
        public string NameField { get; set; }

        public string ExpandProperty { get; set; }
        public string Filter { get; set; }

        /// <summary>
        /// The parameters take filter before expandProp, which is the reverse of the order in which
        /// the properties are declared.
        /// </summary>
        public PlatformModelInfo(string name,string numField,string namefield,string filter,string expandProp)
        {
            this.Name = name;
            this.NumberField = numField;
            this.NameField = namefield;
            this.Filter = filter;
            this.ExpandProperty = expandProp;
        }
    }
}
