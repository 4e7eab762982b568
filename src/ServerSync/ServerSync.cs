/*
 * Wraps config values for synchronizing: SyncedConfigEntry<T> reads and writes a BepInEx
 * ConfigEntry<T>, while CustomSyncedValue<T> keeps its value boxed in BoxedValue. Both route local
 * assignments either to the live value or to LocalBaseValue.
 */
#nullable enable
using BepInEx.Configuration;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
public abstract class OwnConfigEntryBase
{
    public object LocalBaseValue;

    protected OwnConfigEntryBase()
    {
    }

    public abstract ConfigEntryBase BaseConfig { get; }

    public bool SynchronizedConfig = true;
}

[PublicAPI]
public class SyncedConfigEntry<T> : OwnConfigEntryBase
{
    public readonly ConfigEntry<T> SourceConfig;
    public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;

    public override ConfigEntryBase BaseConfig => SourceConfig;

    public T Value
    {
        get => SourceConfig.Value;
        set => SourceConfig.Value = value;
    }

    /// <summary>
    /// A null LocalBaseValue means no local copy is held, so the value goes straight into the
    /// config entry; otherwise only the held local copy changes.
    /// </summary>
    public void AssignLocalValue(T value)
    {
        if (LocalBaseValue == null)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value!;
        }
    }
}

[PublicAPI]
internal sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
    public T Value
    {
        // The cast back to T assumes BoxedValue holds a T.
        get => (T)BoxedValue;
        set => BoxedValue = value!;
    }

    public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default!, int priority = 0)
        : base(configSync, identifier, typeof(T), priority)
    {
        Value = value;
    }

    public void AssignLocalValue(T value)
    {
        // Without localIsOwner, Value stays as is and only LocalBaseValue changes.
        if (localIsOwner)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value!;
        }
    }
}

internal class ConfigurationManagerAttributes
{
    [UsedImplicitly] public bool? ReadOnly = false;
}
