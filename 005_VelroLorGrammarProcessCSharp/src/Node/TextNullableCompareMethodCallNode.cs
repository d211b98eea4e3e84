/*
 * Builds a boolean C# filter that is true when the second text is null. Otherwise it applies the
 * named text comparison to the first text, which is prefixed by the item name when one is set. The
 * comparison is case-insensitive outside data lookups. RetreiveIl and GenerateSourceStringValue
 * render the same operation as Text.Operation( first, second ), either as plain text or as a
 * string.Format expression that builds that text when the generated code runs.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System;
    using Common;
    using Common.Extensions;
    using Node;

    public class TextNullableCompareMethodCallNode : Process.Node.TextNullableCompareMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            string itemName = string.Empty;
            // An empty item name leaves the first text unprefixed. A name x turns Name into
            // x.Name.
            if (ItemName.IsNotEmpty())
            {
                itemName = ItemName + ".";
            }

            string firstText = FirstParameterString.GenerateSource(sourceCodeContext);
            string secondText = SecondParameterString.GenerateSource(sourceCodeContext);

            switch (TextCompareOperation)
            {
                case "NullableCaseInsensitiveContains":
                    // In a data lookup the plain string methods and operators are kept, as in
                    // CaseInsensitiveCompareNode, so the query provider can translate them; elsewhere
                    // the comparisons ignore letter case with StringComparison.OrdinalIgnoreCase.
                    if (sourceCodeContext.IsDataLookup)
                        return string.Format("( {0} == null || ( {0} != null && {1}{2}.Contains( {0} ) ) )", secondText, itemName, firstText);
                    // Outside a data lookup, with item x, first Name and second f, this gives: ( f
                    // == null || ( f != null && x.Name.IndexOf( f,
                    // System.StringComparison.OrdinalIgnoreCase ) >= 0 ) )
                    return string.Format("( {0} == null || ( {0} != null && {1}{2}.IndexOf( {0}, System.StringComparison.OrdinalIgnoreCase ) >= 0 ) )", secondText, itemName, firstText);
                case "NullableCaseInsensitiveEquals":
                    if (sourceCodeContext.IsDataLookup)
                        return string.Format("( {0} == null || ( {0} != null && {1}{2} == {0} ) )", secondText, itemName, firstText);
                    return string.Format("( {0} == null || ( {0} != null && string.Equals( {1}{2}, {0}, System.StringComparison.OrdinalIgnoreCase ) ) )", secondText, itemName, firstText);
                case "NullableCaseInsensitiveNotEquals":
                    if (sourceCodeContext.IsDataLookup)
                        return string.Format("( {0} == null || ( {0} != null && {1}{2} != {0} ) )", secondText, itemName, firstText);
                    return string.Format("( {0} == null || ( {0} != null && !string.Equals( {1}{2}, {0}, System.StringComparison.OrdinalIgnoreCase ) ) )", secondText, itemName, firstText);
                case "NullableCaseInsensitiveEndsWith":
                    if (sourceCodeContext.IsDataLookup)
                        return string.Format("( {0} == null || ( {0} != null && {1}{2}.EndsWith( {0} ) ) )", secondText, itemName, firstText);
                    return string.Format("( {0} == null || ( {0} != null && {1}{2}.EndsWith( {0}, System.StringComparison.OrdinalIgnoreCase ) ) )", secondText, itemName, firstText);
                case "NullableCaseInsensitiveStartsWith":
                    if (sourceCodeContext.IsDataLookup)
                        return string.Format("( {0} == null || ( {0} != null && {1}{2}.StartsWith( {0} ) ) )", secondText, itemName, firstText);
                    return string.Format("( {0} == null || ( {0} != null && {1}{2}.StartsWith( {0}, System.StringComparison.OrdinalIgnoreCase ) ) )", secondText, itemName, firstText);
                default:
                    // Unlike TextMethodCallNode, an unknown operation stops generation with an
                    // ApplicationException.
                    throw new ApplicationException(string.Format("Unknown text compare operator {0}", TextCompareOperation));
            }
        }

        public override string RetreiveIl(SourceCodeContext sourceCodeContext)
        {
            if (SecondParameterString.IsLiteral)
            {
                // A literal's double quotes are escaped, so the whole text can be placed inside a
                // quoted string. TestAddMethodCallNode does this for its Expression entry.
                return string.Format("Text.{0}( {1}, {2} )", TextCompareOperation, FirstParameterString.GenerateSource(sourceCodeContext), SecondParameterString.GenerateSource(sourceCodeContext).Replace("\"", "\\\""));
            }

            return string.Format("Text.{0}( {1}, {2} )", TextCompareOperation, FirstParameterString.GenerateSource(sourceCodeContext), SecondParameterString.GenerateSource(sourceCodeContext));
        }

        public override string GenerateSourceStringValue(SourceCodeContext sourceCodeContext)
        {
            string secondValue = SecondParameterString.GenerateSource(sourceCodeContext);
            
            // For a compare, or when the first parameter is a typeof node, the second value is
            // rewritten to QualifiedName's model-specific form.
            if (IsACompare || FirstParameterString.TypeOfNode != null)
            {
                var secondParameterQualifiedName = new QualifiedName(secondValue);
                secondValue = secondParameterQualifiedName.ModelSpecificQualifiedName;
            }

            // The doubled braces leave {0} and {1} in the generated format string, to be filled
            // when that code runs. For example: string.Format(
            // "Text.NullableCaseInsensitiveEquals( {0}, {1} )", Name, f )
            return string.Format("string.Format( \"Text.{0}( {{0}}, {{1}} )\", {1}, {2} )", TextCompareOperation, FirstParameterString.GenerateSource(sourceCodeContext), secondValue);
        }
    }
}
