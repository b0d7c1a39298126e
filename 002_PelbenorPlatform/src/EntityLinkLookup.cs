/*
 * Maps a table name plus a local key to a platform ID, and records each new mapping in the
 * PlatformEntityLink table. A static list of models, filled by AddRegister, says which platform
 * model and lookup field answer each table name. GetWebKey lowercases the table name and first
 * checks an in-memory dictionary for that table. The dictionary is loaded from the database the
 * first time the table is used. On a miss it asks the session, writes the link to the table if the
 * answer is positive, and caches the answer, including 0.
 */
using AdoWrapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Platform.Helpers;

namespace Pelbenor.Platform
{
    public class EntityLinkLookup
    {
        /// <summary>
        /// Intern lookup tabell for PlatformEntityLinks. Opphav i V3-key og ID fra platform
        /// </summary>
        private Dictionary<String, Dictionary<String,int>> _lookupDictionaries;
        private Mapping.DBTableMapper<PlatformEntityLink> _tableMapper;
        private PlatformSession _session;        
        /// <summary>
        /// Static, so registrations are shared by every instance and must be made before lookups;
        /// an unregistered table name always resolves to 0.
        /// </summary>
        private static List<ModelInfo> s_Models;

        public EntityLinkLookup(PlatformSession session)
        {
            _session = session;
            _lookupDictionaries = new Dictionary<string, Dictionary<string, int>>();
            _tableMapper = new DBTableMapper<PlatformEntityLink>();
        }

        /// <summary>
        /// Denne vil brukt til å laste ned verdier som må til for å regne den web keyen.
        /// Eksempel at vi ønsker mails. Da vil denne lage et register for mail med lookupfelt V3MailId
        /// som ble LocalStringId lagret på serveren. v3Id er platform V3MailId som vi må manuelt men 
        /// sette inn fra selger. 
        /// </summary>
        public static void AddRegister(string platformModelName, string platformLookupField, string v3TableName, bool isLookupFieldAphaNumeric = false)
        {
            if( string.IsNullOrEmpty(platformModelName ) ) throw new ArgumentException(nameof(platformModelName));
            if( string.IsNullOrEmpty( platformLookupField ) ) throw new ArgumentException(nameof(platformLookupField));
            if( string.IsNullOrEmpty( v3TableName ) ) throw new ArgumentException(nameof(v3TableName));

            // Lowercased because GetWebKey lowercases its table name before matching against
            // V3TableName.
            var tableName = v3TableName.ToLower();
            if(s_Models == null)
            {
                s_Models = new List<ModelInfo>();
            }

            // Only the first registration for a table name counts; later calls with the same table
            // name are ignored even if their model or field differ.
            if(s_Models.Any(m => m.V3TableName == tableName) == false)
            {
                s_Models.Add(new ModelInfo(platformModelName, platformLookupField, tableName, isLookupFieldAphaNumeric));
            }
        }

        public async Task<int> GetWebKey( String tableName, String V3Key)
        {
            return await SearchWebKey(tableName?.ToLower(), V3Key, false);
        }

        public async Task<int> GetWebKey( String tableName, Int32 V3Key)
        {
            // Zero is rejected here, since AddLinkToCache stores 0 as the LocalID when a numeric
            // key cannot be parsed.
            if (V3Key == 0) throw new ArgumentException(nameof(V3Key));

            return await SearchWebKey(tableName?.ToLower(), V3Key.ToString(), true);
        }

        /// <summary>
        /// Example: GetWebKey("Mail", 42) gives table "mail" and key "42". If "42" is not cached
        /// and the session returns 1234, a row (mail, LocalID 42, LocalStringID "", WebID 1234) is
        /// inserted, the cache gets "42"→1234, and 1234 is returned.
        /// </summary>
        private async Task<int> SearchWebKey(string tableName, String V3Key, bool isKeyNumeric)
        {
            if(string.IsNullOrWhiteSpace(tableName))             
                throw new ArgumentException("Tablename missing");            
            if(string.IsNullOrWhiteSpace(V3Key))                            
                throw new ArgumentException("No V3 key given");

            //Hente fra dictionary
            int webID;
            if (GetLookupDictionary(tableName, isKeyNumeric).TryGetValue(V3Key, out webID)) 
                return webID;

            //Lookup the internal id            
            var keyIDFromPlatform = await LookupPlatformID(tableName, V3Key);
            // A null or zero result is cached as 0, so later calls for the same key return 0
            // without asking the platform again for the life of this instance.
            AddLinkToCache(tableName, V3Key, isKeyNumeric, keyIDFromPlatform.HasValue ? keyIDFromPlatform.Value : 0);
            return keyIDFromPlatform.HasValue ? keyIDFromPlatform.Value : 0;
        }

