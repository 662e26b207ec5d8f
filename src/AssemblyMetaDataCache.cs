using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The namespaces and public type names of one assembly, for searching by name.
/// </summary>
public class AssemblyMetaDataCache
{
  private HashSet<string> namespaces = new HashSet<string>();
  private List<string> names = new List<string>();

  public AssemblyMetaDataCache(Assembly a)
  {
    Type[] types;
    try
    {
      types = a.GetTypes();
    }
    catch (ReflectionTypeLoadException e)
    {
      types = e.Types;
    }
    foreach (Type t in types)
    {
      if (t == null || !(t.IsPublic || t.IsNestedPublic))
        continue;
      names.Add(t.FullName);
      // Every enclosing namespace counts: System.Collections.Generic holds System.Collections.
      for (string ns = t.Namespace; !string.IsNullOrEmpty(ns); ns = ns.Contains(".") ? ns.Substring(0, ns.LastIndexOf('.')) : null)
      {
        if (namespaces.Add(ns))
          names.Add(ns);
      }
    }
  }

  public bool ContainsNamespace(string nsName)
  {
    return namespaces.Contains(nsName);
  }

  public void SearchExactMatch(string searchPattern, List<string> result)
  {
    foreach (string n in names)
      if (n == searchPattern && !result.Contains(n))
        result.Add(n);
  }

  public void SearchPartialMatch(string searchPattern, List<string> result)
  {
    foreach (string n in names)
      if (n.StartsWith(searchPattern, StringComparison.Ordinal) && !result.Contains(n))
        result.Add(n);
  }

  /// <summary>
  /// Names of the members of t of the given kinds, starting with sPattern (all for an empty one).
  /// </summary>
  public static void GetMembers(Type t, MemberTypes mTypes, BindingFlags bFlags, string sPattern, List<string> sRetn)
  {
    if (sPattern == null)
      sPattern = "";
    foreach (MemberInfo m in t.GetMembers(bFlags))
      if ((m.MemberType & mTypes) != 0 && m.Name.StartsWith(sPattern, StringComparison.Ordinal) && !sRetn.Contains(m.Name))
        sRetn.Add(m.Name);
  }
}
