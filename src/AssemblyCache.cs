/*
 * Holds a set of distinct assemblies, each paired with a metadata cache from
 * Globals.GetMetaDataCache, and answers namespace, name-pattern and member queries across them.
 * Caches are built either in the constructor or lazily by InitMetaDataCache, which each
 * cache-based query calls first, with metaDataCacheInitialised making that build happen once.
 * GetType skips the caches and asks each assembly directly. FilterDynamicAssemblies can drop
 * assemblies and add a builder whose cache stays null unless the lazy build has not yet run.
 */
using System;
using System.Collections.Generic;  
using System.Windows; 
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using _Type = System.Type;

public class AssemblyCache
{
  /// <summary>
  /// True once entries hold built caches; while false, the next cache-based query rebuilds the
  /// whole dictionary.
  /// </summary>
  protected bool metaDataCacheInitialised;
  protected Dictionary<Assembly, AssemblyMetaDataCache> assemblyDict;

  /// <summary>
  /// Builds caches lazily on first use, replacing every null entry with a cache from
  /// Globals.GetMetaDataCache.
  /// </summary>
  protected void InitMetaDataCache()
  { 
    if (!metaDataCacheInitialised)
    {
      Dictionary<Assembly,AssemblyMetaDataCache> ab = new Dictionary<Assembly,AssemblyMetaDataCache>();
      foreach (Assembly key in assemblyDict.Keys )
      {
        ab.Add(key, Globals.GetMetaDataCache(key));
      }
      metaDataCacheInitialised = true;
      assemblyDict = ab;
    }
  }

  /// <summary>
  /// Skips null and repeated assemblies. With supressMetaDataCaching false, caches are built now
  /// and the flag is set; with true, entries start null and are filled on the first query.
  /// </summary>
  public AssemblyCache(Assembly[] assemblies, [MarshalAs(UnmanagedType.U1)] Boolean supressMetaDataCaching)
  {
    assemblyDict = new Dictionary<Assembly, AssemblyMetaDataCache>();
    metaDataCacheInitialised = !supressMetaDataCaching; 
    for (int i = 0; i < assemblies.Length; i++)
    {
      Assembly assembly = assemblies[i];
      if (assembly != null && !assemblyDict.ContainsKey(assembly))
      {
        if (supressMetaDataCaching)
        {
          assemblyDict.Add(assembly, null);
        }
        else
        {
          assemblyDict.Add(assembly, Globals.GetMetaDataCache(assembly));
        }
      }
    }
    System.GC.KeepAlive(this);
  }

  /// <summary>
  /// Behaves like the other constructor with caching suppressed, so every entry starts null.
  /// </summary>
  public AssemblyCache(Assembly[] assemblies)
  {
    assemblyDict = new Dictionary<Assembly, AssemblyMetaDataCache>();
    metaDataCacheInitialised = false;
    for (int i = 0; i < assemblies.Length; i++)
    {
      Assembly assembly = assemblies[i];
      if (assembly != null && !assemblyDict.ContainsKey(assembly))
      {
        assemblyDict.Add(assembly, null);
      }
    }
    System.GC.KeepAlive(this);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public Boolean ContainsNamespace(string nsName)
  {
    InitMetaDataCache();
    Boolean found = false;
    // Stops at the first cache reporting the namespace; null caches count as not containing it.
    foreach (AssemblyMetaDataCache md in assemblyDict.Values)
    {
      if (md != null && md.ContainsNamespace(nsName)) { found = true; break; }
    }
    System.GC.KeepAlive(this);
    return found;
  }

  public _Type GetType(String typeName)
  {//try to find the type in one of the assemblies in assemblyDict
    _Type type = null;
    // Order follows dictionary enumeration; the first assembly returning a type wins, and null
    // means none matched. No cache is used, so InitMetaDataCache is not called.
    foreach (Assembly assembly in assemblyDict.Keys)
    {
      type = assembly.GetType(typeName);
      if (type != null) break;
    }
    System.GC.KeepAlive(this);
    return type;
  }


  public void SearchExactMatch(String searchPattern, List<string> result)
  {
    InitMetaDataCache();

    // Values can be null here if an assembly builder was added after initialisation; those are
    // skipped.
    foreach (AssemblyMetaDataCache amdc in assemblyDict.Values)
    {
      if (amdc != null) amdc.SearchExactMatch(searchPattern, result);
    }
    System.GC.KeepAlive(this);
  }

  public void SearchPartialMatch(String searchPattern, List<string> result)
  {
    InitMetaDataCache();

    foreach (AssemblyMetaDataCache amdc in assemblyDict.Values)
    {
      if (amdc != null) amdc.SearchPartialMatch(searchPattern, result);
    }
    System.GC.KeepAlive(this);
  }

  public void GetMembers(_Type t, MemberTypes mTypes, BindingFlags bFlags, String sPattern, List<string> sRetn)
  {
    AssemblyMetaDataCache assemblyMetaDataCache = null;
    InitMetaDataCache();
    assemblyMetaDataCache = null;
    // Members are gathered only when t's own assembly is a key here; otherwise sRetn is left
    // unchanged. A null t throws on t.Assembly.
    if (assemblyDict.TryGetValue(t.Assembly, out assemblyMetaDataCache))
    {
      AssemblyMetaDataCache.GetMembers(t, mTypes, bFlags, sPattern, sRetn);
    }
    System.GC.KeepAlive(this);
  }

  public void FilterDynamicAssemblies(AssemblyBuilder assemblyBuilder, UInt32 keep_dynamic)
  {
    // Zero removes every assembly for which BridgeModule.AssemblyCodeBase returns null; any other
    // value keeps them all.
    if (keep_dynamic == 0)
    {
      // Keys are collected first because removing from a dictionary while enumerating its keys
      // throws.
      List<Assembly> xlist = new List<Assembly>();
      foreach (Assembly key in assemblyDict.Keys)
      {
        if (BridgeModule.AssemblyCodeBase(key) == null)
        {
          xlist.Add(key);
        }
      }
      foreach (Assembly tass in xlist)
      {
        assemblyDict.Remove(tass);
      }
    }
    if (assemblyBuilder != null)
    {
      // The builder's null cache is filled only if the lazy build has not run yet; otherwise
      // queries skip it. Adding a builder already present throws ArgumentException.
      assemblyDict.Add(assemblyBuilder, null);
    }
    System.GC.KeepAlive(this);
  }
}
