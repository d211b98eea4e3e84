/*
 * Turns a text comparison into C#: contains, ends with, equals, not equals or starts with. In the
 * generated source, null strings on both sides become string.Empty. GenerateSource uses the
 * context's IsDataLookup flag to choose between plain calls and calls with
 * InvariantCultureIgnoreCase. It also prefixes the first operand with ItemName when a parent has
 * set one. RetreiveIl and GenerateSourceStringValue produce a readable Text.Operation( a, b )
 * form, and the latter wraps it in a run-time string.Format.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class CaseInsensitiveCompareNode : global::VelroLor.Grammar.Process.Node.CaseInsensitiveCompareNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // When ItemName is set, say to row, the first operand is written as row.Name; the
            // second operand never gets the prefix.
            var itemNameText = string.Empty;
            if (ItemName.IsNotEmpty())
            {
                itemNameText = ItemName + ".";
            }

            var FirstParameter = base.FirstParameterString as Common.Node.AstNodeBase<SourceCodeContext>;
            var SecondParameter = base.SecondParameterString as Common.Node.AstNodeBase<SourceCodeContext>;

            var FirstOperandString = FirstParameter.GenerateSource(sourceCodeContext);
            var SecondOperandString = SecondParameter.GenerateSource(sourceCodeContext);

            switch (TextCompareOperation)
            {
                case "CaseInsensitiveContains":
                    // In a data lookup the generated call passes no StringComparison. Otherwise
                    // IndexOf with InvariantCultureIgnoreCase is compared against -1.
                    if (sourceCodeContext.IsDataLookup)
                    {
                        return string.Format("( {0}{1} ?? string.Empty ).Contains( {2} ?? string.Empty )", itemNameText, FirstOperandString, SecondOperandString);
                    }
                    else
                    {
                        return string.Format("( {0}{1} ?? string.Empty ).IndexOf( {2} ?? string.Empty , System.StringComparison.InvariantCultureIgnoreCase ) != -1", itemNameText, FirstOperandString, SecondOperandString);
                    }

                case "CaseInsensitiveEndsWith":
                    if (sourceCodeContext.IsDataLookup)
                    {
                        return string.Format("( {0}{1} ?? string.Empty ).EndsWith( {2} ?? string.Empty  )", itemNameText, FirstOperandString, SecondOperandString);
                    }
                    else
                    {
                        return string.Format("( {0}{1} ?? string.Empty ).EndsWith( {2} ?? string.Empty , System.StringComparison.InvariantCultureIgnoreCase )", itemNameText, FirstOperandString, SecondOperandString);
                    }

                case "CaseInsensitiveEquals":
                    // When IsACompare is set or the first parameter carries a type, the second
                    // operand is reparsed as a QualifiedName and its ModelSpecificQualifiedName is
                    // compared with ==. This check comes before IsDataLookup, so it takes
                    // precedence in both contexts.
                    if (IsACompare || FirstParameterString.TypeOfNode != null)
                    {
                        var RenravelQualifiedName = new QualifiedName(SecondOperandString);
                        return string.Format("( {0}{1} ?? string.Empty ) == ( {2} ?? string.Empty )", itemNameText, FirstOperandString, RenravelQualifiedName.ModelSpecificQualifiedName);
                    }
                    else if (sourceCodeContext.IsDataLookup)
                    {
                        return string.Format("( {0}{1}  ?? string.Empty ) == ( {2}  ?? string.Empty )", itemNameText, FirstOperandString, SecondOperandString);
                    }
                    else
                    {
                        // For example, row, Name and "abc" give ( row.Name ?? string.Empty
                        // ).Equals( "abc" ?? string.Empty ,
                        // System.StringComparison.InvariantCultureIgnoreCase ).
                        return string.Format("( {0}{1} ?? string.Empty ).Equals( {2} ?? string.Empty , System.StringComparison.InvariantCultureIgnoreCase )", itemNameText, FirstOperandString, SecondOperandString);
                    }

                case "CaseInsensitiveNotEquals":
                    if (IsACompare || FirstParameterString.TypeOfNode != null)
                    {
                        var RenravelQualifiedName = new QualifiedName(SecondOperandString);
                        return string.Format("( {0}{1} ?? string.Empty ) != ( {2} ?? string.Empty )", itemNameText, FirstOperandString, RenravelQualifiedName.ModelSpecificQualifiedName);
                    }
                    else if (sourceCodeContext.IsDataLookup)
                    {
                        return string.Format("( {0}{1} ?? string.Empty ) != ( {2} ?? string.Empty )", itemNameText, FirstOperandString, SecondOperandString);
                    }
                    else
                    {
                        // The not-equals form negates the whole Equals call with a leading !.
                        return string.Format("!( {0}{1} ?? string.Empty ).Equals( {2} ?? string.Empty , System.StringComparison.InvariantCultureIgnoreCase )", itemNameText, FirstOperandString, SecondOperandString);
                    }

                case "CaseInsensitiveStartsWith":
                    if (sourceCodeContext.IsDataLookup)
                    {
                        return string.Format("( {0}{1} ?? string.Empty ).StartsWith( {2} ?? string.Empty  )", itemNameText, FirstOperandString, SecondOperandString);
                    }
                    else
                    {
                        return string.Format("( {0}{1} ?? string.Empty ).StartsWith( {2} ?? string.Empty , System.StringComparison.InvariantCultureIgnoreCase )", itemNameText, FirstOperandString, SecondOperandString);
                    }

                // An unknown TextCompareOperation yields an empty string rather than an error.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unlike GenerateSource, this method does not apply ItemName.
        /// </summary>
        public override string RetreiveIl(SourceCodeContext sourceCodeContext)
        {
            var FirstParameter = base.FirstParameterString as Common.Node.AstNodeBase<SourceCodeContext>;
            var SecondParameter = base.SecondParameterString as Common.Node.AstNodeBase<SourceCodeContext>;

            // Only a literal second parameter has its double quotes escaped, so
            // Text.CaseInsensitiveEquals( Name, \"abc\" ) can sit inside a string literal. A
            // non-literal is written unchanged, and the first parameter is never escaped.
            if (SecondParameterString.IsLiteral)
            {
                return string.Format("Text.{0}( {1}, {2} )", TextCompareOperation, FirstParameter.GenerateSource(sourceCodeContext), SecondParameter.GenerateSource(sourceCodeContext).Replace("\"", "\\\""));
            }

            return string.Format("Text.{0}( {1}, {2} )", TextCompareOperation, FirstParameter.GenerateSource(sourceCodeContext), SecondParameter.GenerateSource(sourceCodeContext));
        }

        public override string GenerateSourceStringValue(SourceCodeContext sourceCodeContext)
        {
            var SecondParameter = base.SecondParameterString as Common.Node.AstNodeBase<SourceCodeContext>;
            string SecondParameterReference = SecondParameter.GenerateSource(sourceCodeContext);

            // Applies the same rule as the equals cases to switch the second parameter to its
            // model-specific qualified name, but here for every operation.
            if (IsACompare || FirstParameterString.TypeOfNode != null)
            {
                var RenravelQualifiedName = new QualifiedName(SecondParameterReference);
                SecondParameterReference = RenravelQualifiedName.ModelSpecificQualifiedName;
            }

            var FirstParameter = base.FirstParameterString as Common.Node.AstNodeBase<SourceCodeContext>;
            // Doubled braces come out of string.Format as {0} and {1}, giving for example
            // string.Format( "Text.CaseInsensitiveContains( {0}, {1} )", Name, search ).
            return string.Format("string.Format( \"Text.{0}( {{0}}, {{1}} )\", {1}, {2} )", TextCompareOperation, FirstParameter.GenerateSource(sourceCodeContext), SecondParameterReference);
        }
    }
}
