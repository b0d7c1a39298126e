/*
 * Loads and stores one text per section, key and user id in a settings table, through the shared
 * context connection with parameters. Load leaves TextData empty when no row is found. GetSetting
 * and AddUpdateSetting work on named JSON values in a dictionary parsed lazily from TextData, and
 * AddUpdateSetting serializes the whole dictionary back into TextData. Save replaces the stored
 * row by deleting and re-inserting it, so changes reach the database only through Save.
 */
using System;
using Pelbenor.Common.HelpLib;
using System.Collections.Generic;
using AdoWrapper;
using Newtonsoft.Json;
using Pelbenor.BizFactory;

namespace Pelbenor.Common.Settings
{
    /// <summary>
    /// A stored setting: one text (TextData) per section and key, for the client (c..PelbenorSettings) or
    /// for all clients (GetGlobal: a..PelbenorSettings), shared or per user (UserId 0 is shared). Named
    /// values inside the text (GetSetting/AddUpdateSetting) are kept as JSON.
    /// </summary>
    public class GSettings
    {
        /// <summary>
        /// Still carries the unresolved prefix (c.. or a..); TranslateSql resolves it for the
        /// client and year when a command runs.
        /// </summary>
        private readonly string _table;
        /// <summary>
        /// Cache of the named values, parsed from TextData on first use and not parsed again when
        /// TextData is set later.
        /// </summary>
        private Dictionary<string, string> _values;

        private GSettings(string table, string section, string key, int userId)
        {
            _table = table;
            Section = section;
            Key = key;
            UserId = userId;
        }

        public string Section { get; }
        public string Key { get; }
        public int UserId { get; private set; }
        public string TextData { get; set; } = "";

        /// <summary>
        /// Without perUser the shared row (user 0) is read; with it, the current user's id as read
        /// by ToInt.
        /// </summary>
        public static GSettings Get(string section, string key, bool perUser = false)
            => Get(section, key, perUser ? PelbenorContextSingleton.Get().CurrentUserId.ToInt() : 0);

        public static GSettings Get(string section, string key, int userId) => Load("c..PelbenorSettings", section, key, userId);

        public static GSettings GetGlobal(string section, string key, int userId) => Load("a..PelbenorSettings", section, key, userId);

        public T GetSetting<T>(string name, T defaultValue)
        {
            if (!Values.TryGetValue(name, out string json))
                return defaultValue;
            try
            {
                // Each value is its own JSON text: AddUpdateSetting("Width", 800) stores "800",
                // which reads back here as 800 for an int T; a value that doesn't fit T gives
                // defaultValue.
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void AddUpdateSetting(string name, object value, bool saveNow = false)
        {
            Values[name] = JsonConvert.SerializeObject(value);
            // The whole dictionary is serialized again, so TextData holds every name, e.g.
            // {"Width":"800"}.
            TextData = JsonConvert.SerializeObject(Values);
            if (saveNow)
                Save();
        }

        /// <summary>Writes the text; with a user id, as that user's setting.</summary>
        public void Save(int? userId = null)
        {
            // A given user id stays in UserId for later saves.
            UserId = userId ?? UserId;
            var context = PelbenorContextSingleton.Get();
            // Delete then insert in one command replaces any existing row for the same section,
            // key and user.
            var cmd = new AdoCommand(context.GetConnection())
            {
                CommandText = context.TranslateSql($"DELETE FROM {_table} WHERE Section = @section AND SettingKey = @key AND UserId = @user; " +
                    $"INSERT INTO {_table} (Section, SettingKey, UserId, TextData) VALUES (@section, @key, @user, @text)")
            };
            cmd.AddParameter("@section", Section, adoDataType.VARCHAR, 100);
            cmd.AddParameter("@key", Key, adoDataType.VARCHAR, 100);
            cmd.AddParameter("@user", UserId, adoDataType.INTEGER, 4);
            // Size follows the text length, at least 1 so an empty text doesn't declare a
            // zero-length parameter.
            cmd.AddParameter("@text", TextData, adoDataType.VARCHAR, Math.Max(TextData.Length, 1));
            if (!cmd.Execute())
                throw new InvalidOperationException("Kunne ikke lagre innstilling " + Section + "/" + Key + ": " + cmd.LastError);
        }

        private Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    try
                    {
                        // Empty TextData deserializes to null, and text that isn't JSON lands in
                        // the catch; both fall through to a new empty dictionary, which the next
                        // AddUpdateSetting writes over the old text.
                        _values = JsonConvert.DeserializeObject<Dictionary<string, string>>(TextData);
                    }
                    catch (JsonException)
                    {
                    }
                    _values = _values ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                return _values;
            }
        }

        private static GSettings Load(string table, string section, string key, int userId)
        {
            var setting = new GSettings(table, section, key, userId);
            var context = PelbenorContextSingleton.Get();
            var cmd = new AdoCommand(context.GetConnection())
            {
                CommandText = context.TranslateSql($"SELECT TextData FROM {table} WHERE Section = @section AND SettingKey = @key AND UserId = @user")
            };
            cmd.AddParameter("@section", section, adoDataType.VARCHAR, 100);
            cmd.AddParameter("@key", key, adoDataType.VARCHAR, 100);
            cmd.AddParameter("@user", userId, adoDataType.INTEGER, 4);
            System.Data.DataSet ds = null;
            // A failed query or no row leaves TextData as "", so a new setting starts empty.
            if (cmd.ExecuteQuery(ref ds) && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                setting.TextData = Convert.ToString(ds.Tables[0].Rows[0][0]);
            return setting;
        }
    }
}
