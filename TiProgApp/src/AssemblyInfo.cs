using System.Reflection;

[assembly: AssemblyTitle("TiProg")]
[assembly: AssemblyDescription("Smart card and EEPROM programmer")]
[assembly: AssemblyCompany("Brivovo")]
[assembly: AssemblyProduct("TiProg")]
[assembly: AssemblyCopyright("Copyright © Brivovo")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
