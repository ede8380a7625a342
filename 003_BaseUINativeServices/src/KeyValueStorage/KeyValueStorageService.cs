/*
 * Stores items as JSON strings in MAUI Preferences under caller-given keys. A missing, empty or
 * unparsable entry reads back as default rather than throwing. All methods finish synchronously
 * and return completed tasks.
 */
using Base.UI.Services.KeyValueStorageService;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Base.UI.Native.Services.KeyValueStorage;

public class KeyValueStorageService : IKeyValueStorageService
{
    public Task<TItem?> GetItem<TItem>(string key)
    {
        try
        {
            var json = Preferences.Get(key, null);
            // An absent key returns the null fallback passed to Get, so it also takes this branch.
            if (string.IsNullOrEmpty(json))
            {
                return Task.FromResult<TItem?>(default);
            }

            return Task.FromResult(JsonSerializer.Deserialize<TItem>(json));
        }
        catch (Exception)
        {
            return Task.FromResult<TItem?>(default);
        }
    }

    public Task RemoveItem(string key)
    {
        Preferences.Remove(key);
        return Task.CompletedTask;
    }

    public Task SetItem<TItem>(string key, TItem item)
    {
        var json = JsonSerializer.Serialize(item);
        Preferences.Set(key, json);
        return Task.CompletedTask;
    }
}
