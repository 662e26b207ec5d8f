/*
 * Creates one AssemblyMetaDataCache per assembly on first request and returns that same instance
 * on later calls. The shared dictionary is itself created on the first call.
 */
using System.Collections.Generic;
using System.Reflection;

public class Globals {
    private static Dictionary<Assembly, AssemblyMetaDataCache> createdCaches;

    public static AssemblyMetaDataCache GetMetaDataCache(Assembly ass) {
        AssemblyMetaDataCache cache = null;
        if (null == createdCaches) {
            createdCaches = new Dictionary<Assembly, AssemblyMetaDataCache>();
        }
        if (!createdCaches.TryGetValue(ass, out cache)) {
            cache = new AssemblyMetaDataCache(ass);
            createdCaches.Add(ass, cache);
        }
        return cache;
    }
}
