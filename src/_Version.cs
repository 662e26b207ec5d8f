using System.Reflection;

[assembly: AssemblyVersion("20.0.53960.0")]
