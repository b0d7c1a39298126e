// Stands in for the web platform's REST API and its sign-in. This file: the data the stand-in holds
// (companies and, per company, one list of JSON entities per route word), POST/PUT with the rules the
// platform applies on save, and the `?action=` calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Store
    {
        /// <summary>Property or model names that name another list.</summary>
        public static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["subaccount"] = "accounts", ["info"] = "businessrelations", ["businessrelationinfo"] = "businessrelations",
            ["businessrelation"] = "businessrelations", ["vatjournalentrypost"] = "journalentrylines", ["frombankaccount"] = "bankaccounts",
            ["tobankaccount"] = "bankaccounts", ["invoiceaddress"] = "addresses", ["numberseries"] = "number-series", ["vattype"] = "vattypes",
        };

        /// <summary>Numbers that must be unique within a list (dimension5..10 use Number).</summary>
        static readonly Dictionary<string, string> Unique = new Dictionary<string, string>
        {
            ["accounts"] = "AccountNumber", ["customers"] = "CustomerNumber", ["products"] = "PartName", ["projects"] = "ProjectNumber",
            ["departments"] = "DepartmentNumber", ["employees"] = "EmployeeNumber", ["orders"] = "OrderNumber",
        };

        readonly string _file;
        public readonly JObject Root;

        static Store() { for (int i = 5; i <= 10; i++) Unique["dimension" + i] = "Number"; }

        public Store(string file)
        {
            _file = file;
            Root = file != null && File.Exists(file) ? (JObject)Program.ParseJson(File.ReadAllText(file)) : new JObject();
            Ensure<JArray>(Root, "companies");
            Ensure<JObject>(Root, "data");
        }

        public JArray Companies => (JArray)Root["companies"];

        public void AddCompany(string key, string name, string orgNumber)
        {
            if (Companies.All(c => (string)c["Key"] != key))
                Companies.Add(new JObject { ["ID"] = Companies.Count + 1, ["Key"] = key, ["Name"] = name, ["OrganizationNumber"] = orgNumber, ["IsTest"] = false });
        }

        /// <summary>The data of a known company, or null.</summary>
        public JObject Company(string key) => Companies.Any(c => (string)c["Key"] == key) ? Ensure<JObject>((JObject)Root["data"], key) : null;

        public void Save() { if (_file != null) File.WriteAllText(_file, Root.ToString(Formatting.Indented)); }

        /// <summary>The list stored under exactly this route word, created on first use.</summary>
        public static JArray List(JObject company, string name) => Ensure<JArray>(company, name);

        /// <summary>The list a model, property or route word names (alias, exact, plural), or an empty one.</summary>
        public static JArray Find(JObject company, string name)
        {
            name = Aliases.TryGetValue(name, out var alias) ? alias : name.ToLowerInvariant();
            var names = new[] { name, name + "s", name + "es", name.EndsWith("y") ? name.Substring(0, name.Length - 1) + "ies" : name };
            return names.Select(n => company[n] as JArray).FirstOrDefault(a => a != null) ?? new JArray();
        }

        /// <summary>Adds a new container when missing (assigning one that already has a parent would store a copy).</summary>
        static T Ensure<T>(JObject o, string name) where T : JContainer, new() => o[name] as T ?? (T)(o[name] = new T());

        public static JObject ById(JArray list, int id) => list.OfType<JObject>().FirstOrDefault(o => (int?)Get(o, "ID") == id);
        public static JToken Get(JObject o, string name) => o?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        public static void Set(JObject o, string name, JToken value)
        {
            var p = o.Property(name, StringComparison.OrdinalIgnoreCase);
            if (p != null) p.Value = value; else o[name] = value;
        }

        public static bool IsEmpty(JToken t) =>
            t == null || t.Type == JTokenType.Null || (t.Type == JTokenType.Integer && (long)t == 0) || (t.Type == JTokenType.String && (string)t == "");

        static int NextId(JObject company, string name)
        {
            var next = Ensure<JObject>(company, "_next");
            return (int)(next[name] = ((int?)next[name] ?? 1) + 1) - 1;
        }

        public JObject Post(JObject company, string entity, JObject body)
        {
            OnSave(company, entity, body, null);
            Set(body, "ID", NextId(company, entity));
            List(company, entity).Add(body);
            return (JObject)body.DeepClone();
        }

        public JObject Put(JObject company, string entity, int id, JObject body)
        {
            var stored = ById(List(company, entity), id) ?? throw new ApiException(404, $"{entity} {id} not found");
            var merged = (JObject)stored.DeepClone();
            foreach (var p in body.Properties()) Set(merged, p.Name, p.Value.DeepClone());
            Set(merged, "ID", id);
            OnSave(company, entity, merged, stored);
            stored.Replace(merged);
            return (JObject)merged.DeepClone();
        }

        /// <summary>What the platform does on save: unique numbers, IDs for nested entities.</summary>
        void OnSave(JObject company, string entity, JObject obj, JObject self)
        {
            if (Unique.TryGetValue(entity, out var u) && !IsEmpty(Get(obj, u)) &&
                List(company, entity).OfType<JObject>().Any(o => o != self && Query.Compare(Query.Plain(Get(o, u)), Query.Plain(Get(obj, u))) == 0))
                throw new ApiException(400, $"{u} {Get(obj, u)} is already in use in {entity}");
            Nest(company, obj);
        }

        /// <summary>IDs for new nested objects and list items; a nested X with a sibling XID is also kept in its own list.</summary>
        void Nest(JObject company, JObject obj)
        {
            foreach (var p in obj.Properties().ToList())
            {
                string listName = Aliases.TryGetValue(p.Name, out var a) ? a : p.Name.ToLowerInvariant();
                if (p.Value is JArray arr)
                {
                    foreach (var item in arr.OfType<JObject>())
                    {
                        if (IsEmpty(Get(item, "ID"))) Set(item, "ID", NextId(company, listName));
                        Nest(company, item);
                    }
                }
                else if (p.Value is JObject child)
                {
                    Nest(company, child);
                    if (obj.Property(p.Name + "ID", StringComparison.OrdinalIgnoreCase) == null)
                    {
                        if (Get(child, "ID") != null && IsEmpty(Get(child, "ID"))) Set(child, "ID", NextId(company, listName));
                        continue;
                    }
                    var list = List(company, listName);
                    var existing = IsEmpty(Get(child, "ID")) ? null : ById(list, (int)Get(child, "ID"));
                    if (existing != null) existing.Replace(child.DeepClone());
                    else
                    {
                        Set(child, "ID", NextId(company, listName));
                        list.Add(child.DeepClone());
                    }
                    Set(obj, p.Name + "ID", Get(child, "ID"));
                }
            }
        }
    }

    /// <summary>The `?action=` calls, one table row each (key "VERB entity action").</summary>
    public static class Actions
    {
        const int PaymentCompleted = 44003;

        static readonly Dictionary<string, Func<Store, JObject, Dictionary<string, string>, string, JToken>> Table =
            new Dictionary<string, Func<Store, JObject, Dictionary<string, string>, string, JToken>>(StringComparer.OrdinalIgnoreCase)
            {
                ["GET banks get-iban-upsert-bank"] = (s, c, q, b) => FromAccountNumber(s, c, q.TryGetValue("bankaccountnumber", out var v) ? v : ""),
                ["GET banks verify-iban-upsert-bank"] = (s, c, q, b) => FromIban(s, c, q.TryGetValue("iban", out var v) ? v : ""),
                ["PUT paymentbatches update-payments-to-completed"] = (s, c, q, b) => CompletePayments(c, b),
            };

        public static JToken Run(Store store, JObject company, string verb, string entity, string action, Dictionary<string, string> q, string body)
        {
            if (!Table.TryGetValue($"{verb} {entity} {action}", out var run)) throw new ApiException(400, $"Unknown action {action} for {verb} {entity}");
            var result = run(store, company, q, body);
            store.Save();
            return result;
        }

        /// <summary>A Norwegian account number (11 digits, MOD11) gives the IBAN; the bank is its registration number (first 4 digits).</summary>
        static JToken FromAccountNumber(Store store, JObject company, string accountNumber)
        {
            string digits = new string(accountNumber.Where(char.IsDigit).ToArray());
            int[] weights = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int check = digits.Length != 11 ? -1 : (11 - Enumerable.Range(0, 10).Sum(i => weights[i] * (digits[i] - '0')) % 11) % 11;
            if (check != (digits.Length == 11 ? digits[10] - '0' : -2)) throw new ApiException(400, "Invalid bank account number " + accountNumber);
            return Result(store, company, digits, "NO" + IbanCheck("NO", digits) + digits, digits.Substring(0, 4));
        }

        static JToken FromIban(Store store, JObject company, string iban)
        {
            iban = iban.Replace(" ", "").ToUpperInvariant();
            if (iban.Length < 8 || !iban.All(char.IsLetterOrDigit) || IbanCheck(iban.Substring(0, 2), iban.Substring(4)) != iban.Substring(2, 2))
                throw new ApiException(400, "Invalid IBAN " + iban);
            return Result(store, company, iban.StartsWith("NO") ? iban.Substring(4) : iban, iban, iban.Substring(4, 4));
        }

        static JToken Result(Store store, JObject company, string accountNumber, string iban, string bankCode)
        {
            var bank = Store.List(company, "banks").OfType<JObject>().FirstOrDefault(b => (string)Store.Get(b, "BankCode") == bankCode)
                       ?? store.Post(company, "banks", new JObject { ["BankCode"] = bankCode, ["Name"] = "Bank " + bankCode });
            return new JObject { ["AccountNumber"] = accountNumber, ["IBAN"] = iban, ["Bank"] = bank.DeepClone() };
        }

        static string IbanCheck(string country, string bban)
        {
            string s = string.Concat((bban + country + "00").Select(ch => char.IsLetter(ch) ? (ch - 'A' + 10).ToString() : ch.ToString()));
            return (98 - s.Aggregate(0, (m, ch) => (m * 10 + ch - '0') % 97)).ToString("00");
        }

        static JToken CompletePayments(JObject company, string body)
        {
            var ids = ((JArray)Program.ParseJson(body)).Select(t => (int)t).ToList();
            var payments = Store.Find(company, "payments");
            var missing = ids.Where(id => Store.ById(payments, id) == null).ToList();
            if (missing.Count > 0) throw new ApiException(404, "Unknown payments " + string.Join(",", missing));
            foreach (var id in ids) Store.Set(Store.ById(payments, id), "StatusCode", PaymentCompleted);
            return new JArray(ids.Select(id => Store.ById(payments, id).DeepClone()));
        }
    }
}
