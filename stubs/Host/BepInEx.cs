// Stand-in for the BepInEx mod loader, not the loader: the plug-in base class and its attributes.
// A host loads a plug-in as the loader does, by adding it to a GameObject.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

public abstract class BaseUnityPlugin : MonoBehaviour
{
    /// <summary>Opens &lt;Paths.ConfigPath&gt;/&lt;guid&gt;.cfg and a log named after the plug-in.</summary>
    protected BaseUnityPlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
    }

    public ConfigFile Config { get; }

    protected ManualLogSource Logger { get; }
}

[System.AttributeUsage(System.AttributeTargets.Class)]
public class BepInPlugin : System.Attribute
{
    public BepInPlugin(string guid, string name, string version)
    {
        GUID = guid;
        Name = name;
        Version = version;
    }

    public string GUID { get; }

    public string Name { get; }

    public string Version { get; }
}

[System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
public class BepInProcess : System.Attribute
{
    public BepInProcess(string processName)
    {
        ProcessName = processName;
    }

    public string ProcessName { get; }
}

public static class Paths
{
    public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
}
