// Stand-in for BepInEx's Logger (BepInEx.Logging.Logger): hands out log sources and writes every
// line to the console as "[Level  :Source] text", raising LogWritten so tests can read the log.
using System;

namespace BepInEx.Logging;

public static class Logger
{
    public static event Action<LogLevel, string, string> LogWritten;

    public static ManualLogSource CreateLogSource(string name) => new ManualLogSource(name);

    internal static void Write(LogLevel level, string source, object data)
    {
        string text = data?.ToString() ?? "null";
        System.Console.Out.WriteLine($"[{level,-7}:{source}] {text}");
        LogWritten?.Invoke(level, source, text);
    }
}
