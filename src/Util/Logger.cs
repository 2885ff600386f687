using System;
using System.IO;

namespace IxroVex.Util;

/// <summary>
/// The program's log, one timestamped line per entry in %APPDATA%\IxroVex\log.txt. Hook calls run
/// in their own processes and write to the same file, so the Log page reads its history from there.
/// </summary>
public static class Logger
{
    private static readonly object FileLock = new();

    public static event Action<string>? LogUpdated;
    public static event Action? LogCleared;

    private static string LogPath => Path.Combine(ConfigUtil.DataFolder, "log.txt");

    public static void WriteLog(string message)
    {
        string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";
        lock (FileLock)
        {
            try
            {
                Directory.CreateDirectory(ConfigUtil.DataFolder);
                File.AppendAllText(LogPath, line + Environment.NewLine);
            }
            // Another IxroVex process may hold the file for a moment; a lost line must not break
            // the caller's work.
            catch (IOException) { }
        }
        LogUpdated?.Invoke(line);
    }

    public static string[] GetLogs()
    {
        lock (FileLock)
        {
            return File.Exists(LogPath) ? File.ReadAllLines(LogPath) : Array.Empty<string>();
        }
    }

    public static void ClearLogs()
    {
        lock (FileLock)
        {
            if (File.Exists(LogPath)) File.WriteAllText(LogPath, "");
        }
        LogCleared?.Invoke();
    }
}
