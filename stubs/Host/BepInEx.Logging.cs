// Stand-in for the BepInEx loader's log: each line goes to the console with its level and source.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    public string SourceName { get; }

    public void LogInfo(object data) => Log("Info", data);

    public void LogWarning(object data) => Log("Warning", data);

    public void LogError(object data) => Log("Error", data);

    private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
}
