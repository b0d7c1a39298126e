// Stands in for the web platform's REST API and its sign-in. This file: the reading side, computed from
// what is held: api/biz lists with filter/select/expand/orderby/skip/top, and api/statistics
// (model, select "path as alias" and "path.*", expand, join, filter, orderby, skip, top, wrap).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public static class Query
    {
        /// <summary>Expands of a child list: property -> (list, field in the child that holds the parent's ID).</summary>
        static readonly Dictionary<string, (string List, string ParentField)> Children = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase)
        {
            ["lines"] = ("journalentrylines", "JournalEntryID"),
        };

        public static JToken List(JObject company, string entity, Dictionary<string, string> q)
        {
            var rows = Store.Find(company, entity).OfType<JObject>().Select(o => (JObject)o.DeepClone()).ToList();
            ExpandAll(company, rows, Arg(q, "expand"));
            return new JArray(Shape(rows, q, entity));
        }

        public static JToken One(JObject company, string entity, int id, Dictionary<string, string> q)
        {
            var row = (JObject)(Store.ById(Store.Find(company, entity), id) ?? throw new ApiException(404, $"{entity} {id} not found")).DeepClone();
            ExpandAll(company, new List<JObject> { row }, Arg(q, "expand"));
            return Project(row, Arg(q, "select"), entity);
        }

        public static JToken Statistics(JObject company, Dictionary<string, string> q)
        {
            string model = Arg(q, "model") ?? throw new ApiException(400, "model missing");
            var rows = Store.Find(company, model).OfType<JObject>().Select(o => (JObject)o.DeepClone()).ToList();
            foreach (var join in Items(Arg(q, "join")))
            {
                var sides = Regex.Split(join, @"\s+eq\s+", RegexOptions.IgnoreCase);
                if (sides.Length != 2) throw new ApiException(400, "Bad join " + join);
                var right = Segs(sides[1], null);
                var target = Store.Find(company, right[0]).OfType<JObject>().ToList();
                foreach (var row in rows)
                {
                    var key = Plain(Path(row, Segs(sides[0], model)));
                    row[right[0]] = target.FirstOrDefault(t => Compare(Plain(Path(t, right.Skip(1).ToArray())), key) == 0)?.DeepClone();
                }
            }
            ExpandAll(company, rows, Arg(q, "expand"));
            var explodePaths = Items(Arg(q, "select")).Select(s => Segs(Regex.Replace(s, @"\s+as\s+\S+$", "", RegexOptions.IgnoreCase), model))
                .Select(s => s.Take(s.Length - 1).ToArray()).ToList();
            rows = rows.SelectMany(r => Explode(r, explodePaths)).ToList();
            var array = new JArray(Shape(rows, q, model));
            return Arg(q, "wrap")?.ToLowerInvariant() == "false" ? (JToken)array : new JObject { ["Data"] = array };
        }

        /// <summary>filter, orderby, skip, top, then select.</summary>
        static List<JObject> Shape(List<JObject> rows, Dictionary<string, string> q, string model)
        {
            var filter = Filter.Parse(Arg(q, "filter"), model);
            IEnumerable<JObject> result = rows.Where(filter);
            IOrderedEnumerable<JObject> ordered = null;
            foreach (var item in Items(Arg(q, "orderby")))
            {
                var words = item.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var segs = Segs(words[0], model);
                bool desc = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Func<JObject, object> key = r => Plain(Path(r, segs));
                ordered = ordered == null
                    ? (desc ? result.OrderByDescending(key, Order) : result.OrderBy(key, Order))
                    : (desc ? ordered.ThenByDescending(key, Order) : ordered.ThenBy(key, Order));
            }
            result = ordered ?? result;
            if (Arg(q, "skip") != null) result = result.Skip(int.Parse(Arg(q, "skip")));
            if (Arg(q, "top") != null) result = result.Take(int.Parse(Arg(q, "top")));
            return result.Select(r => Project(r, Arg(q, "select"), model)).ToList();
        }

        static void ExpandAll(JObject company, List<JObject> rows, string expand)
        {
            foreach (var path in Items(expand)) rows.ForEach(row => Expand(company, row, path.Split('.'), 0));
        }

        /// <summary>Fills a missing related object from XID, or a child list from the Children table.</summary>
        static void Expand(JObject company, JObject obj, string[] segs, int i)
        {
            if (obj == null || i >= segs.Length) return;
            string name = segs[i];
            var val = Store.Get(obj, name);
            if (val == null || val.Type == JTokenType.Null)
            {
                var parentId = Plain(Store.Get(obj, "ID"));
                if (Children.TryGetValue(name, out var ch))
                    val = new JArray(Store.Find(company, ch.List).OfType<JObject>()
                        .Where(c => Compare(Plain(Store.Get(c, ch.ParentField)), parentId) == 0).Select(c => c.DeepClone()));
                else if (!Store.IsEmpty(Store.Get(obj, name + "ID")))
                    val = Store.ById(Store.Find(company, name), (int)Store.Get(obj, name + "ID"))?.DeepClone();
                if (val == null) return;
                Store.Set(obj, name, val);
            }
            foreach (var child in val is JArray a ? a.OfType<JObject>() : new[] { val as JObject })
                Expand(company, child, segs, i + 1);
        }

        /// <summary>One row per element of each list a selected path walks through.</summary>
        static IEnumerable<JObject> Explode(JObject row, List<string[]> paths)
        {
            foreach (var segs in paths)
            {
                JToken cur = row;
                foreach (var seg in segs)
                {
                    var prop = (cur as JObject)?.Property(seg, StringComparison.OrdinalIgnoreCase);
                    if (prop == null) break;
                    if (prop.Value is JArray arr)
                        return (arr.Count == 0 ? new JToken[] { JValue.CreateNull() } : arr.ToArray())
                            .SelectMany(item => { prop.Value = item.DeepClone(); return Explode((JObject)row.DeepClone(), paths); }).ToList();
                    cur = prop.Value;
                }
            }
            return new[] { row };
        }

        /// <summary>select items: "path", "path as alias", "path.*" (scalars, named Last_Field, or plain for the model itself).</summary>
        static JObject Project(JObject row, string select, string model)
        {
            if (string.IsNullOrWhiteSpace(select)) return row;
            var o = new JObject();
            foreach (var item in Items(select))
            {
                var m = Regex.Match(item, @"^(.+?)\s+as\s+(\S+)$", RegexOptions.IgnoreCase);
                var segs = Segs(m.Success ? m.Groups[1].Value : item, model);
                var parentSegs = segs.Take(segs.Length - 1).ToArray();
                var parent = Path(row, parentSegs) as JObject;
                if (segs.Last() == "*")
                {
                    string prefix = parentSegs.Length == 0 ? "" : Cap(parentSegs.Last()) + "_";
                    foreach (var p in parent?.Properties().Where(p => p.Value is JValue) ?? Enumerable.Empty<JProperty>())
                        o[prefix + p.Name] = p.Value.DeepClone();
                    continue;
                }
                string name = m.Success ? m.Groups[2].Value
                    : string.Concat(parentSegs.Select(Cap)) + (parent?.Property(segs.Last(), StringComparison.OrdinalIgnoreCase)?.Name ?? segs.Last());
                o[name] = Path(row, segs)?.DeepClone() ?? JValue.CreateNull();
            }
            return o;
        }

        static string Cap(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        static string Arg(Dictionary<string, string> q, string name) => q.TryGetValue(name, out var v) && !string.IsNullOrWhiteSpace(v) ? v : null;
        static IEnumerable<string> Items(string list) => (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "");

        /// <summary>Path segments; a leading model name ("Tracelink.X" on model Tracelink) is dropped.</summary>
        public static string[] Segs(string path, string model)
        {
            var segs = path.Trim().Split('.').Select(s => s.Trim()).ToArray();
            return model != null && segs.Length > 1 && segs[0].Equals(model, StringComparison.OrdinalIgnoreCase) ? segs.Skip(1).ToArray() : segs;
        }

        public static JToken Path(JToken t, string[] segs)
        {
            foreach (var s in segs) t = (t as JObject)?.GetValue(s, StringComparison.OrdinalIgnoreCase);
            return t;
        }

        public static object Plain(JToken t) => t == null || t.Type == JTokenType.Null ? null : t is JValue v ? v.Value : t.ToString();
        static readonly IComparer<object> Order = Comparer<object>.Create((a, b) =>
            a == null || b == null ? (a == null ? 0 : 1) - (b == null ? 0 : 1) : Compare(a, b) ?? 0);

        /// <summary>Numbers as numbers, dates as dates, else text ignoring case; null only equals null.</summary>
        public static int? Compare(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null ? 0 : (int?)null;
            if (Num(a, out var x) && Num(b, out var y)) return x.CompareTo(y);
            string sa = Str(a), sb = Str(b);
            if (DateTime.TryParse(sa, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var da) &&
                DateTime.TryParse(sb, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var db))
                return da.CompareTo(db);
            return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
        }

        static bool Num(object o, out decimal d)
        {
            d = o is IConvertible c && !(o is string) && !(o is bool) ? c.ToDecimal(CultureInfo.InvariantCulture) : 0;
            return o is string s ? decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out d)
                : o is IConvertible && !(o is bool);
        }

        public static string Str(object o) =>
            o is bool b ? (b ? "true" : "false") : o is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : o.ToString();
    }

    /// <summary>OData-like filter: eq ne gt ge lt le, and or not, ( ), in (..), startswith/endswith/contains; 'text', numbers, true/false/null.</summary>
    public class Filter
    {
        static readonly Dictionary<string, Func<int?, bool>> Ops = new Dictionary<string, Func<int?, bool>>
        {
            ["eq"] = c => c == 0, ["ne"] = c => c != 0, ["gt"] = c => c > 0, ["ge"] = c => c >= 0, ["lt"] = c => c < 0, ["le"] = c => c <= 0,
        };
        static readonly Dictionary<string, Func<string, string, bool>> Funcs = new Dictionary<string, Func<string, string, bool>>
        {
            ["startswith"] = (a, b) => a.StartsWith(b, StringComparison.OrdinalIgnoreCase),
            ["endswith"] = (a, b) => a.EndsWith(b, StringComparison.OrdinalIgnoreCase),
            ["contains"] = (a, b) => a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0,
        };

        static readonly Dictionary<string, object> Literals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            { ["true"] = true, ["false"] = false, ["null"] = null };

        readonly List<string> _tokens;
        readonly string _model;
        int _pos;

        Filter(List<string> tokens, string model) { _tokens = tokens; _model = model; }
        public static Func<JObject, bool> Parse(string text, string model)
        {
            if (string.IsNullOrWhiteSpace(text)) return _ => true;
            var f = new Filter(Tokenize(text), model);
            var e = f.Or();
            if (f._pos < f._tokens.Count) throw new ApiException(400, $"Unexpected '{f._tokens[f._pos]}' in filter: {text}");
            return row => Truthy(e(row));
        }

        static bool Truthy(object o) => o is bool b ? b : o != null && Query.Str(o).Equals("true", StringComparison.OrdinalIgnoreCase);
        string Peek() => _pos < _tokens.Count ? _tokens[_pos] : null;
        string Next() => _pos < _tokens.Count ? _tokens[_pos++] : throw new ApiException(400, "Filter ends too early");
        bool Accept(string word) => Peek()?.Equals(word, StringComparison.OrdinalIgnoreCase) == true && ++_pos > 0;
        void Expect(string word) { if (!Accept(word)) throw new ApiException(400, $"Expected '{word}' in filter at '{Peek()}'"); }

        Func<JObject, object> Or() => Chain("or", And, (a, b) => a || b);
        Func<JObject, object> And() => Chain("and", Not, (a, b) => a && b);

        Func<JObject, object> Chain(string word, Func<Func<JObject, object>> next, Func<bool, bool, bool> join)
        {
            var left = next();
            while (Accept(word)) { var a = left; var b = next(); left = r => join(Truthy(a(r)), Truthy(b(r))); }
            return left;
        }

        Func<JObject, object> Not()
        {
            if (!Accept("not")) return Comparison();
            var e = Not();
            return r => !Truthy(e(r));
        }

        Func<JObject, object> Comparison()
        {
            var left = Value();
            if (Accept("in"))
            {
                Expect("(");
                var items = new List<Func<JObject, object>>();
                if (!Accept(")")) { do items.Add(Value()); while (Accept(",")); Expect(")"); }
                return r => { var v = left(r); return items.Any(it => Query.Compare(v, it(r)) == 0); };
            }
            if (Peek() == null || !Ops.TryGetValue(Peek().ToLowerInvariant(), out var op)) return left;
            _pos++;
            var right = Value();
            return r => op(Query.Compare(left(r), right(r)));
        }

        Func<JObject, object> Value()
        {
            string t = Next();
            if (t == "(") { var e = Or(); Expect(")"); return e; }
            if (t.StartsWith("'")) { string s = t.Substring(1); return _ => s; }
            if (decimal.TryParse(t, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var d)) return _ => d;
            if (Literals.TryGetValue(t, out var lit)) return _ => lit;
            if (Peek() == "(" && Funcs.TryGetValue(t.ToLowerInvariant(), out var fn))
            {
                _pos++;
                var a = Value(); Expect(","); var b = Value(); Expect(")");
                return r => { var x = a(r); var y = b(r); return x != null && y != null && fn(Query.Str(x), Query.Str(y)); };
            }
            var segs = Query.Segs(t, _model);
            return r => Query.Plain(Query.Path(r, segs));
        }

        static List<string> Tokenize(string s)
        {
            var tokens = Regex.Matches(s, @"'(?:[^']|'')*'?|[(),]|[^\s(),']+").Cast<Match>().Select(m => m.Value).ToList();
            if (tokens.Any(t => t.StartsWith("'") && (t.Length < 2 || !t.EndsWith("'"))))
                throw new ApiException(400, "Unterminated text in filter: " + s);
            return tokens.Select(t => t.StartsWith("'") ? "'" + t.Substring(1, t.Length - 2).Replace("''", "'") : t).ToList();
        }
    }
}
