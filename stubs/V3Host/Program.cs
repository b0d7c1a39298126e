// The host example: does the V3 host's part for an add-on. It opens the stand-in databases of a client
// and year in a database folder, creates the host tables (schema.sql) where missing, hands the context
// object to PelbenorContextSingleton and calls the start named by its first argument.
//   V3Host.exe <start> [start arguments] [--client N] [--year YYYY] [--db folder] [--user name]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AdoWrapper;
using Pelbenor.BizFactory;

namespace V3Host
{
    /// <summary>Marks the method the host example calls for a start word: public static int Run(string[] args).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HostStartAttribute : Attribute
    {
        public HostStartAttribute(string word) { Word = word; }
        public string Word { get; }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--") && i + 1 < args.Length)
                    options[args[i].Substring(2)] = args[++i];
                else
                    rest.Add(args[i]);
            }
            var starts = typeof(Program).Assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<HostStartAttribute>() != null)
                .ToDictionary(t => t.GetCustomAttribute<HostStartAttribute>().Word, StringComparer.OrdinalIgnoreCase);
            string word = rest.Count > 0 ? rest[0] : "connect";
            if (word != "connect" && !starts.ContainsKey(word))
            {
                Console.Error.WriteLine($"Unknown start '{word}'. Starts: connect, {string.Join(", ", starts.Keys.OrderBy(k => k))}");
                return 2;
            }
            try
            {
                Connect(Get(options, "client", "1"), Get(options, "year", DateTime.Now.Year.ToString()),
                        Get(options, "db", Environment.GetEnvironmentVariable("V3_DB_FOLDER") ?? ""), Get(options, "user", Environment.UserName));
            }
            catch (Exception ex) when (ex is DirectoryNotFoundException || ex is FormatException || ex is ArgumentException)
            {
                Console.Error.WriteLine("Cannot connect: " + ex.Message);
                return 1;
            }
            if (word == "connect")
                return 0;
            var run = starts[word].GetMethod("Run", BindingFlags.Public | BindingFlags.Static);
            return (int)run.Invoke(null, new object[] { rest.Skip(1).ToArray() });
        }

        /// <summary>Opens client and year in the database folder and hands the context to the add-ons.</summary>
        public static US Connect(string client, string year, string folder, string user)
        {
            if (string.IsNullOrWhiteSpace(folder))
                throw new ArgumentException("No database folder given (--db folder, or V3_DB_FOLDER).");
            int clientNo = int.Parse(client), yearNo = int.Parse(year);
            var connection = new Connection(folder, $"pelbenor_{clientNo}"); // the client database, as the host's own connection (tables without prefix live there)
            var us = new US(connection, clientNo, yearNo, user, 1);
            var context = PelbenorContextSingleton.Init(us);
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
            foreach (string statement in schema.Split(new[] { ";\n", ";\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                if (statement.Trim().Length > 0 && !context.ExecuteNonQueries(statement))
                    throw new ArgumentException("schema.sql: " + context.GetLastErrorFromDBCon() + "\n" + statement.Trim());
            string name = context.RunSingleResultSqlQuery("SELECT Name FROM a..Client WHERE ClientNumber = " + clientNo, "(not in a..Client)");
            Console.WriteLine($"Connected to client {clientNo} {name}, year {yearNo}, user {user}, databases in {Path.GetFullPath(folder)}");
            return us;
        }

        private static string Get(Dictionary<string, string> options, string name, string fallback)
            => options.TryGetValue(name, out string value) ? value : fallback;
    }
}
