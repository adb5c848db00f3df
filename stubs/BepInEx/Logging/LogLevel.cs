// Stand-in for BepInEx's LogLevel (BepInEx.Logging.LogLevel): the levels a log line can have.
using System;

namespace BepInEx.Logging;

[Flags]
public enum LogLevel
{
    None = 0,
    Fatal = 1,
    Error = 2,
    Warning = 4,
    Message = 8,
    Info = 16,
    Debug = 32,
}
