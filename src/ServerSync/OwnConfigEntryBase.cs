/*
 * Abstract base that pairs a BepInEx config entry, supplied by subclasses, with a stored local
 * value and a synchronization flag that defaults to on.
 */
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
public abstract class OwnConfigEntryBase
{
	public object? LocalBaseValue;

	public bool SynchronizedConfig = true;

	public abstract ConfigEntryBase BaseConfig { get; }
}
