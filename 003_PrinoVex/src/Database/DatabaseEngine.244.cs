#nullable enable
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private void CacheTableCreation<T>() where T : new()
        => _tableCreation.Set(typeof(T).Name, new TaskCompletionSource<bool>());

    private Task<bool> WaitForTableCreationAsync<T>() where T : new()
    {
        var key = typeof(T).Name;

        // The pending entry is left in place, so every waiter for a type gets the real task
        // until creation completes.
        return _tableCreation.TryGetValue(key, out var tcs) 
            ? tcs.Task 
            : Task.FromResult(false);
    }

    private void CompleteTableCreation<T>() where T : new()
    {
        var key = typeof(T).Name;

        // Completion removes the entry and signals every waiter on it.
        if (_tableCreation.TryRemove(key, out var tcs))
            tcs.SetResult(true);
    }

// ==========
// *** Albums ***
// ==========
    public async Task<Album?> GetAlbum(int id)
    {
        // The cached entry is dropped before the query, so an album deleted from the table also
        // disappears from the cache.
        _albumCache.TryRemove(id, out _);
        
        var ret = await _conn.Table<Album>().Where(x => x.ID == id).FirstOrDefaultAsync();
        if (ret is null) return null;

        _albumCache[ret.ID] = ret;
        return ret;
    }

    public Album? GetAlbumCache(int id)
    {
        if (_albumCache.TryGetValue(id, out var value))
            return value;

        // The database is only consulted while the cache is empty; once any album is cached, a
        // miss returns null.
        if (_albumCache.Count != 0)
            return null;

        // This call is not awaited, so the lookup below usually runs before the query has filled
        // the cache.
        GetAlbum(id);

        return _albumCache.TryGetValue(id, out value)
            ? value
            : null;
    }
}
