// Stand-in for the ServerSync library, compiled into the plug-in beside src/ServerSync. It keeps
// the registered entries and the locking entry; the part that talks to the game's server is not here.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync;

public class ConfigSync
{
	public string? DisplayName;
	public string? CurrentVersion;
	public string? MinimumRequiredVersion;
	public bool ModRequired;

	public ConfigSync(string name)
	{
		Name = name;
	}

	public string Name { get; }

	public List<OwnConfigEntryBase> Entries { get; } = new();

	public ConfigEntryBase? LockingConfig { get; private set; }

	/// <summary>
	/// True until the game makes this a client of a server, whose values then win.
	/// </summary>
	public bool IsSourceOfTruth { get; set; } = true;

	public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
	{
		var entry = new SyncedConfigEntry<T>(configEntry);
		Entries.Add(entry);
		return entry;
	}

	public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig)
	{
		LockingConfig = lockingConfig;
	}
}

public class SyncedConfigEntry<T> : OwnConfigEntryBase
{
	public readonly ConfigEntry<T> SourceConfig;

	public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
	{
		SourceConfig = sourceConfig;
	}

	public override ConfigEntryBase BaseConfig => SourceConfig;
}
