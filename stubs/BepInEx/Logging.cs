// Stand-in for the BepInEx mod loader's logging: a log source printing "[Level:Source] text" to the console.
namespace BepInEx.Logging;

public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

public class ManualLogSource
{
    public ManualLogSource(string sourceName) { SourceName = sourceName; }

    public string SourceName { get; }

    /// <summary>
    /// Prints straight to the console; BepInEx instead raises LogEvent for its listeners.
    /// </summary>
    public void Log(LogLevel level, object data) => System.Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
    public void LogFatal(object data) => Log(LogLevel.Fatal, data);
    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogMessage(object data) => Log(LogLevel.Message, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
    public void LogDebug(object data) => Log(LogLevel.Debug, data);
}
