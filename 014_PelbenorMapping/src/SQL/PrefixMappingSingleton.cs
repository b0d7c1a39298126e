/*
 * Rewrites generic table prefixes in SQL text, such as "y..", into database-specific prefixes
 * built from a client number and a year. One shared instance holds either explicitly set mappings
 * or, when none are set, mappings built from PelbenorContextSingleton on every read.
 * ReplacePrefixes first passes the target prefixes to the table lookup, then scans the SQL for
 * each generic prefix. It swaps a prefix only where the word following it is a known table name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;

namespace Pelbenor.Mapping.SQL
{
    public class PrefixMappingSingleton
    {
        /// <summary>
        /// The same lookup instance serves every ReplacePrefixes call on the singleton.
        /// </summary>
        private readonly TableNameLookup _tableLookup = new TableNameLookup();

        private List<PrefixMapping> _mappings;

        public List<PrefixMapping> Mappings
        {
            get
            {
                // Nothing is cached: each read without explicit mappings builds a fresh list from
                // the context, or returns null when client or year is 0.
                if (_mappings == null)
                    return GetContextMapping();

                return _mappings;
            }
            set
            {
                _mappings = value;
            }
        }

        private static readonly PrefixMappingSingleton _instance = new PrefixMappingSingleton();
        public static PrefixMappingSingleton Get()
        {
            return _instance;
        }

        public void SetDefaultPelbenorPrefixes(int client, int year)
        {
            _mappings = GetPelbenorDefaultPrefixes(client, year);
        }

        public List<PrefixMapping> GetPelbenorDefaultPrefixes(int client, int year)
        {
            // Year must be 1 through 2100 and client positive; for example client 5 and year 2020
            // map "y.." to " pelbenor_5_2020..".
            if (year <= 0 || year > 2100)
                throw new ArgumentException($"{year} is a invalid year");
            if (client <= 0)
                throw new ArgumentException($"{client} is a invalid client number");

            // V3 format:
            return new List<PrefixMapping>
            {
                new PrefixMapping("c..", $" pelbenor_{client}.."),
                new PrefixMapping("t..", $" unit_{client}.."),
                new PrefixMapping("ty..", $" unit_{client}_{year}.."),
                new PrefixMapping("y..", $" pelbenor_{client}_{year}.."),
                new PrefixMapping("e..", $" unie_{client}.."),
                new PrefixMapping("m..", $" utool.."),
                new PrefixMapping("a..", $" uniadmin.."),
            };
        }

        public string ReplacePrefixes(string sql, List<PrefixMapping> instanceMappings, IPelbenorDBConnection connection)
        {
            var replacedSql = sql;
            if (string.IsNullOrWhiteSpace(replacedSql))
                return replacedSql;

            var prefixMappings = instanceMappings ?? Mappings;
            if(prefixMappings.IsNullOrEmplty())
                return replacedSql;

            // Target prefixes are passed without their trailing dots, leading space included, e.g.
            // " pelbenor_5_2020".
            _tableLookup.AddFromDataBase(prefixMappings.Select(m => m.ContextPrefix.Replace("..", "")), connection);
            // Begynner med den største til minst:
            foreach (var prefix in prefixMappings.OrderByDescending(p => p.GenericPrefix.Length))
            {
                // Matching ignores case, so "Y.." matches too. Longest-first order matters because
                // "ty.." contains "y..": handled first, "ty..orders" becomes "
                // unit_5_2020..orders", whereas "y.." first would produce "t
                // pelbenor_5_2020..orders".
                var idx = replacedSql.IndexOf(prefix.GenericPrefix, StringComparison.OrdinalIgnoreCase);
                while (idx >= 0)
                {
                    // For "select * from y..orders o", idx moves past "y.." to the start of
                    // "orders". FirstSeparatorChar on "orders o" returns 6, so the name is
                    // "orders"; with no separator the name runs to the end of the string.
                    idx += prefix.GenericPrefix.Length;
                    var space = replacedSql.Substring(idx).FirstSeparatorChar();
                    if (space == -1)
                        space = replacedSql.Length;
                    else
                        space += idx;
                    var tableName = replacedSql.Substring(idx, space - idx).Trim();

                    // Only recognised table names are rewritten: the generic prefix is cut out and
                    // the context prefix spliced in front of the unchanged table name.
                    if (_tableLookup.IsTableName(tableName))
                        replacedSql = replacedSql.Substring(0, idx - prefix.GenericPrefix.Length) +
                                      prefix.ContextPrefix +
                                      replacedSql.Substring(idx);

                    // The search resumes at space, an index computed before the splice.
                    idx = replacedSql.IndexOf(prefix.GenericPrefix, space, StringComparison.OrdinalIgnoreCase);
                }
            }

            return replacedSql;
        }

        private List<PrefixMapping> GetContextMapping()
        {
            // If either value is 0, the method returns null instead of a mapping list.
            if (PelbenorContextSingleton.Get().Year == 0 || PelbenorContextSingleton.Get().Client == 0)
                return null;

            var year = PelbenorContextSingleton.Get().Year;
            var client = PelbenorContextSingleton.Get().Client;

            // Builds the same list as GetPelbenorDefaultPrefixes but skips its range checks, so a
            // negative client or year passes straight through.
            return new List<PrefixMapping>
            {
                new PrefixMapping("c..", $" pelbenor_{client}.."),
                new PrefixMapping("t..", $" unit_{client}.."),
                new PrefixMapping("ty..", $" unit_{client}_{year}.."),
                new PrefixMapping("y..", $" pelbenor_{client}_{year}.."),
                new PrefixMapping("e..", $" unie_{client}.."),
                new PrefixMapping("m..", $" utool.."),
                new PrefixMapping("a..", $" uniadmin.."),
            };
        }
    }
}
