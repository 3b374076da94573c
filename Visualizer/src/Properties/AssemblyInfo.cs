using System.Reflection;

// The program's name and version: SettingPage shows them, the EULA acceptance is kept per file version,
// and "Check for updates" compares the update service's answer with it.
[assembly: AssemblyTitle("Visualizer")]
[assembly: AssemblyCompany("DORMETRO")]
[assembly: AssemblyProduct("Visualizer")]
[assembly: AssemblyCopyright("Copyright ©")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
