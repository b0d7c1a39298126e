/*
 * Keeps a list of named query strings as one JSON array in a single global settings record
 * ("platform_test", "test_queries", 0). GetStoredQueries reads and deserializes that record,
 * SaveQueries overwrites it with a whole list, and Save appends one query by reading the stored
 * list and writing it back. Each method first checks for a database context: reads fall back to a
 * placeholder entry, and writes throw.
 */
using Newtonsoft.Json;
using Pelbenor.BizFactory;
using Pelbenor.Common.Settings;
using System.Collections.Generic;

namespace Pelbenor.Platform.UI
{
    public class ODataQuery
    {
        public string DisplayName { get; set; }
        public string Query { get; set; }

        public ODataQuery(string displayName, string query)
        {
            DisplayName = displayName;
            Query = query;
        }

        public override string ToString()
        {
            // A null DisplayName gives a fixed label, so ToString never returns null.
            return DisplayName ?? "(navn mangler)";
        }

        public static List<ODataQuery> GetStoredQueries()
        {
            // Without a context the result is a one-item placeholder list with an empty query, not
            // an empty list.
            if (PelbenorContextSingleton.Get().GetV3Context() == null)
                return new List<ODataQuery>(new[] { new ODataQuery("(ingen db forbindelse)", "") });

            var data = GSettings.GetGlobal("platform_test", "test_queries", 0).TextData;
            // Blank or whitespace-only record text gives an empty list instead of going to the
            // deserializer.
            if (string.IsNullOrWhiteSpace(data))
                return new List<ODataQuery>();

            // With no parameterless constructor, Json.NET builds each item through the
            // two-argument constructor, matching its parameters to the JSON property names.
            return JsonConvert.DeserializeObject<List<ODataQuery>>(data);
        }

        public static void SaveQueries(List<ODataQuery> queryList)
        {
            if (PelbenorContextSingleton.Get().GetV3Context() == null)
                throw new System.Exception("Can not save. No db connection");

            GSettings rec = GSettings.GetGlobal("platform_test", "test_queries", 0);
            rec.TextData = JsonConvert.SerializeObject(queryList);
            rec.Save();
        }

        public void Save()
        {
            if (PelbenorContextSingleton.Get().GetV3Context() == null)
                throw new System.Exception("Can not save. No db connection");

            var queryList = GetStoredQueries();
            // Appends with no check for duplicates, so saving the same query twice stores two
            // entries.
            queryList.Add(this);

            GSettings rec = GSettings.GetGlobal("platform_test", "test_queries", 0);
            rec.TextData = JsonConvert.SerializeObject(queryList);
            rec.Save();
        }

    }
}
