// Stand-in for the in-house ADO wrapper over the host's SQL Server connection (us.db.connection1):
// hands the SQL on to SQLite (Mono.Data.Sqlite), one SQLite file {folder}/{database}.db per database name.
// Only the T-SQL forms the code issues are rewritten (Rules below) or run step by step (IF/BEGIN/END, USE,
// OUTPUT INSERTED); the rest goes to SQLite as written.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace AdoWrapper
{
    public class Connection : IDisposable
    {
        private readonly SqliteConnection _con;
        private SqliteTransaction _tx;
        private readonly HashSet<string> _attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private string _useDb; // database named by USE, for the rest of the batch

        public string DatabaseFolder { get; }
        public string DefaultDatabase { get; }
        public bool InTransaction => _tx != null;

        public Connection(string databaseFolder, string defaultDatabase)
        {
            if (!Directory.Exists(databaseFolder))
                throw new DirectoryNotFoundException("Database folder '" + databaseFolder + "' does not exist (the SQL Server stand-in keeps one SQLite file per database there).");
            DatabaseFolder = Path.GetFullPath(databaseFolder);
            DefaultDatabase = defaultDatabase;
            SqlFunctions.Register();
            _con = new SqliteConnection("Data Source=" + FileOf(defaultDatabase) + ";Version=3");
            _con.Open();
            // ATTACH can't run inside a transaction, so the databases already there are attached now.
            foreach (var f in Directory.GetFiles(DatabaseFolder, "*.db"))
                try { Schema(Path.GetFileNameWithoutExtension(f)); } catch (SqliteException) { /* past SQLite's attach limit: attached when named */ }
        }

        private string FileOf(string db) =>
            Directory.GetFiles(DatabaseFolder, "*.db").FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p), db, StringComparison.OrdinalIgnoreCase))
            ?? Path.Combine(DatabaseFolder, db.ToLowerInvariant() + ".db");

        /// <summary>SQLite schema name for a database name, attaching its file (created if missing) once.</summary>
        private string Schema(string db)
        {
            if (string.Equals(db, DefaultDatabase, StringComparison.OrdinalIgnoreCase)) return "main";
            if (!_attached.Contains(db))
            {
                // SQL Server lets another database be named inside a transaction. Here, a database
                // not attached before BeginTrans makes the statement fail, because SQLite refuses
                // ATTACH within a transaction.
                if (_tx != null)
                    throw new InvalidOperationException("Database '" + db + "' is not attached and SQLite can't attach inside a transaction; create " + FileOf(db) + " before starting.");
                using (var cmd = new SqliteCommand("ATTACH DATABASE @f AS \"" + db + "\"", _con))
                {
                    cmd.Parameters.AddWithValue("@f", FileOf(db));
                    cmd.ExecuteNonQuery();
                }
                _attached.Add(db);
            }
            return "\"" + db + "\"";
        }

        private string Current => _useDb == null ? "main" : Schema(_useDb);

        public void BeginTrans()
        {
            if (_tx != null) throw new InvalidOperationException("A transaction is already active on this connection.");
            _tx = _con.BeginTransaction();
        }

        public void CommitTrans() { EndTrans().Commit(); }
        public void RollbackTrans() { EndTrans().Rollback(); }

        private SqliteTransaction EndTrans()
        {
            var tx = _tx ?? throw new InvalidOperationException("No transaction is active on this connection.");
            _tx = null;
            return tx;
        }

        public DataTable Query(string sql, params KeyValuePair<string, object>[] parameters)
        {
            var results = new List<DataTable>();
            Run(sql, parameters, results);
            return results.Count > 0 ? results[results.Count - 1] : new DataTable("Table");
        }

        public DataSet QueryDataSet(string sql, params KeyValuePair<string, object>[] parameters)
        {
            var results = new List<DataTable>();
            Run(sql, parameters, results);
            var ds = new DataSet();
            if (results.Count == 0) results.Add(new DataTable());
            for (int i = 0; i < results.Count; i++)
            {
                results[i].TableName = i == 0 ? "Table" : "Table" + i;
                ds.Tables.Add(results[i]);
            }
            return ds;
        }

        public int Execute(string sql, params KeyValuePair<string, object>[] parameters) => Run(sql, parameters, new List<DataTable>());

        public object Scalar(string sql, params KeyValuePair<string, object>[] parameters)
        {
            var dt = Query(sql, parameters);
            return dt.Rows.Count == 0 || dt.Columns.Count == 0 || dt.Rows[0][0] == DBNull.Value ? null : dt.Rows[0][0];
        }

        // ---- T-SQL text rewriting ------------------------------------------------------------

        private const string InfoSchema = "(SELECT name AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, 'BASE TABLE' AS TABLE_TYPE FROM {0}.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')";

        /// <summary>Rewrites, in order, each matched outside string literals and comments; g[i] is group i's text.</summary>
        private static readonly (string Pattern, Func<Connection, string[], string> To)[] Rules =
        {
            (@"\[([^\]]*)\]", (c, g) => "\"" + g[1] + "\""),                                        // [name] -> "name"
            (@"(?<![\w""])N(?=')", (c, g) => ""),                                                  // N'..' -> '..'
            (@"(?:""?(\w+)""?\.)?\bINFORMATION_SCHEMA\.TABLES\b", (c, g) => string.Format(InfoSchema, g[1] != null ? c.Schema(g[1]) : c.Current)),
            (@"(?<![\w.""])(?:""?dbo""?\.)?\bsysobjects\b",
                (c, g) => "(SELECT name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE '' END AS xtype FROM " + c.Current + ".sqlite_master)"),
            (@"\bsys\.columns\b", (c, g) => "(SELECT p.name, m.name AS table_name FROM " + c.Current + ".sqlite_master m, pragma_table_info(m.name, '" + c.Current.Trim('"') + "') p WHERE m.type = 'table')"),
            (@"\bCOL_LENGTH\s*\(\s*'([^']*)'\s*,\s*'([^']*)'\s*\)", (c, g) => c.ColLength(g[1], g[2])),
            (@"(?<![\w.""])""?(\w+)""?\.(?:""?dbo""?)?\.", (c, g) => c.Schema(g[1]) + "."),          // db..T, db.dbo.T
            (@"(?<![\w.""])""?dbo""?\.", (c, g) => ""),                                             // dbo.T -> T
            (@"\bCREATE\s+(UNIQUE\s+)?INDEX\s+(""?\w+""?)\s+ON\s+(?:(""?\w+""?)\.)?",                 // schema goes on the index
                (c, g) => "CREATE " + g[1] + "INDEX " + (g[3] ?? c.Current) + "." + g[2] + " ON "),
            (@"\bCREATE\s+TABLE\s+(?=""?\w+""?\s*\()", (c, g) => "CREATE TABLE " + c.Current + "."),
            (@"\bINT(?:EGER)?\s+(?:PRIMARY\s+KEY\s+)?IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+PRIMARY\s+KEY)?", (c, g) => "INTEGER PRIMARY KEY AUTOINCREMENT"),
            (@"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", (c, g) => ""),
            (@"\(\s*MAX\s*\)", (c, g) => ""),                                                      // varchar(MAX)
            (@"\bISNULL\s*\(", (c, g) => "IFNULL("),
            (@"\bLEN\s*\(", (c, g) => "LENGTH("),
            (@"\bDELETE\s+(?!FROM\b)", (c, g) => "DELETE FROM "),                                   // DELETE T -> DELETE FROM T
            (@"\bGETDATE\s*\(\s*\)", (c, g) => "datetime('now','localtime')"),
            (@"\bCAST\s*\(((?:[^()]|\([^()]*\))*?)\s+AS\s+DATE\s*\)", (c, g) => "date(" + g[1] + ")"),
            (@"\bWITH\s*\(\s*NOLOCK\s*\)", (c, g) => ""),
            (@"\bCOLLATE\s+\w+", (c, g) => ""),
            // SQL Server's default collation compares text without case: so do the text columns of each table created or added to
            (@"(?<=^\s*(?:CREATE|ALTER)\s+TABLE\b[\s\S]*(?:[(,]|\bADD)\s*(?:""[^""]*""|\w+)\s+)(?:N?(?:VAR)?CHAR|N?TEXT)\b(?:\s*\(\s*\d+\s*\))?",
                (c, g) => g[0] + " COLLATE NOCASE"),
            // OUTER APPLY (select top 1 cols FROM T x where ...) a -> LEFT JOIN T a ON a.rowid = (first matching row)
            // (only the selected columns are exposed, as with APPLY)
            (@"\bOUTER\s+APPLY\s*\(\s*SELECT\s+TOP\s*\(?\s*1\s*\)?\s+([\w.,\s]+?)\s+FROM\s+((?:""?\w+""?\.)?""?\w+""?)\s+(\w+)\s+(WHERE\s[^()]*?)\)\s*(\w+)",
                (c, g) => "LEFT JOIN (SELECT " + g[3] + ".rowid AS apply_rowid, " + g[1] + " FROM " + g[2] + " " + g[3] + ") " + g[5] + " ON " + g[5] + ".apply_rowid = (SELECT " + g[3] + ".rowid FROM " + g[2] + " " + g[3] + " " + g[4] + " LIMIT 1)"),
        };

        private static readonly (string Decl, int Size)[] ColumnSizes =
            { ("BIGINT", 8), ("TINYINT", 1), ("SMALLINT", 2), ("INT", 4), ("BIT", 1), ("SMALLDATETIME", 4), ("DATETIME", 8), ("DATE", 3), ("REAL", 4), ("DEC", 9), ("NUMERIC", 9) };

        /// <summary>COL_LENGTH('db..Table', 'Column'): the column's size in bytes, NULL when there is no such column.</summary>
        private string ColLength(string table, string column)
        {
            var m = Regex.Match(table.Trim(), @"^(?:\[?(\w+)\]?\.(?:\[?dbo\]?)?\.)?\[?(\w+)\]?$");
            string schema = (m.Groups[1].Success ? Schema(m.Groups[1].Value) : Current).Trim('"');
            string type = (string)Scalar("SELECT type FROM pragma_table_info(@t, @s) WHERE lower(name) = lower(@c)", new KeyValuePair<string, object>("@t", m.Groups[2].Value),
                new KeyValuePair<string, object>("@s", schema), new KeyValuePair<string, object>("@c", column));
            if (type == null) return "NULL";
            type = type.ToUpperInvariant();
            var n = Regex.Match(type, @"(N?)(?:VAR)?(?:CHAR|BINARY)\s*\((\d+)");
            // A varchar(MAX) or nvarchar(MAX) column is stored without its (MAX), so it matches
            // neither pattern and gives 8 here, where SQL Server's COL_LENGTH gives -1.
            return n.Success ? (int.Parse(n.Groups[2].Value) * (n.Groups[1].Length + 1)).ToString()
                : ColumnSizes.FirstOrDefault(x => type.Contains(x.Decl)).Size is int size && size > 0 ? size.ToString() : "8";
        }

        /// <summary>T-SQL statement -> SQLite text; attaches each database it names.</summary>
        public string Translate(string tsql)
        {
            Mask(tsql, out string sql);
            foreach (var rule in Rules)
                sql = Replace(sql, rule.Pattern, g => rule.To(this, g));
            return OrderByOutputColumn(Top(sql));
        }

        /// <summary>
        /// ORDER BY name at the end of a SELECT: T-SQL takes name from the select list (v.Varenr), where SQLite finds it
        /// ambiguous when joined tables have it too; it becomes that select list column.
        /// </summary>
        private static string OrderByOutputColumn(string sql)
        {
            Match m = Regex.Match(Mask(sql, out _), @"^\s*SELECT\s(.*?)\sFROM\s.*\bORDER\s+BY\s+(\w+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match col = m.Success ? Regex.Match(m.Groups[1].Value, @"\b\w+\.""?" + m.Groups[2].Value + @"\b(?!""?\s+AS\b)", RegexOptions.IgnoreCase) : Match.Empty;
            return col.Success ? sql.Substring(0, m.Groups[2].Index) + sql.Substring(m.Groups[1].Index + col.Index, col.Length) + sql.Substring(m.Groups[2].Index + m.Groups[2].Length) : sql;
        }

        /// <summary>SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n, at the end of the enclosing group.</summary>
        private static string Top(string sql)
        {
            Match m;
            while ((m = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase).Match(Mask(sql, out _ ))).Success)
            {
                string masked = Mask(sql, out _);
                int depth = 0, end = m.Index + m.Length;
                for (; end < masked.Length; end++)
                {
                    char ch = masked[end];
                    if (ch == '(') depth++;
                    else if (ch == ')' && depth-- == 0) break;
                    else if (ch == ';' && depth == 0) break;
                }
                sql = sql.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + " " + sql.Substring(m.Index + m.Length, end - m.Index - m.Length)
                    + " LIMIT " + m.Groups[2].Value + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>
        /// Returns a copy with the contents of string literals replaced by \u0001 (same length), so patterns
        /// never match inside them; comments are blanked in both the copy and <paramref name="clean"/>.
        /// </summary>
        private static string Mask(string sql, out string clean)
        {
            var masked = new StringBuilder(sql);
            var text = new StringBuilder(sql);
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] == '\'')
                    for (i++; i < sql.Length && (sql[i] != '\'' || i + 1 < sql.Length && sql[i + 1] == '\''); i++)
                    {
                        if (sql[i] == '\'') masked[i++] = '\u0001'; // '' inside a literal
                        masked[i] = '\u0001';
                    }
                else if (sql[i] == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                    for (; i < sql.Length && sql[i] != '\n'; i++) masked[i] = text[i] = ' ';
                else if (sql[i] == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    e = e < 0 ? sql.Length : e + 2;
                    for (; i < e; i++) masked[i] = text[i] = ' ';
                    i--;
                }
            }
            clean = text.ToString();
            return masked.ToString();
        }

        /// <summary>Regex replace matched on the masked text, applied to the real one.</summary>
        private static string Replace(string sql, string pattern, Func<string[], string> to)
        {
            var sb = new StringBuilder();
            int last = 0;
            foreach (Match m in Regex.Matches(Mask(sql, out sql), pattern, RegexOptions.IgnoreCase))
            {
                string real = sql;
                sb.Append(sql, last, m.Index - last).Append(to(m.Groups.Cast<Group>().Select(x => x.Success ? real.Substring(x.Index, x.Length) : null).ToArray()));
                last = m.Index + m.Length;
            }
            return sb.Append(sql, last, sql.Length - last).ToString();
        }

        // ---- Batches: IF/BEGIN/END, USE, statements without ';' -------------------------------

        private static readonly Regex Token = new Regex(@"[A-Za-z_][\w$]*|""[^""]*""|[();]");
        private static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "CREATE", "DROP", "ALTER", "USE", "IF", "INSERT", "UPDATE", "DELETE", "BEGIN" };
        private static readonly HashSet<string> NotAfter = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "ON", "FOR", "AFTER", "OF", "THEN", "INSTEAD", "TABLE", "INDEX" };

        /// <summary>Index where the statement or condition starting at <paramref name="from"/> ends.</summary>
        private static int End(string masked, int from, bool condition)
        {
            int depth = 0; string prev = null;
            for (Match t = Token.Match(masked, from); t.Success; prev = t.Value, t = t.NextMatch())
            {
                if (t.Value == "(") depth++;
                else if (t.Value == ")") depth--;
                else if (depth == 0 && t.Value == ";") return t.Index;
                else if (depth == 0 && prev != null && !NotAfter.Contains(prev) && (Starts.Contains(t.Value) || condition && t.Value.Equals("SELECT", StringComparison.OrdinalIgnoreCase)))
                    return t.Index;
            }
            return masked.Length;
        }

        private int Run(string sql, KeyValuePair<string, object>[] ps, List<DataTable> results)
        {
            string saved = _useDb;
            try { return RunBatch(sql, ps, results); }
            finally { _useDb = saved; }
        }

        private int RunBatch(string batch, KeyValuePair<string, object>[] ps, List<DataTable> results)
        {
            string masked = Mask(batch, out string text);
            int affected = 0, i = 0;
            while (true)
            {
                while (i < masked.Length && (char.IsWhiteSpace(masked[i]) || masked[i] == ';')) i++;
                if (i >= masked.Length) return affected;
                Match w = Token.Match(masked, i);
                string word = w.Success && w.Index == i ? w.Value.ToUpperInvariant() : "";
                if (word == "IF")
                {
                    int condEnd = End(masked, i + 2, true);
                    object ok = Scalar("SELECT CASE WHEN " + text.Substring(i + 2, condEnd - i - 2) + " THEN 1 ELSE 0 END", ps);
                    int body = condEnd, bodyEnd, next;
                    while (body < masked.Length && char.IsWhiteSpace(masked[body])) body++;
                    if (Regex.IsMatch(masked.Substring(body), @"^BEGIN\b", RegexOptions.IgnoreCase))
                    {
                        body += 5;
                        bodyEnd = BlockEnd(masked, body);
                        next = Math.Min(masked.Length, bodyEnd + 3);
                    }
                    else bodyEnd = next = End(masked, body, false);
                    if (Convert.ToInt64(ok) == 1) affected += RunBatch(text.Substring(body, bodyEnd - body), ps, results);
                    i = next;
                    continue;
                }
                if (word == "BEGIN")
                {
                    int blockEnd = BlockEnd(masked, i + 5);
                    affected += RunBatch(text.Substring(i + 5, blockEnd - i - 5), ps, results);
                    i = blockEnd + 3;
                    continue;
                }
                int end = End(masked, i, false);
                string stmt = text.Substring(i, end - i);
                // On SQL Server, USE switches the session's database until the next USE. Here the
                // named database holds only for the rest of this call, because Run restores the
                // previous _useDb when the batch ends.
                if (word == "USE") _useDb = stmt.Substring(3).Trim().Trim('[', ']', '"');
                else affected += RunStatement(stmt, ps, results);
                i = end;
            }
        }

        /// <summary>Index of the END closing a BEGIN block whose body starts at <paramref name="from"/> (CASE..END nests).</summary>
        private static int BlockEnd(string masked, int from)
        {
            int depth = 1;
            for (Match t = Token.Match(masked, from); t.Success; t = t.NextMatch())
            {
                string v = t.Value.ToUpperInvariant();
                if (v == "BEGIN" || v == "CASE") depth++;
                else if (v == "END" && --depth == 0) return t.Index;
            }
            throw new InvalidOperationException("BEGIN without END in SQL batch.");
        }

        private int RunStatement(string stmt, KeyValuePair<string, object>[] ps, List<DataTable> results)
        {
            // INSERT ... OUTPUT INSERTED.col VALUES ...: run the insert, then read col of the inserted rows.
            Match output = Regex.Match(Mask(stmt, out _), @"^\s*INSERT\b.*?\b(OUTPUT\s+INSERTED\.(""?\w+""?|\[\w+\]))", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (output.Success)
                stmt = stmt.Remove(output.Groups[1].Index, output.Groups[1].Length);
            string sql = Translate(stmt);
            using (var cmd = new SqliteCommand(sql, _con, _tx))
            {
                foreach (var p in ps ?? new KeyValuePair<string, object>[0])
                {
                    string name = p.Key.StartsWith("@") ? p.Key : "@" + p.Key;
                    if (Regex.IsMatch(sql, Regex.Escape(name) + @"\b", RegexOptions.IgnoreCase))
                        cmd.Parameters.AddWithValue(name, p.Value ?? DBNull.Value);
                }
                int affected;
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount > 0) results.Add(ReadTable(reader));
                    while (reader.NextResult()) if (reader.FieldCount > 0) results.Add(ReadTable(reader));
                    affected = Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase) ? Math.Max(0, reader.RecordsAffected) : 0;
                }
                if (output.Success)
                {
                    string table = Regex.Match(sql, @"^\s*INSERT\s+INTO\s+((?:""?\w+""?\.)?""?\w+""?)", RegexOptions.IgnoreCase).Groups[1].Value;
                    string col = output.Groups[2].Value.Trim('[', ']', '"');
                    // SQL Server's OUTPUT returns exactly the inserted rows. Here they are read
                    // back as the last affected rowids up to last_insert_rowid(): with 3 rows
                    // inserted and a last rowid of 10, it selects rowids 8 to 10. This holds only
                    // while the inserted rows got consecutive rowids.
                    results.Add(Query("SELECT \"" + col + "\" FROM " + table + " WHERE rowid > last_insert_rowid() - " + affected + " ORDER BY rowid"));
                }
                return affected;
            }
        }

        // ---- Result sets typed as SQL Server would type them --------------------------------

        private static readonly (string Decl, Type Type)[] DeclaredTypes =
        {
            ("BIGINT", typeof(long)), ("TINYINT", typeof(byte)), ("SMALLINT", typeof(short)), ("INT", typeof(int)),
            ("BIT", typeof(bool)), ("DEC", typeof(decimal)), ("NUMERIC", typeof(decimal)), ("MONEY", typeof(decimal)),
            ("FLOAT", typeof(double)), ("REAL", typeof(double)), ("DOUBLE", typeof(double)), ("DATE", typeof(DateTime)),
            ("CHAR", typeof(string)), ("TEXT", typeof(string)), ("BINARY", typeof(byte[])), ("IMAGE", typeof(byte[])), ("BLOB", typeof(byte[])),
        };

        /// <summary>A date column may hold a string literal in the client's date format (written as '{DateTime.Now}'), which
        /// SQL Server would have converted on writing: it is read in that format.</summary>
        private static object Value(SqliteDataReader r, int i)
        {
            try { return r.GetValue(i); }
            catch (FormatException) { return DateTime.Parse(r.GetString(i), CultureInfo.CurrentCulture); }
        }

        private static DataTable ReadTable(SqliteDataReader r)
        {
            var dt = new DataTable("Table");
            int n = r.FieldCount;
            var decl = Enumerable.Range(0, n).Select(i => (r.GetDataTypeName(i) ?? "").ToUpperInvariant()).ToArray();
            var names = Enumerable.Range(0, n).Select(r.GetName).ToArray();
            var rows = new List<object[]>();
            while (r.Read())
                rows.Add(Enumerable.Range(0, n).Select(i => r.IsDBNull(i) ? DBNull.Value : Value(r, i)).ToArray());
            for (int i = 0; i < n; i++)
            {
                Type t = DeclaredTypes.FirstOrDefault(d => decl[i].Contains(d.Decl)).Type;
                if (t == null)
                {
                    var types = rows.Select(v => v[i]).Where(v => v != DBNull.Value).Select(v => v.GetType()).Distinct().ToList();
                    // SQL Server types each result column from the query itself. Here, a column
                    // with no declared type, such as an expression or aggregate, is typed from its
                    // values: only nulls gives string, and only whole numbers gives int if each
                    // fits in 32 bits or long otherwise. Whole and real numbers together give
                    // double, a single other type gives that type, and any other mix gives object.
                    t = types.Count == 0 ? typeof(string)
                        : types.All(x => x == typeof(long)) ? (rows.All(v => v[i] == DBNull.Value || (long)v[i] == (int)(long)v[i]) ? typeof(int) : typeof(long))
                        : types.All(x => x == typeof(long) || x == typeof(double)) ? typeof(double)
                        : types.Count == 1 ? types[0] : typeof(object);
                }
                string name = names[i];
                for (int k = 1; dt.Columns.Contains(name); k++) name = names[i] + k;
                dt.Columns.Add(name, t);
            }
            foreach (var v in rows)
                dt.Rows.Add(v.Select((x, i) => x == DBNull.Value || dt.Columns[i].DataType.IsInstanceOfType(x) ? x
                    : Convert.ChangeType(x, dt.Columns[i].DataType, CultureInfo.InvariantCulture)).ToArray());
            return dt;
        }

        public void Dispose()
        {
            if (_tx != null) RollbackTrans();
            _con.Dispose();
        }
    }
}
