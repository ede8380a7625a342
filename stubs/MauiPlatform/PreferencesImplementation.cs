// Stand-in for MAUI Essentials' platform Preferences: the values are kept in one JSON file in the
// app data folder, one object per shared name, and the file is rewritten on every change.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Maui.Storage;

namespace MauiPlatform;

sealed class PreferencesImplementation : IPreferences
{
    readonly string _path;
    readonly object _lock = new();
    readonly JsonObject _root;

    public PreferencesImplementation(string path)
    {
        _path = path;
        _root = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))!.AsObject() : new JsonObject();
    }

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_lock)
            return Group(sharedName, false)?.ContainsKey(key) == true;
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_lock)
        {
            if (Group(sharedName, false)?.Remove(key) == true)
                Save();
        }
    }

    public void Clear(string? sharedName = null)
    {
        lock (_lock)
        {
            if (_root.Remove(sharedName ?? ""))
                Save();
        }
    }

    /// <summary>
    /// Any value JSON can serialize is stored here, whereas MAUI's Preferences throws
    /// NotSupportedException for types other than its supported primitives, strings and dates.
    /// </summary>
    public void Set<T>(string key, T value, string? sharedName = null)
    {
        // As on the platforms, setting null removes the key.
        if (value is null)
        {
            Remove(key, sharedName);
            return;
        }

        lock (_lock)
        {
            Group(sharedName, true)![key] = JsonSerializer.SerializeToNode(value);
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_lock)
        {
            var node = Group(sharedName, false)?[key];
            return node is null ? defaultValue : node.Deserialize<T>()!;
        }
    }

    JsonObject? Group(string? sharedName, bool create)
    {
        var name = sharedName ?? "";
        if (_root[name] is JsonObject group)
            return group;
        if (!create)
            return null;
        group = new JsonObject();
        _root[name] = group;
        return group;
    }

    void Save()
    {
        var temporary = _path + ".tmp";
        File.WriteAllText(temporary, _root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        File.Move(temporary, _path, true);
    }
}
