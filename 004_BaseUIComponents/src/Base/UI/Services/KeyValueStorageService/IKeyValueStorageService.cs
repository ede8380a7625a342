/*
 * Declares async get, set and remove of generically typed items addressed by a string key.
 */
namespace Base.UI.Services.KeyValueStorageService;

public interface IKeyValueStorageService
{
    Task<TItem?> GetItem<TItem>(string key);
    Task RemoveItem(string key);
    Task SetItem<TItem>(string key, TItem item);
}
