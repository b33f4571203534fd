// Stand-in for the BepInEx loader's config file: a [section] line, then key = value lines.
// Bind takes the file's value, else the default, and saves; Reload reads the file again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly List<ConfigEntryBase> _entries = new();
    private Dictionary<(string Section, string Key), string> _stored;

    public ConfigFile(string configPath)
    {
        ConfigFilePath = configPath;
        _stored = Read();
    }

    public string ConfigFilePath { get; }

    /// <summary>
    /// Binding the same section and key a second time adds another entry in this stub, and both get
    /// written; BepInEx returns the entry already bound.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        var entry = new ConfigEntry<T>(section, key, defaultValue);
        if (_stored.TryGetValue((section, key), out var text))
        {
            entry.SetSerializedValue(text);
        }

        _entries.Add(entry);
        Save();
        return entry;
    }

    public void Reload()
    {
        _stored = Read();
        foreach (var entry in _entries)
        {
            if (_stored.TryGetValue((entry.Section, entry.Key), out var text))
            {
                entry.SetSerializedValue(text);
            }
        }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
        var lines = new List<string>();
        foreach (var section in _entries.GroupBy(e => e.Section))
        {
            lines.Add($"[{section.Key}]");
            lines.AddRange(section.Select(e => $"{e.Key} = {e.GetSerializedValue()}"));
            lines.Add(string.Empty);
        }

        File.WriteAllLines(ConfigFilePath, lines);
    }

    private Dictionary<(string, string), string> Read()
    {
        var values = new Dictionary<(string, string), string>();
        var section = string.Empty;
        foreach (var line in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : Array.Empty<string>())
        {
            var text = line.Trim();
            var split = text.IndexOf('=');
            if (text.StartsWith("[") && text.EndsWith("]"))
            {
                section = text.Substring(1, text.Length - 2);
            }
            else if (split > 0 && !text.StartsWith("#"))
            {
                values[(section, text.Substring(0, split).Trim())] = text.Substring(split + 1).Trim();
            }
        }

        return values;
    }
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(string section, string key)
    {
        Section = section;
        Key = key;
    }

    public string Section { get; }

    public string Key { get; }

    public abstract string GetSerializedValue();

    /// <summary>A value that does not parse as the entry's type leaves the entry as it is.</summary>
    public abstract void SetSerializedValue(string value);
}

public class ConfigEntry<T> : ConfigEntryBase
{
    internal ConfigEntry(string section, string key, T defaultValue)
        : base(section, key)
    {
        Value = defaultValue;
    }

    /// <summary>
    /// Setting Value here neither raises a change event nor saves the file, unlike BepInEx, which
    /// saves on each set by default.
    /// </summary>
    public T Value { get; set; }

    public override string GetSerializedValue() => Value is bool flag ? (flag ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);

    public override void SetSerializedValue(string value)
    {
        try
        {
            Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
        }
    }
}

/// <summary>The loader shows these in its settings screen; the stand-in has none.</summary>
public class ConfigDescription
{
    /// <summary>
    /// Both arguments are dropped in this stub, so an acceptable-value list never limits what a
    /// setting may hold.
    /// </summary>
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
    }
}

public abstract class AcceptableValueBase
{
}

public class AcceptableValueList<T> : AcceptableValueBase
{
    public AcceptableValueList(params T[] acceptableValues)
    {
    }
}
