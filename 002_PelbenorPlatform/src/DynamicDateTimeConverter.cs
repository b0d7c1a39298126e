/*
 * IsoDateTimeConverter that reads and writes dates in the format string passed to its constructor.
 */
using System;

using Newtonsoft.Json.Converters;


namespace Pelbenor.Platform
{
    public class DynamicDateTimeConverter: IsoDateTimeConverter
    {
        public DynamicDateTimeConverter(String format)
        {
            this.DateTimeFormat = format;
        }
    }
}