        private async Task<int?> LookupPlatformID(string tableName, string v3Key)
        {
            // Without a session or a registration the result is 0, which then goes into the cache.
            if (_session == null) return 0;
           
            var modelInfo = s_Models?.FirstOrDefault(m => m.V3TableName == tableName);
            if(modelInfo == null )
                return 0;

            return await _session.GetEntityID(modelInfo.PlatformModelName, modelInfo.PlatformLookupFieldName, v3Key, modelInfo.IsLookupAlphaNumeric);           
        }

        #region Privates        
        private void AddLinkToCache( String tableName, String V3Id, bool isV3IDNumeric, Int32 platformID )
        {
            if(string.IsNullOrWhiteSpace(tableName))                
                throw new Exception("AddLink: Tablename is missing");
            if (string.IsNullOrWhiteSpace(V3Id) )
                throw new Exception("AddLink: V3 ID is missing");

            var link = new PlatformEntityLink
            {
                TableName = tableName,
                LocalStringID = isV3IDNumeric ?  "" : V3Id,
                LocalID = isV3IDNumeric ?  PELBENORConvert.ToInt(V3Id, 0) : 0,
                WebID = platformID,
                CreatedDate = DateTime.Now
            };

            // Only positive IDs are written to the database, so cached zeros last only as long as
            // this instance.
            if (platformID > 0)
            {
                _tableMapper.InsertNew(link, "c..PlatformEntityLink");
            }            

            // SearchWebKey has already loaded this table's dictionary, so this check holds
            // whenever the call comes from there.
            if(_lookupDictionaries.ContainsKey(tableName))
                GetLookupDictionary(tableName, isV3IDNumeric).Add(V3Id, platformID);
        }

        private Dictionary<String,int> GetLookupDictionary(string tableName, bool isLocalKeyNumeric)
        {
            // Loading happens once per table per instance. The numeric flag of that first call
            // decides whether keys come from LocalID or LocalStringID. ToDictionary throws if two
            // rows produce the same key.
            if(!_lookupDictionaries.ContainsKey(tableName))
            {
                // Single quotes are doubled because Load appends the filter straight into its SQL.
                var links = PlatformEntityLink.Load($"TableName='{tableName.Replace("'", "''")}'", "ID");
                _lookupDictionaries.Add( tableName, links.ToDictionary(l => isLocalKeyNumeric ? l.LocalID.ToString() : l.LocalStringID, l => l.WebID));
            }

            return _lookupDictionaries[tableName];
        }
        #endregion

       
    }

    /// <summary>
    /// Holds one registration from AddRegister. V3TableName is already lowercased, and
    /// IsLookupAlphaNumeric stays false when the three-argument constructor is used.
    /// </summary>
    internal class ModelInfo
    {
      
        public String PlatformModelName { get; set; }
        public String PlatformLookupFieldName { get; set; }
        public String V3TableName { get; set; }
        public bool IsLookupAlphaNumeric { get; set; }

        public ModelInfo(string platformModelName, string platformLookupFieldName, string v3TableName)
        {
            this.PlatformModelName = platformModelName;
            this.PlatformLookupFieldName = platformLookupFieldName;
            this.V3TableName = v3TableName;
        }

        public ModelInfo(string platformModelName, string platformLookupFieldName, string v3TableName, bool isLookupAlphaNumeric) : this(platformModelName, platformLookupFieldName, v3TableName)
        {
            this.IsLookupAlphaNumeric = isLookupAlphaNumeric;
        }
    }

    #region NumberSeries
    public class NumberSeriesSettings
        {
            public String Description { get; set; }
            public Int32 SeriesTypeID { get; set; }
            public int? SeriesID { get; set; }
        }    
        #endregion
}
