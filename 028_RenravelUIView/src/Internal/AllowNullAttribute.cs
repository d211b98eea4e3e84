// .NET Framework 4.8 has no public System.Diagnostics.CodeAnalysis.AllowNullAttribute; LocaleEntryViewItem names it.
namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    internal sealed class AllowNullAttribute : Attribute
    {
    }
}
