/*
 * Appends each log entry as one timestamped line to a single file, through one shared instance;
 * the four NotifyLog overloads only format the text, and Write serialises the appends under a
 * lock.
 */
namespace Pelbenor.BizFactory.Logger;
using System;
using System.IO;

public enum LogType
{
    Error,
    Debug
}

/// <summary>
/// The add-ons' log: one line per entry in pelbenor.log in the temp folder (PELBENOR_LOG names another file).
/// </summary>
public class LoggerSingleton
{
    private static readonly LoggerSingleton _instance = new LoggerSingleton();
    private readonly object _sync = new object();

    public static LoggerSingleton Get() => _instance;

    /// <summary>
    /// Read on every write, so setting it redirects later entries; the environment variable is read
    /// once, when the instance is created.
    /// </summary>
    public string LogFile { get; set; } =
        Environment.GetEnvironmentVariable("PELBENOR_LOG") ?? Path.Combine(Path.GetTempPath(), "pelbenor.log");

    public void NotifyLog(Exception ex, LogType type, string message) => Write(type, message + ": " + ex);

    public void NotifyLog(string message, LogType type) => Write(type, message);

    /// <summary>
    /// The line starts with client/year, then the user and the namespace, class and method joined
    /// with dots.
    /// </summary>
    public void NotifyLog(int client, int year, string user, string nameSpace, string className, string method, Exception ex, LogType type)
        => Write(type, $"{client}/{year} {user} {nameSpace}.{className}.{method}: {ex}");

    public void NotifyLog(int client, int year, string user, string message, string nameSpace, string className, string method, LogType type)
        => Write(type, $"{client}/{year} {user} {nameSpace}.{className}.{method}: {message}");

    private void Write(LogType type, string text)
    {
        // The lock keeps lines from threads of this process from interleaving; each line holds the
        // local time to the second, the log type's name and the text.
        lock (_sync)
            File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {type} {text}{Environment.NewLine}");
    }
}
