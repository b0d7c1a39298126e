/*
 * Pairs a generic table prefix with the context-specific prefix that ReplacePrefixes swaps in for
 * it.
 */
namespace Pelbenor.Mapping.Data
{
    public struct PrefixMapping
    {
        public string GenericPrefix { get; }

        public string ContextPrefix { get; }
        

        public PrefixMapping(string genericPrefix, string contextPrefix)
        {
            GenericPrefix = genericPrefix;
            ContextPrefix = contextPrefix;
        }
    }
}
