/// <summary>
/// The company and copyright the assembly attributes carry.
/// </summary>
internal static class SharedInfo
{
    internal const string CompanyName = "Renravel";
    internal const string CopyrightNotation = "Copyright © Renravel";
}
