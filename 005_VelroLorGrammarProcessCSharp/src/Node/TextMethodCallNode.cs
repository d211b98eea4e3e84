/*
 * Translates a named text operation from the grammar into a C# expression string, sending each
 * operation name to its own builder. Most builders join the generated text of the first, second
 * and third parameter nodes into a method call. Concatenate walks the whole parameter list
 * instead. The generated code depends on helper names such as YesNoQuestion, UiStringConverter,
 * UniqueIdentifier, ConvertToString, Left, Right and PassesLuhnCheck being in scope where it is
 * compiled.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;
    using Common.Extensions;

    public class TextMethodCallNode : Process.Node.TextMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // Matching is exact and case-sensitive against the grammar's operation names. For
            // example, SubText is emitted as Substring.
            switch (AsString)
            {
                case "Format":
                    return GenerateFormatCSharp(sourceCodeContext);

                case "Left":
                    return GenerateLeftCSharp(sourceCodeContext);

                case "Right":
                    return GenerateRightCSharp(sourceCodeContext);

                case "PassesLuhnCheck":
                    return GeneratePassesLuhnCheckCSharp(sourceCodeContext);

                case "Concatenate":
                    return GenerateConcatenateCSharp(sourceCodeContext);

                case "ConvertToUiString":
                    return GenerateConvertToUiStringCSharp(sourceCodeContext);

                case "ConvertToIdString":
                    return GenerateConvertToIdStringCSharp(sourceCodeContext);

                case "ConvertToIdentityToken":
                    return GenerateConvertToIdentityTokenCSharp(sourceCodeContext);

                case "Replace":
                    return GenerateReplaceCSharp(sourceCodeContext);

                case "ConvertToYesNoQuestion":
                    return GenerateConvertToYesNoQuestionCSharp(sourceCodeContext);

                case "Split":
                    return GenerateSplitCSharp(sourceCodeContext);

                case "Trim":
                    return GenerateTrimCSharp(sourceCodeContext);

                case "GenerateUniqueIdentifier":
                    return GenerateUniqueIdentifierCSharp();

                case "Contains":
                    return GenerateContains(sourceCodeContext);

                case "EndsWith":
                    return GenerateEndsWith(sourceCodeContext);

                case "StartsWith":
                    return GenerateStartsWith(sourceCodeContext);

                case "IndexOf":
                    return GenerateIndexOf(sourceCodeContext);

                case "SubText":
                    return GenerateSubstring(sourceCodeContext);

                case "ToLowercase":
                    return GenerateToLowercase(sourceCodeContext);

                case "ToUppercase":
                    return GenerateToUppercase(sourceCodeContext);

                case "Length":
                    return GenerateLengthCSharp(sourceCodeContext);
            }

            // An unmatched name does not throw. It puts the text UnknownMethod into the generated
            // source, so the failure only shows when that output is compiled.
            return "UnknownMethod";
        }

        /// <summary>
        /// This and the EndsWith and StartsWith builders turn a bool result into YesNoQuestion.Yes
        /// or YesNoQuestion.No with a conditional operator. For example, s and "a" give:
        /// s.Contains( "a" ) ? YesNoQuestion.Yes : YesNoQuestion.No
        /// </summary>
        private string GenerateContains(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Contains( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " ) ? YesNoQuestion.Yes : YesNoQuestion.No";
        }

        private string GenerateEndsWith(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".EndsWith( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " ) ? YesNoQuestion.Yes : YesNoQuestion.No";
        }

        private string GenerateStartsWith(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".StartsWith( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " ) ? YesNoQuestion.Yes : YesNoQuestion.No";
        }

        private string GenerateIndexOf(SourceCodeContext sourceCodeContext)
        {
            // StringComparison is unqualified here, so the generated file needs System in scope.
            // The comparison is culture-aware, unlike the ordinal ones in
            // TextNullableCompareMethodCallNode.
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".IndexOf( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ", StringComparison.InvariantCulture )";
        }

        private string GenerateSubstring(SourceCodeContext sourceCodeContext)
        {
            // The second parameter is the start index and the third is the length, passed in the
            // grammar's order.
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Substring( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ", " + ThirdSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " )";
        }

        private string GenerateToLowercase(SourceCodeContext sourceCodeContext)
        {
            // The invariant forms keep the generated code's casing independent of the current
            // culture.
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".ToLowerInvariant()";
        }

        private string GenerateToUppercase(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".ToUpperInvariant()";
        }

        private string GenerateLengthCSharp(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Length";
        }

        private string GenerateReplaceCSharp(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Replace( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ", " + ThirdSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " )";
        }

        private string GenerateFormatCSharp(SourceCodeContext sourceCodeContext)
        {
            // The second parameter is passed as the only format argument, so the format string can
            // use just {0}.
            return "string.Format( " + FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ", " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " )";
        }

        private string GenerateLeftCSharp(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Left( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " )";
        }

        private string GenerateRightCSharp(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Right( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " )";
        }

        private string GeneratePassesLuhnCheckCSharp(SourceCodeContext sourceCodeContext)
        {
            // The first parameter becomes the receiver of PassesLuhnCheck, which is called as an
            // extension-style method.
            return string.Format("{0}.PassesLuhnCheck()", FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext));
        }

        /// <summary>
        /// Builds one string.Format call. Literal parts go straight into the format string, and
        /// each non-literal part becomes a numbered placeholder plus an argument. For example, a
        /// literal that RemoveQuotes turns into Hello, then variables x and y, give: string.Format(
        /// "Hello{0}{1}", x.ConvertToString(), y.ConvertToString() )
        /// </summary>
        private string GenerateConcatenateCSharp(SourceCodeContext sourceCodeContext)
        {
            var formatStringWriter = new StringWriter();
            var parameterNumber = 0;
            var parameters = new StringWriter();

            foreach (Process.Node.SimpleParameterValueNode simpleParameterValueNode in SimpleParameterValueNodes)
            {
                if (simpleParameterValueNode.IsLiteral)
                {
                    formatStringWriter.Write("{0}", simpleParameterValueNode.GenerateSource(sourceCodeContext).RemoveQuotes());
                }
                else
                {
                    // The counter moves only for non-literals, so placeholders run 0, 1, 2 in the
                    // order of the non-literal parameters. The doubled braces write one pair
                    // around the number.
                    formatStringWriter.Write("{{{0}}}", parameterNumber++);
                    // Each argument is wrapped in ConvertToString, so non-text values are
                    // formatted by that helper rather than by string.Format's default.
                    parameters.Write(", {0}.ConvertToString()", simpleParameterValueNode.GenerateSource(sourceCodeContext));
                }
            }

            // With no non-literal parts, the parameter writer stays empty and the call has only
            // the format string.
            return string.Format("string.Format( \"{0}\"{1} )", formatStringWriter, parameters);
        }

        private string GenerateConvertToUiStringCSharp(SourceCodeContext sourceCodeContext)
        {
            // The second parameter is optional here. When it is present, it is passed as a second
            // argument to Convert.
            if (SecondSimpleParameterValueNode != null)
            {
                return "UiStringConverter.Convert( " + FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ", " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " )";
            }

            return string.Format("UiStringConverter.Convert( {0} )", FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext));
        }

        private string GenerateConvertToIdStringCSharp(SourceCodeContext sourceCodeContext)
        {
            return string.Format("UiStringConverter.Encrypt( {0} )", FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext));
        }

        private string GenerateConvertToIdentityTokenCSharp(SourceCodeContext sourceCodeContext)
        {
            return string.Format("UiStringConverter.CreateIdentityToken( {0} )", FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext));
        }

        private string GenerateConvertToYesNoQuestionCSharp(SourceCodeContext sourceCodeContext)
        {
            // The name is fully qualified here, so this output does not need YesNoQuestion's
            // namespace in scope.
            return "VelroLor.Core.Common.Model.YesNoQuestion.FindByDescription( " + FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + " )";
        }

        private string GenerateSplitCSharp(SourceCodeContext sourceCodeContext)
        {
            // A literal delimiter has its surrounding quote marks removed by RemoveQuotes and
            // RemoveSingleQuotes and is then rewrapped in double quotes. Either way, every
            // character of the delimiter is a separate split character, because of ToCharArray.
            if (SecondSimpleParameterValueNode.IsLiteral)
            {
                var delimiter = SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext).RemoveQuotes().RemoveSingleQuotes();
                // ToList in the generated code requires System.Linq to be in scope there.
                return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Split( \"" + delimiter + "\".ToCharArray() ).ToList()";
            }

            // A non-literal delimiter expression is split into characters at run time.
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Split( " + SecondSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".ToCharArray() ).ToList()";
        }

        private string GenerateTrimCSharp(SourceCodeContext sourceCodeContext)
        {
            return FirstSimpleParameterValueNode.GenerateSource(sourceCodeContext) + ".Trim()";
        }

        private string GenerateUniqueIdentifierCSharp()
        {
            return "UniqueIdentifier.GenerateUniqueIdentifier()";
        }
    }
}
