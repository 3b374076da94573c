// Stand-in for nVLC (a .NET wrapper of libVLC): only the assembly and its version, which SettingPage reads.
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]
