using System.Reflection;

#if NETCOREAPP3_0

[assembly: AssemblyVersion("1.0.0.0")]

#endif
