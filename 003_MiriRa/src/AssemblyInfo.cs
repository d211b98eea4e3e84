using System.Reflection;

[assembly: AssemblyCompany(SharedInfo.CompanyName)]
[assembly: AssemblyCopyright(SharedInfo.CopyrightNotation)]
